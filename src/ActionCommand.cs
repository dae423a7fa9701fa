/*
 * Wraps a parameterless action and an optional guard as an ICommand; both CanExecute and Execute
 * ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace Zallevia.Robotics
{
    /// <summary>
    /// Command that runs an action when its condition allows it.
    /// </summary>
    public class ActionCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public ActionCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // Execute checks the guard again, so a direct call cannot run the action while the
            // guard is false; a null action makes this a no-op.
            if (CanExecute(parameter))
            {
                _execute?.Invoke();
            }
        }
    }
}
