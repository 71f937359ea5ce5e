using System;
using System.Text;

namespace selleVik.WpfToolkits.Src
{
    internal class StringParser
    {
        /// <summary>
        /// Replaces each ${name} with its tag value. Unknown names and a "${" with no closing brace
        /// are copied unchanged. Null input returns null.
        /// </summary>
        internal static string Parse(string input, params StringTagPair[] customTags)
        {
            if (input == null)
                return null;

            var pos = 0;
            StringBuilder b = null;
            do
            {
                var oldPos = pos;
                pos = input.IndexOf("${", pos, StringComparison.Ordinal);
                if (pos < 0)
                {
                    if (b == null)
                    {
                        // When there are no placeholders, the original string is returned without
                        // allocating.
                        return input;
                    }
                    if (oldPos < input.Length)
                    {
                        b.Append(input, oldPos, input.Length - oldPos);
                    }
                    return b.ToString();
                }
                if (b == null)
                {
                    if (pos == 0)
                        b = new StringBuilder();
                    else
                        b = new StringBuilder(input, 0, pos, pos + 16);
                }
                else
                {
                    if (pos > oldPos)
                    {
                        b.Append(input, oldPos, pos - oldPos);
                    }
                }
                // The first '}' ends the name, so nesting is not supported: "${a${b}}" reads the
                // name "a${b".
                var endPos = input.IndexOf('}', pos + 1);
                if (endPos < 0)
                {
                    b.Append("${");
                    // Skips only the "${". Any text after it is copied on a later pass.
                    pos += 2;
                }
                else
                {
                    var v = input.Substring(pos + 2, endPos - pos - 2);
                    string parsedValue = GetValue(v, customTags);
                    if (parsedValue == null)
                    {
                        b.Append("${");
                        b.Append(v);
                        b.Append('}');
                    }
                    else
                    {
                        b.Append(parsedValue);
                    }
                    pos = endPos + 1;
                }
            } while (pos < input.Length);
            // Reached when the last placeholder ends exactly at the end of the input.
            return b.ToString();
        }
        /// <summary>
        /// Expands the property <paramref name="propertyName"/> to a string.
        /// </summary>
        /// <param name="propertyName">The property name to expand</param>
        /// <param name="customTags">More tags that will be parsed from the given <paramref name="propertyName"/>.</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>When the given <paramref name="propertyName"/> is a tag defined in <paramref name="customTags"/>,
        /// the returned string will be the value of the specific tag if defined.</para>
        /// </remarks>
        internal static string GetValue(string propertyName, params StringTagPair[] customTags)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");
            // "${$}" expands to a single "$".
            if (propertyName == "$")
                return "$";
            if (customTags != null)
            {
                foreach (var tag in customTags)
                {
                    // Names are compared ignoring case, and the first matching tag wins. A
                    // matching tag whose Value is null leaves the placeholder unchanged.
                    if (propertyName.Equals(tag.Tag, StringComparison.OrdinalIgnoreCase))
                    {
                        return tag.Value;
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Represents a custom tag-value pair for string parsing.
    /// </summary>
    public struct StringTagPair
    {
        public StringTagPair(string tag, string value)
        {
            Tag = tag;
            Value = value;
        }

        /// <summary>
        /// Gets or sets the tag of the tag-value pair.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets or sets the value of the tag-value pair.
        /// </summary>
        public string Value { get; set; }
    }

}
