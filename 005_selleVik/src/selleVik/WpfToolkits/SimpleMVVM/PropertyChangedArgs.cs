/*
 * One args object per property name can be shared by every notice, because
 * PropertyChangedEventArgs exposes only a read-only PropertyName; raising a change for these
 * properties can reuse it rather than allocate a new one.
 */
using System.ComponentModel;

namespace selleVik.WpfToolkits.SimpleMVVM
{
    /// <summary>
    /// Cached change notices, each named after its property.
    /// </summary>
    internal static class PropertyChangedArgs
    {
        internal static readonly PropertyChangedEventArgs SelectedItem = new PropertyChangedEventArgs(nameof(SelectedItem));
        internal static readonly PropertyChangedEventArgs Title = new PropertyChangedEventArgs(nameof(Title));
        internal static readonly PropertyChangedEventArgs IsFocus = new PropertyChangedEventArgs(nameof(IsFocus));
        internal static readonly PropertyChangedEventArgs SelectedIndex = new PropertyChangedEventArgs(nameof(SelectedIndex));
        internal static readonly PropertyChangedEventArgs SelectedNum = new PropertyChangedEventArgs(nameof(SelectedNum));
    }
}
