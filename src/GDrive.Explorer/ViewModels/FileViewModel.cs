/*
 * Wraps a GDriveFile for the file list and keeps an editable FileName apart from the stored Title,
 * so a new name can be typed and then saved or dropped. The save, rename and delete methods call
 * StorageServer.Current and return its success flag. Apart from Ok and Cancel on a new folder, the
 * ICommand properties are left for others to set.
 */
using System.Windows.Input;
using GDrive.Explorer.Command;
using GDrive.Framework;

namespace GDrive.Explorer.ViewModels
{
    public class FileViewModel : NotifyPropertyChangedBase
    {
        private GDriveFile file;
        private string fileName;
        private bool isEditing;

        public FileViewModel(GDriveFile file)
        {
            this.file = file;
            this.fileName = file.Title;
        }

        /// <summary>
        /// A new folder, not yet on Drive, in edit mode
        /// </summary>
        public FileViewModel(OkFileCommand okCommand, CancelFileCommand cancelCommand)
            : this(new GDriveFile() { Title = "New folder", IsFolder = true, FileSize = -1 })
        {
            // The wrapped GDriveFile has no Id, so this folder exists only locally until Create
            // sends it; its FileSize of -1 follows the no-size convention.
            this.OkCommand = okCommand;
            this.CancelCommand = cancelCommand;
            this.IsEditing = true;
        }

        public string Id
        {
            get { return this.file.Id; }
        }

        public string FileName
        {
            get { return this.fileName; }
            set
            {
                this.fileName = value;
                this.OnPropertyChanged("FileName");
            }
        }

        public bool IsFolder
        {
            get { return this.file.IsFolder; }
        }

        public long Size
        {
            get { return this.file.FileSize; }
        }

        public string DownloadUrl
        {
            get { return this.file.DownloadUrl; }
        }

        public bool IsEditing
        {
            get { return this.isEditing; }
            set
            {
                this.isEditing = value;
                this.OnPropertyChanged("IsEditing");
                // Turning editing off resets FileName to the wrapped Title, so Update or Create
                // must run before IsEditing is set to false, or the typed name is lost. Setting it
                // to true, as the new-folder constructor does, leaves the name alone.
                if (!value)
                {
                    // leaving edit mode without saving gives the name back
                    this.FileName = this.file.Title;
                }
            }
        }

        public ICommand OpenCommand { get; set; }

        public ICommand EditCommand { get; set; }

        public ICommand DeleteCommand { get; set; }

        public ICommand OkCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand UnTrashCommand { get; set; }

        /// <summary>
        /// Moves the file to the trash, or deletes it for good when it is in the trash already
        /// </summary>
        public bool Delete()
        {
            // The choice depends on the Trashed flag of the wrapped GDriveFile, which this class
            // never changes.
            return this.file.Trashed ? StorageServer.Current.DeleteFile(this.Id) : StorageServer.Current.TrashFile(this.Id);
        }

        public bool UnTrash()
        {
            return StorageServer.Current.UnTrashFile(this.Id);
        }

        public bool Create(string parentId)
        {
            // Sends the edited FileName, not the stored Title, under the given parent folder id.
            return StorageServer.Current.CreateFolder(this.FileName, parentId);
        }

        public bool Update()
        {
            return StorageServer.Current.RenameFile(this.Id, this.FileName);
        }
    }
}
