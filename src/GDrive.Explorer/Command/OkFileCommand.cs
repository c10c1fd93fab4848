/*
 * Command type that FileViewModel's new-folder constructor takes as OkCommand; it passes its
 * predicate and action to GenericCommandBase.
 */
using System;
using GDrive.Explorer.ViewModels;

namespace GDrive.Explorer.Command
{
    public class OkFileCommand : GenericCommandBase<FileViewModel>
    {
        public OkFileCommand(Predicate<FileViewModel> canExecute, Action<FileViewModel> execute)
            : base(canExecute, execute)
        { }
    }
}
