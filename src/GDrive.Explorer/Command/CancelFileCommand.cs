/*
 * Command type that FileViewModel's new-folder constructor takes as CancelCommand; it passes its
 * predicate and action on to GenericCommandBase.
 */
using System;
using GDrive.Explorer.ViewModels;

namespace GDrive.Explorer.Command
{
    public class CancelFileCommand : GenericCommandBase<FileViewModel>
    {
        public CancelFileCommand(Predicate<FileViewModel> canExecute, Action<FileViewModel> execute)
            : base(canExecute, execute)
        { }
    }
}
