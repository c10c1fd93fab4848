/*
 * Adapts a predicate and an action over T to WPF's ICommand. CanExecute and Execute cast the
 * untyped parameter to T and forward it. CanExecuteChanged is tied to
 * CommandManager.RequerySuggested, so WPF asks CanExecute again whenever it requeries commands.
 */
using System;
using System.Windows.Input;

namespace GDrive.Explorer.Command
{
    public class RelayCommand<T> : ICommand
    {
        public RelayCommand(Predicate<T> canExecute, Action<T> execute)
        {
            this.CanExecutePredicate = canExecute;
            this.ExecuteAction = execute;
        }

        protected Predicate<T> CanExecutePredicate { get; private set; }

        protected Action<T> ExecuteAction { get; private set; }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public virtual bool CanExecute(object parameter)
        {
            // A null predicate means the command can always run; a parameter that is not a T makes
            // the cast throw.
            return this.CanExecutePredicate == null || this.CanExecutePredicate((T)parameter);
        }

        public virtual void Execute(object parameter)
        {
            if (this.ExecuteAction != null)
            {
                this.ExecuteAction((T)parameter);
            }
        }
    }
}
