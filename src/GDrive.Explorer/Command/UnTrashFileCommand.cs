/*
 * Wraps execute and can-execute delegates that take a FileViewModel, casting the untyped parameter
 * with "as". A parameter of any other type is passed on as null, and a missing predicate makes
 * CanExecute false.
 */
using System;
using GDrive.Explorer.ViewModels;

namespace GDrive.Explorer.Command
{
    public class UnTrashFileCommand : RelayCommand<FileViewModel>
    {
        public UnTrashFileCommand(Predicate<FileViewModel> canExecute, Action<FileViewModel> execute)
            : base(canExecute, execute)
        { }

        public override void Execute(object parameter)
        {
            if (base.ExecuteAction != null)
            {
                base.ExecuteAction(parameter as FileViewModel);
            }
        }

        public override bool CanExecute(object parameter)
        {
            return base.CanExecutePredicate != null && base.CanExecutePredicate(parameter as FileViewModel);
        }
    }
}
