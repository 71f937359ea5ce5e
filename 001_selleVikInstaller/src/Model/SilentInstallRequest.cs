using Newtonsoft.Json;
using System;
using System.Text;

namespace selleVik.Installer.Model
{
    /// <summary>
    /// The one argument of the classroom command-line install: Base64 of a UTF-8 JSON object.
    /// </summary>
    public class SilentInstallRequest
    {
        [JsonProperty("apiBaseUrl")]
        public string ApiBaseUrl { get; set; }

        [JsonProperty("snapshotId")]
        public string SnapshotId { get; set; }

        [JsonProperty("machineName")]
        public string MachineName { get; set; }

        [JsonProperty("installStatusPageUrl")]
        public string InstallStatusPageUrl { get; set; }

        /// <summary>
        /// Bad Base64 throws FormatException, bad JSON a JsonException, an empty argument or a JSON
        /// null an ArgumentException. No business checks here: see <see cref="Validate"/>.
        /// </summary>
        public static SilentInstallRequest ParseBase64(string argument)
        {
            if (string.IsNullOrWhiteSpace(argument))
                throw new ArgumentException("一键安装参数为空");
            var json = Encoding.UTF8.GetString(Convert.FromBase64String(argument.Trim()));
            return JsonConvert.DeserializeObject<SilentInstallRequest>(json)
                ?? throw new ArgumentException("一键安装参数不是JSON对象");
        }

        /// <summary>
        /// Business checks; each failure is an ArgumentException whose message the status page
        /// shows.
        /// </summary>
        public void Validate()
        {
            if (string.IsNullOrWhiteSpace(SnapshotId))
                throw new ArgumentException("安装参数缺少snapshotId，设备无法绑定");
            if (!string.IsNullOrWhiteSpace(ApiBaseUrl)
                && !(Uri.TryCreate(ApiBaseUrl, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)))
                throw new ArgumentException("apiBaseUrl 不是有效的http/https地址：" + ApiBaseUrl);
        }
    }
}
