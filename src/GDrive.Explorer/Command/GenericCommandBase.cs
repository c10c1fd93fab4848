/*
 * Adapts a typed delegate command to untyped command calls, casting each parameter to T with "as",
 * so a parameter of another type reaches the delegates as null.
 */
using System;

namespace GDrive.Explorer.Command
{
    public class GenericCommandBase<T> : RelayCommand<T> where T : class
    {
        public GenericCommandBase(Predicate<T> canExecute, Action<T> execute)
            : base(canExecute, execute)
        { }

        public override void Execute(object parameter)
        {
            if (base.ExecuteAction != null)
            {
                base.ExecuteAction(parameter as T);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Reports false when no predicate was supplied, so the command stays disabled rather
            // than throwing.
            return base.CanExecutePredicate != null && base.CanExecutePredicate(parameter as T);
        }
    }
}
