using selleVik.WpfToolkits;
using selleVik.WpfToolkits.SimpleMVVM;
using selleVik.WpfToolkits.Src;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Xunit;

namespace selleVik.Tests
{
    public class WpfToolkitsTests
    {
        [Fact]
        public void SelectedDataWrapperSelectsByIndexNumberAndItem()
        {
            var wrapper = new SelectedDataWrapper<string> { "a", "b", "c" };
            var changed = new List<string>();
            ((INotifyPropertyChanged)wrapper).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal(-1, wrapper.SelectedIndex);

            wrapper.SelectedIndex = 0;
            Assert.Equal("a", wrapper.SelectedItem);
            Assert.Equal(1, wrapper.SelectedNum);
            Assert.Contains(nameof(wrapper.SelectedItem), changed);

            wrapper.SelectedNum = 3;
            Assert.Equal("c", wrapper.SelectedItem);
            Assert.Equal(2, wrapper.SelectedIndex);

            wrapper.SelectedIndex = 7;
            Assert.Equal("c", wrapper.SelectedItem);

            wrapper.SelectedItem = "z";
            Assert.Equal(-1, wrapper.SelectedIndex);
            Assert.Equal(0, wrapper.SelectedNum);
        }

        [Fact]
        public void RelayCommandRunsItsAction()
        {
            var runs = 0;
            var command = new RelayCommand(() => runs++);
            Assert.True(command.CanExecute(null));
            command.Execute(null);
            Assert.Equal(1, runs);
        }

        // StringParser is internal to the library, which cannot name this assembly as a friend
        // under Mono (its WPF ThemeInfo attribute does not load there), so it is reached by
        // reflection.
        private static string Parse(string input, params StringTagPair[] tags) =>
            (string)typeof(StringTagPair).Assembly.GetType("selleVik.WpfToolkits.Src.StringParser")
                .GetMethod("Parse", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { input, tags });

        [Fact]
        public void StringParserReplacesKnownTagsAndKeepsTheRest()
        {
            var tag = new StringTagPair("Exception", "System.IO.IOException");
            Assert.Equal("Error: System.IO.IOException ${other} $ ${open", Parse("Error: ${exception} ${other} ${$} ${open", tag));
            Assert.Equal("plain", Parse("plain", tag));
            Assert.Null(Parse(null, tag));
        }

        [Fact]
        public void ValuesOfAnotherTypeConvertTheSameUnderAnyCulture()
        {
            var previous = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, Common.ToTypeValue<double>(1.5m));
                Assert.Equal(2.25m, Common.ToTypeValue<decimal>(2.25f, 0m));
                Assert.Equal(0.5, Common.ToNullableValue<double>(0.5m));
                Assert.Equal(0, Common.ToTypeValue("x", 0));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void GeometryAndRectHelpersKeepTheAspectRatio()
        {
            Assert.Equal(new Rect(10, 10, 100, 100), new Rect(10, 10, 200, 100).Cut(1));
            Assert.Equal(new Rect(50, 0, 100, 100), new Rect(10, 10, 200, 100).Uniform(1));
            Assert.Equal(new Rect(0, 25, 100, 50), new Rect(0, 0, 100, 100).Center(2));
            Assert.Equal(90, new Point(0, 0).GetAngle(new Point(3, 0), new Point(0, 4)), 6);
            Assert.Equal(new Point(100, 50), new Rect(10, 10, 100, 50).GetMatrixTo(new Rect(0, 0, 200, 100)).Transform(new Point(60, 35)));
        }
    }
}
