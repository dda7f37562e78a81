/*
 * Adapts two delegates to WPF's ICommand: Execute runs the action, and CanExecute asks the
 * optional predicate, which is treated as always true when it is absent. CanExecuteChanged
 * subscribers are attached to CommandManager.RequerySuggested, so WPF re-queries CanExecute on its
 * own input and focus events and no manual raise is needed.
 */
using System.Windows.Input;

namespace Cuentas_por_pagar.ViewModel
{
    public class ViewModelCommand : ICommand
    {
        private readonly Action<object> _executeAction;
        private readonly Predicate<object>? _canExecuteAction;

        public ViewModelCommand(Action<object> executeAction, Predicate<object>? canExecuteAction = null)
        {
            _executeAction = executeAction;
            _canExecuteAction = canExecuteAction;
        }

        public event EventHandler? CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object? parameter)
        {
            // The null-forgiving operator only silences the compiler; a binding without a
            // CommandParameter passes null to the predicate.
            return _canExecuteAction == null || _canExecuteAction(parameter!);
        }

        public void Execute(object? parameter)
        {
            _executeAction(parameter!);
        }
    }
}
