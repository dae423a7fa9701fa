// Stand-in for the maker's theme library (Zallevia.Theme): a command over an action, as the
// plug-in's view models use it.
namespace Zallevia.Theme.Infrastructure
{
    using System;
    using System.Windows.Input;

    public class RelayCommand : ICommand
    {
        readonly Action<object> execute;

        public RelayCommand(Action<object> execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => execute?.Invoke(parameter);
    }
}
