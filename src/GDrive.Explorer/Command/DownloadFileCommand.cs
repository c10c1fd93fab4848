/*
 * Command whose predicate and action take a FileViewModel; both go unchanged to
 * GenericCommandBase.
 */
using System;
using GDrive.Explorer.ViewModels;

namespace GDrive.Explorer.Command
{
    public class DownloadFileCommand : GenericCommandBase<FileViewModel>
    {
        public DownloadFileCommand(Predicate<FileViewModel> canExecute, Action<FileViewModel> execute)
            : base(canExecute, execute)
        { }
    }
}
