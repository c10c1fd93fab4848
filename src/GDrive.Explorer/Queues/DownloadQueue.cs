/*
 * Downloads Drive files on BackgroundWorkers, with at most maximumParallel running at once. Queued
 * items wait in a shared concurrent queue, and the FilesQueued counter holds the number of slots
 * in use. Each finished download frees its slot and starts the next item, so the queue drains
 * without a separate loop.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using GDrive.Explorer.ViewModels;
using GDrive.Framework;

namespace GDrive.Explorer.Queues
{
    internal static class DownloadQueue
    {
        private static ConcurrentQueue<DownloadQueueItem> downloadQueue = new ConcurrentQueue<DownloadQueueItem>();
        internal static int FilesQueued;

        internal static void QueueForDownload(FileViewModel file, string path, int maximumParallel = 1)
        {
            DownloadQueueItem queueItem = new DownloadQueueItem(file.DownloadUrl, path, file.Size) { QueueItem = file };
            // Items are equal by FilePath, so a second request for the same target path is dropped
            // while the first still waits; items already dequeued are no longer compared.
            if (!downloadQueue.Contains(queueItem))
            {
                downloadQueue.Enqueue(queueItem);

                DownloadQueue.StartNextDownload(maximumParallel);
            }
        }

        private static void StartNextDownload(int maximumParallel)
        {
            if (DownloadQueue.FilesQueued < maximumParallel)
            {
                DownloadQueueItem queueItem;

                // The slot is claimed before dequeuing and is given back below if the queue turns
                // out to be empty.
                Interlocked.Increment(ref FilesQueued);

                if (downloadQueue.TryDequeue(out queueItem))
                {
                    BackgroundWorker worker = new BackgroundWorker() { WorkerSupportsCancellation = true };
                    queueItem.Worker = worker;

                    worker.DoWork += (o, e) =>
                    {
                        e.Result = StorageServer.Current.DownloadFile(queueItem);
                    };

                    worker.RunWorkerCompleted += (o, e) =>
                    {
                        // A thrown error and a false result both show the failed path; either way
                        // the slot is released and the next item starts.
                        if (e.Error != null || !(bool)e.Result)
                            MessageBox.Show("Download failed: " + queueItem.FilePath);
                        Interlocked.Decrement(ref FilesQueued);
                        DownloadQueue.StartNextDownload(maximumParallel);
                    };

                    worker.RunWorkerAsync();
                }
                else
                {
                    Interlocked.Decrement(ref FilesQueued);
                }
            }
        }
    }
}
