using System.ComponentModel;

namespace selleVik.WpfToolkits.Controls
{
    /// <summary>
    /// Base class and XAML root of the programs' windows. PropertyChanged.Fody weaves the
    /// windows' auto-properties to call <see cref="OnPropertyChanged"/>, so their bindings update.
    /// </summary>
    public class WindowBase : ModernWindow, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
