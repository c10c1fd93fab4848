/*
 * Holds one upload job: the target folder id, the local file path and the size. BytesSent is
 * raised by the upload content as chunks go out, and the Worker's pending cancellation stops the
 * upload between chunks.
 */
using System.ComponentModel;

namespace GDrive.Framework
{
    public class UploadQueueItem
    {
        public UploadQueueItem(string location, string filePath, long size)
        {
            this.Location = location;
            this.FilePath = filePath;
            this.Size = size;
        }

        /// <summary>
        /// Id of the folder that the file is to be uploaded to
        /// </summary>
        public string Location { get; private set; }

        public string FilePath { get; private set; }

        public long Size { get; private set; }

        public long BytesSent { get; set; }

        public object QueueItem { get; set; }

        public BackgroundWorker Worker { get; set; }

        public override bool Equals(object obj)
        {
            UploadQueueItem item = obj as UploadQueueItem;
            // Equality and hashing use only FilePath, so two items for the same local file match
            // even when their target folders differ.
            return item != null && this.FilePath.Equals(item.FilePath);
        }

        public override int GetHashCode()
        {
            return this.FilePath.GetHashCode();
        }
    }
}
