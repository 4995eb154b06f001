/*
 * Adapts delegates to the WPF ICommand interface: Execute hands its parameter to the stored
 * action, and CanExecute hands it to the optional predicate. When there is no predicate, the
 * command can always run.
 */
using System;
using System.Windows.Input;

namespace MELNORIX.Ui.UiModels
{
    public class DelegateCommand : ICommand
    {
        private Predicate<object> _canExecute;

        private Action<object> _execute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            this._canExecute = canExecute;
            this._execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            // Runs the action without checking CanExecute first; the command source that invokes
            // it decides whether it may run.
            _execute(parameter);
        }
    }
}
