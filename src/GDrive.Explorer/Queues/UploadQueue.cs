/*
 * Runs uploads through a process-wide queue. Items wait in a concurrent queue, then move into a
 * dictionary keyed by local file path while a BackgroundWorker uploads them, and they leave it
 * when the worker completes. FilesQueued counts the slots taken. Each completion frees its slot
 * and starts the next waiting item, so the queue drains itself with at most maximumParallel
 * uploads started by this chain. Cancellation goes through each item's own worker, whether the
 * item is waiting or running.
 */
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
        private static ConcurrentDictionary<string, UploadQueueItem> uploading = new ConcurrentDictionary<string, UploadQueueItem>();
        internal static int FilesQueued;

        internal static void QueueForUpload(UploadFileViewModel item, int maximumParallel = 1)
        {
            UploadQueueItem queueItem = new UploadQueueItem(item.Location, item.FilePath, item.Size) { QueueItem = item, Worker = new BackgroundWorker() { WorkerSupportsCancellation = true } };
            // An item that is already waiting or uploading is ignored, so its view model is not
            // flagged or queued a second time.
            if (!UploadQueue.Contains(queueItem))
            {
                item.IsUploading = true;
                uploadQueue.Enqueue(queueItem);

                UploadQueue.StartNextUpload(maximumParallel);
            }
                               
        }

        private static void StartNextUpload(int maximumParallel)
        {
            if (UploadQueue.FilesQueued < maximumParallel)
            {
                UploadQueueItem queueItem;

                // The slot is reserved before dequeuing. It is given back when nothing was waiting
                // or when the worker completes.
                Interlocked.Increment(ref FilesQueued);

                if (uploadQueue.TryDequeue(out queueItem))
                {
                    BackgroundWorker worker = queueItem.Worker;
                    // cancelled while waiting: RunWorkerAsync clears CancellationPending
                    bool cancelled = worker.CancellationPending;
                    // The item is registered under its path before it runs, so Contains, Get and
                    // CancelUpload still find it after it has left the queue.
                    uploading[queueItem.FilePath] = queueItem;

                    worker.DoWork += (o, e) =>
                    {
                        // Setting e.Cancel makes RunWorkerCompleted report Cancelled, which sends
                        // the item down the failure branch without uploading.
                        e.Cancel = cancelled;
                        if (!cancelled)
                            e.Result = StorageServer.Current.UploadFile(queueItem);
                    };

                    worker.RunWorkerCompleted += (o, e) =>
                    {
                        UploadFileViewModel file = queueItem.QueueItem as UploadFileViewModel;
                        UploadQueueItem done;
                        uploading.TryRemove(queueItem.FilePath, out done);
                        // Only a result whose text parses as true counts as success. Errors,
                        // cancellation or a false result clear IsUploading instead.
                        if (e.Error == null && !e.Cancelled && e.Result != null && bool.Parse(e.Result.ToString()))
                        {
                            file.BytesSent = queueItem.BytesSent;
                            file.PercentageUploaded = 100;
                        }
                        else
                        {
                            file.IsUploading = false;
                        }

                        Interlocked.Decrement(ref FilesQueued);
                        // Filling the freed slot from the completion handler chains the uploads
                        // one after another.
                        UploadQueue.StartNextUpload(maximumParallel);
                    };

                    worker.RunWorkerAsync();
                }
                else
                {
                    Interlocked.Decrement(ref FilesQueued);
                }
            }
        }
        
        internal static bool Contains(UploadQueueItem file)
        {
           return uploadQueue.Contains(file) || uploading.ContainsKey(file.FilePath);
        }

        internal static UploadQueueItem Get(string path)
        {
            // Waiting items are searched before running ones; an unknown path returns null.
            return uploadQueue.Concat(uploading.Values).FirstOrDefault(f => f.FilePath.Equals(path));
        }

        internal static void CancelUpload(string path)
        {
            UploadQueueItem file = UploadQueue.Get(path);

            if (file != null)
            {
                // For a waiting item, the flag set here is read when the item is dequeued, so it
                // completes as cancelled without uploading.
                if (file.Worker.WorkerSupportsCancellation)
                    file.Worker.CancelAsync();
            }
        }
    }
}
