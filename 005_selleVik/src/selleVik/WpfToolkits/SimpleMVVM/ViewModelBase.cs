using System.ComponentModel;

namespace selleVik.WpfToolkits.SimpleMVVM
{
    /// <summary>
    /// Base of bindable view models: stores a value and raises PropertyChanged. Nothing in the
    /// product has a messenger, so <c>broadcast</c> is not acted on.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool Set<T>(string propertyName, ref T field, T newValue, bool broadcast = false)
        {
            field = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }

        protected void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast = false)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
