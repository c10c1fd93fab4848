/*
 * Describes one local file queued for upload to a folder id. Its path and size come from a
 * FileInfo, while the upload state, bytes sent and percentage are set from outside and raise
 * change notifications. Equality and hashing both use the full path, so two instances for the same
 * file count as one item.
 */
using System;
using System.IO;

namespace GDrive.Explorer.ViewModels
{
    public class UploadFileViewModel : NotifyPropertyChangedBase
    {
        private FileInfo file;
        private string folderId;
        private bool isUploading;
        private long bytesSent;
        private int percentageUploaded;

        public UploadFileViewModel(string filePath, string folderId)
        {
            // FileInfo turns a relative path into an absolute FullName, resolved against the
            // current directory.
            this.file = new FileInfo(filePath);
            this.folderId = folderId;
        }

        public string FilePath
        {
            get { return this.file.FullName; }
        }

        /// <summary>
        /// Id of the folder that the file is to be uploaded to
        /// </summary>
        public string Location
        {
            get { return folderId; }
        }

        public long Size
        {
            // Reading this throws if the file does not exist at that moment.
            get { return this.file.Length; }
        }

        public bool IsUploading
        {
            get { return this.isUploading; }
            set
            {
                this.isUploading = value;
                // Notifies on every assignment, even when the value is unchanged.
                this.OnPropertyChanged("IsUploading");
            }
        }

        public long BytesSent
        {
            get
            {
                return this.bytesSent;
            }

            set
            {
                this.bytesSent = value;
                this.OnPropertyChanged("BytesSent");
            }
        }

        public int PercentageUploaded
        {
            get
            {
                return this.percentageUploaded;
            }
            set
            {
                this.percentageUploaded = value;
                this.OnPropertyChanged("PercentageUploaded");
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            UploadFileViewModel item = obj as UploadFileViewModel;

            if (item == null)
                return false;

            // Ordinal comparison, so paths that differ only in letter case are treated as
            // different files.
            return this.file.FullName.Equals(item.file.FullName);
        }

        public override int GetHashCode()
        {
            // Uses the same key as Equals, so equal items hash alike in sets and dictionaries.
            return this.file.FullName.GetHashCode();
        }
    }
}
