/*
 * Holds the bindable state of one operation entry: its name, icon, visibility, enabled and checked
 * flags, and a command with two parameter slots. Each setter returns early on an equal value,
 * stores through the base Set with its last argument false, then calls RaisePropertyChanged with
 * the captured old and new values. SetParamsUseSelf lets the entry pass itself as the command
 * parameter while it is being built.
 */
using System.Windows.Input;
using System.Windows;

namespace selleVik.WpfToolkits.SimpleMVVM
{
    public class SingleOperateWrapper : ViewModelBase
    {
        private string _name = "";

        public string Name
        {
            get => _name;
            set
            {
                // Ordinal comparison, so names that differ only in case count as a change.
                if (string.Equals(_name, value, System.StringComparison.Ordinal)) return;

                // The old value is read before Set so that both old and new values can be passed
                // to RaisePropertyChanged afterwards.
                var oldValue = Name;
                Set(nameof(Name), ref _name, value, false);
                var newValue = Name;
                RaisePropertyChanged<string>(nameof(Name), oldValue, newValue);
            }
        }

        private object _icon = "";

        public object Icon
        {
            get => _icon;
            set
            {
                // The static Equals treats two nulls, the same reference, or values whose own
                // Equals matches as unchanged. So an equal string or an equal boxed value causes
                // no notification.
                if (Equals(_icon, value)) return;
                var oldValue = Icon;
                Set(nameof(Icon), ref _icon, value, false);
                var newValue = Icon;
                RaisePropertyChanged<object>(nameof(Icon), oldValue, newValue);
            }
        }

        private Visibility _visi = Visibility.Visible;

        public Visibility Visi
        {
            get => _visi;
            set
            {
                if (_visi == value) return;
                var oldValue = Visi;
                Set(nameof(Visi), ref _visi, value, false);
                var newValue = Visi;
                RaisePropertyChanged<Visibility>(nameof(Visi), oldValue, newValue);
            }
        }

        private bool _isEnable = true;

        public bool IsEnable
        {
            get => _isEnable;
            set
            {
                if (_isEnable == value) return;
                var oldValue = IsEnable;
                Set(nameof(IsEnable), ref _isEnable, value, false);
                var newValue = IsEnable;
                RaisePropertyChanged<bool>(nameof(IsEnable), oldValue, newValue);
            }
        }

        private bool _isChecked = false;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value) return;
                var oldValue = IsChecked;
                Set(nameof(IsChecked), ref _isChecked, value, false);
                var newValue = IsChecked;
                RaisePropertyChanged<bool>(nameof(IsChecked), oldValue, newValue);
            }
        }

        private ICommand _command = null;

        public ICommand Command
        {
            get => _command;
            set
            {
                // An ICommand is compared by reference unless its type overrides Equals, so
                // assigning the same command instance does nothing.
                if (Equals(_command, value)) return;
                var oldValue = Command;
                Set(nameof(Command), ref _command, value, false);
                var newValue = Command;
                RaisePropertyChanged<ICommand>(nameof(Command), oldValue, newValue);
            }
        }

        private object _commandParams = null;

        public object CommandParams
        {
            get => _commandParams;
            set
            {
                if (Equals(_commandParams, value)) return;
                var oldValue = CommandParams;
                Set(nameof(CommandParams), ref _commandParams, value, false);
                var newValue = CommandParams;
                RaisePropertyChanged<object>(nameof(CommandParams), oldValue, newValue);
            }
        }
        
        
        private object _commandParams2 = null;

        public object CommandParams2
        {
            get => _commandParams2;
            set
            {
                if (Equals(_commandParams2, value)) return;
                var oldValue = CommandParams2;
                Set(nameof(CommandParams2), ref _commandParams2, value, false);
                var newValue = CommandParams2;
                RaisePropertyChanged<object>(nameof(CommandParams2), oldValue, newValue);
            }
        }

        /// <summary>
        /// Stores this entry as CommandParams so the command receives the entry itself. It returns
        /// the entry so the call can be chained after construction, and CommandParams2 is left
        /// unchanged.
        /// </summary>
        public SingleOperateWrapper SetParamsUseSelf()
        {
            CommandParams = this;
            return this;
        }
    }
}
