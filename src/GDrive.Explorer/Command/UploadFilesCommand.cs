/*
 * Command that gets local files to upload. A parameter that already holds FileInfo objects is used
 * as is; otherwise a multi-select open-file dialog asks the user. The chosen files then go to the
 * base Execute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace GDrive.Explorer.Command
{
    public class UploadFilesCommand : GenericCommandBase<IEnumerable<FileInfo>>
    {
        public UploadFilesCommand(Predicate<IEnumerable<FileInfo>> canExecute, Action<IEnumerable<FileInfo>> execute)
            : base(canExecute, execute)
        { }

        /// <summary>
        /// Hands the given files to the action; given none, asks for them
        /// </summary>
        public override void Execute(object parameter)
        {
            IEnumerable<FileInfo> files = parameter as IEnumerable<FileInfo>;
            if (files == null)
            {
                OpenFileDialog dialog = new OpenFileDialog() { Title = "Upload files", Multiselect = true };
                // ShowDialog returns a nullable bool, so both false and null, as after Cancel, end
                // here without running the action.
                if (dialog.ShowDialog() != true)
                    return;
                files = dialog.FileNames.Select(f => new FileInfo(f)).ToList();
            }
            base.Execute(files);
        }
    }
}
