/*
 * Adapts a pair of delegates to WPF's ICommand so view models can bind buttons straight to
 * methods. CanExecute asks the optional predicate and Execute calls the action, each with the
 * binding's parameter. RaiseCanExecuteChanged makes bound controls ask CanExecute again.
 */
using System;
using System.Windows.Input;

namespace pelteNo.Utility
{
    /// <summary>
    /// An ICommand over two delegates. It does not requery CanExecute by itself: whoever changes
    /// what CanExecute reads calls RaiseCanExecuteChanged.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Predicate<object> _canExecute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A command built without a predicate is enabled for every parameter, null included.
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
