/*
 * Holds one download job: the source URL, the local target path and the expected size. It also
 * carries BytesReceived, which DownloadFile raises chunk by chunk, and the BackgroundWorker that
 * runs the job.
 */
using System.ComponentModel;

namespace GDrive.Framework
{
    public class DownloadQueueItem
    {
        public DownloadQueueItem(string downloadUrl, string filePath, long size)
        {
            this.DownloadUrl = downloadUrl;
            this.FilePath = filePath;
            this.Size = size;
        }

        public string DownloadUrl { get; private set; }

        /// <summary>
        /// Local path that the file is saved to
        /// </summary>
        public string FilePath { get; private set; }

        public long Size { get; private set; }

        public long BytesReceived { get; set; }

        public object QueueItem { get; set; }

        public BackgroundWorker Worker { get; set; }

        public override bool Equals(object obj)
        {
            DownloadQueueItem item = obj as DownloadQueueItem;
            // Items are equal when their FilePath matches, whatever their URL, which lets the
            // queue spot a second download to the same file; GetHashCode uses the same key.
            return item != null && this.FilePath.Equals(item.FilePath);
        }

        public override int GetHashCode()
        {
            return this.FilePath.GetHashCode();
        }
    }
}
