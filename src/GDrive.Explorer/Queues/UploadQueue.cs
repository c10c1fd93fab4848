using System.Collections.Concurrent;
using System.Linq;
using GDrive.Explorer.ViewModels;
using GDrive.Framework;
using System.ComponentModel;
using System.Threading;

namespace GDrive.Explorer.Queues
{
    internal static class UploadQueue
    {
        private static ConcurrentQueue<UploadQueueItem> uploadQueue = new ConcurrentQueue<UploadQueueItem>();
        internal static int FilesQueued;

        internal static void QueForUpload(UploadFileViewModel item, int maxiumumParallel = 1)
        {
            UploadQueueItem queueItem = new UploadQueueItem(item.Location, item.FilePath, item.Size) { QueueItem = item };
            if (!UploadQueue.Contains(queueItem))
            {
                item.IsUploading = true;
                uploadQueue.Enqueue(queueItem);

                UploadQueue.StartNextUpload(maxiumumParallel);
            }
                               
        }

        private static void StartNextUpload(int maxiumumParallel)
        {
            if (UploadQueue.FilesQueued < maxiumumParallel)
            {
                UploadQueueItem queueItem;

                System.Threading.Interlocked.Increment(ref FilesQueued);

                if (uploadQueue.TryDequeue(out queueItem))
                {
                    BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                    queueItem.Worker = worker;

                    worker.DoWork += (o, e) =>
                    {
                        e.Result = StorageServer.Current.UploadFile(queueItem);
                    };

                    worker.RunWorkerCompleted += (o, e) =>
                    {
                        if (e.Error == null && e.Result != null && bool.Parse(e.Result.ToString()))
                        {
                            UploadFileViewModel file = queueItem.QueueItem as UploadFileViewModel;
                            file.BytesSent = queueItem.BytesSent;
                            file.PercentageUploaded = 100;

                            System.Threading.Interlocked.Decrement(ref FilesQueued);
                            UploadQueue.StartNextUpload(maxiumumParallel);
                        }
                    };

                    worker.RunWorkerAsync();
                }
                else
                {
                    System.Threading.Interlocked.Decrement(ref FilesQueued);
                }
            }
        }
        
        internal static bool Contains(UploadQueueItem file)
        {
           return uploadQueue.Contains(file);
        }

        internal static UploadQueueItem Get(string path)
        {
            return uploadQueue.FirstOrDefault(f => f.FilePath.Equals(path));
        }

        internal static void CancelUpload(string path)
        {
            UploadQueueItem file = uploadQueue.FirstOrDefault(f => f.FilePath.Equals(path));

            if (file != null)
            {
                if (file.Worker.WorkerSupportsCancellation)
                    file.Worker.CancelAsync();
            }
        }
    }
}
