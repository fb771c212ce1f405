/*
 * An ICommand that forwards to a delegate pair fixed at construction. Both the can-execute
 * predicate and the action receive the constructor's argument, not the parameter WPF passes, and
 * enabled-state changes are left to CommandManager's requery.
 */
using System;
using System.Windows.Input;
using System.Diagnostics;

namespace JSFFileViewer
{
    public class CommandRelay : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;
        private object _argument;

        public CommandRelay(Action<object> aExecuteAction) : this(aExecuteAction, null, null)
        {
        }
        public CommandRelay(Action<object> aExecuteAction, Predicate<object> aCanExecuteAction) : this(aExecuteAction, aCanExecuteAction, null)
        {
        }
        public CommandRelay(Action<object> aExecuteAction, object aArgument) : this(aExecuteAction, null, aArgument)
        {
        }
        public CommandRelay(Action<object> aExecuteAction, Predicate<object> aCanExecuteAction, object aArgument)
        {
            #region preconditions
            // A null action is rejected, while a null predicate means the command is always
            // enabled.
            if (aExecuteAction == null)
            {
                throw new ArgumentNullException("execute");
            }
            #endregion

            _execute = aExecuteAction;
            _canExecute = aCanExecuteAction;
            _argument = aArgument;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(_argument);
        }

        public event EventHandler CanExecuteChanged
        {
            // Subscribing to RequerySuggested lets WPF re-run CanExecute after its input events,
            // so no manual raise is needed.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            _execute(_argument);
        }
    }
}
