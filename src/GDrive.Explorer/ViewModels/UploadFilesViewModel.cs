/*
 * Tracks the files chosen for upload and keeps a marker file for each pending one in a hidden
 * Uploads folder under the user's application data, so the list can be rebuilt on the next start.
 * A marker's name encodes the local path and its content holds the upload location. Adding a file
 * subscribes to its notifications, counts its size into the total and hands it to UploadQueue. The
 * handler then pushes overall progress and upload state to the main FilesViewModel. It also
 * removes each finished file, deletes that file's marker and refreshes the destination folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using GDrive.Framework;
using GDrive.Explorer.Queues;

namespace GDrive.Explorer.ViewModels
{
    public class UploadFilesViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// This suffix marks marker files. It is used to find them and is stripped again when they
        /// are read back.
        /// </summary>
        private const string ARCHIVE = ".~";
        /// <summary>
        /// These tokens replace characters not allowed in file names. C:\a\b.txt becomes the marker
        /// C^C^^B^a^B^b.txt.~ and decodes back in reverse order.
        /// </summary>
        private const string BACKSLASH = "^B^";
        private const string COLON = "^C^";

        private FilesViewModel mainviewModel;
        private string uploadsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"GDrive.Explorer\Uploads");

        /// <summary>
        /// The total only grows while the view model lives, and completedFileSize holds the bytes
        /// of files already removed from the list, so progress stays relative to everything added.
        /// </summary>
        private long totalFileSize;
        private long completedFileSize;
        private ObservableCollection<UploadFileViewModel> files;

        public UploadFilesViewModel(FilesViewModel mainviewModel)
        {
            // Restored files are only loaded into Files. They are not subscribed, counted into
            // totalFileSize or queued, and this runs before mainviewModel is set.
            this.InitializeFileCollection();
            this.mainviewModel = mainviewModel;
        }

        public ObservableCollection<UploadFileViewModel> Files
        {
            get
            {
                return this.files;
            }
            set
            {
                this.files = value;
                this.OnPropertyChanged("Files");
            }

        }

        public void AddFiles(IEnumerable<UploadFileViewModel> fileinfos)
        {
            if (fileinfos != null && fileinfos.Any())
            {
                // Union drops entries equal to ones already listed and appends the rest. The field
                // gets a new collection instead of being changed in place, so the Files
                // notification below is what refreshes bindings.
                this.files = new ObservableCollection<UploadFileViewModel>(this.files.Union(fileinfos));
                this.RememberToArchive(fileinfos);

                this.OnPropertyChanged("Files");
                this.OnPropertyChanged("IsUploading");
                this.OnPropertyChanged("UploadPercentage");
            }
        }

        public void AddFile(UploadFileViewModel file)
        {
            // The subscription comes before queueing because QueueForUpload sets IsUploading, and
            // the handler must see that first change.
            file.PropertyChanged += new PropertyChangedEventHandler(this.PropertyChangedHandler);
            this.totalFileSize += file.Size;
            this.AddFiles(new UploadFileViewModel[]{ file });

            UploadQueue.QueueForUpload(file);
        }

        public void RemoveFile(UploadFileViewModel file)
        {
            // Unsubscribing happens even when the file was not in the list, and in that case
            // nothing else changes.
            file.PropertyChanged -= new PropertyChangedEventHandler(this.PropertyChangedHandler);
            if (this.files.Remove(file))
            {
                this.ForgetToArchive(file);
                this.OnPropertyChanged("Files");
                this.OnPropertyChanged("IsUploading");
                this.OnPropertyChanged("UploadPercentage");
            }
        }

        public void RemoveAll()
        {
            if (this.files.Any())
            {
                this.files.Clear();
                // Every marker in the folder is deleted, not only the ones for the files just
                // cleared.
                this.ForgetAllFiles();
                this.OnPropertyChanged("Files");
                this.OnPropertyChanged("IsUploading");
                this.OnPropertyChanged("UploadPercentage");
            }
        }

        private void PropertyChangedHandler(object o, PropertyChangedEventArgs e)
        {
            // Other property changes are ignored; only upload state and progress affect the
            // totals.
            if (e.PropertyName.Equals("IsUploading") || e.PropertyName.Equals("PercentageUploaded"))
            {
                UploadFileViewModel item = o as UploadFileViewModel;

                if (item != null)
                {
                    if (files.Any(f => f.IsUploading))
                    {
                        // Bytes still in the list are added to bytes of files already removed.
                        // With a 300-byte total, a finished 100-byte file and 50 bytes sent of
                        // another, this gives 150 / 300, which is 50 %.
                        long bytesSent = files.Sum(f => f.BytesSent) + completedFileSize;

                        this.mainviewModel.UploadPercentage = (int)((float)bytesSent / totalFileSize * 100);
                    }

                    // UploadQueue sets BytesSent before PercentageUploaded reaches 100, so the
                    // completed size added here is final. The completed size is added before
                    // removal so later progress still counts these bytes.
                    if (item.PercentageUploaded >= 100)
                    {
                        this.completedFileSize += item.BytesSent;
                        this.RemoveFile(item);
                        this.mainviewModel.RefreshFolder(item.Location);
                    }

                    // This is computed after any removal, so the last file finishing clears the
                    // main upload flag.
                    this.mainviewModel.IsUploading = files.Any(f => f.IsUploading);
                }
            }
        }
        

        private void RememberToArchive(IEnumerable<UploadFileViewModel> fileinfos)
        {
            // Any existing marker for the same path is overwritten with the current location.
            fileinfos.ToList().ForEach(f => File.WriteAllText(this.ArchivePath(f), f.Location));
        }
        
        private void ForgetToArchive(UploadFileViewModel item)
        {
            File.Delete(this.ArchivePath(item));
        }

        private void ForgetAllFiles()
        {
            // Markers are selected by the ARCHIVE suffix.
            Directory.GetFiles(this.uploadsPath, "*" + ARCHIVE).ToList().ForEach(File.Delete);
        }

        /// <summary>
        /// The archive file of a pending upload, named after its local path, as InitializeFileCollection reads it back
        /// </summary>
        private string ArchivePath(UploadFileViewModel item)
        {
            return Path.Combine(this.uploadsPath, item.FilePath.Replace("\\", BACKSLASH).Replace(":", COLON) + ARCHIVE);
        }

        private void InitializeFileCollection()
        {
            // On first run there is nothing to restore: the hidden folder is created and the list
            // starts empty.
            if (!Directory.Exists(this.uploadsPath))
            {
                this.files = new ObservableCollection<UploadFileViewModel>();
                DirectoryInfo dirInfo = Directory.CreateDirectory(this.uploadsPath);
                dirInfo.Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }
            else
            {
                List<UploadFileViewModel> uploadFiles = new List<UploadFileViewModel>();

                string [] items = Directory.GetFiles(this.uploadsPath, "*" + ARCHIVE);
                if (items != null && items.Length > 0)
                {
                    items.ToList().ForEach(f =>
                    {
                        string fileLocation = File.ReadAllText(f);
                        // GetFileName drops the folder, and TrimEnd removes trailing '.' and '~'
                        // characters. The tokens are then turned back into the path separators and
                        // the drive colon.
                        f = Path.GetFileName(f).TrimEnd(ARCHIVE.ToCharArray())
                                                    .Replace(BACKSLASH, "\\")
                                                    .Replace(COLON, ":")
                                                    .Replace(this.uploadsPath + "\\", string.Empty);

                        UploadFileViewModel vm = new UploadFileViewModel(f, fileLocation);
                        uploadFiles.Add(vm);
                    });
                }

                // Distinct collapses restored entries that UploadFileViewModel treats as equal.
                this.files = new ObservableCollection<UploadFileViewModel>(uploadFiles.Distinct());
                
            }

            this.OnPropertyChanged("Files");
        }

    }
}
