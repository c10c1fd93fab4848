/*
 * FileViewModel-typed command that passes its predicate and action straight to the
 * GenericCommandBase constructor.
 */
using System;
using GDrive.Explorer.ViewModels;

namespace GDrive.Explorer.Command
{
    public class EditFileCommand : GenericCommandBase<FileViewModel>
    {
        public EditFileCommand(Predicate<FileViewModel> canExecute, Action<FileViewModel> execute)
            : base(canExecute, execute)
        { }
    }
}
