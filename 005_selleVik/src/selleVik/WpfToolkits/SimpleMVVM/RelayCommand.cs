using System;
using System.Windows.Input;

namespace selleVik.WpfToolkits.SimpleMVVM
{
    /// <summary>
    /// A command that runs an action. The programs pass lambdas, so the delegate is held strongly
    /// whatever <c>keepTargetAlive</c> says; the command can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;

        public RelayCommand(Action execute, bool keepTargetAlive = false)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }
}
