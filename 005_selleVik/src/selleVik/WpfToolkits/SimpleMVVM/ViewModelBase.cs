using System.Collections.Generic;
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

        /// <summary>
        /// Stores the value and raises PropertyChanged; returns whether the value differed.
        /// </summary>
        protected bool Set<T>(string propertyName, ref T field, T newValue, bool broadcast = false)
        {
            var changed = !EqualityComparer<T>.Default.Equals(field, newValue);
            field = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return changed;
        }

        protected void RaisePropertyChanged<T>(string propertyName, T oldValue, T newValue, bool broadcast = false)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
