using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace GDrive.Framework.Tests
{
    /// <summary>
    /// Each test talks through a new GDriveExplorer to its own Drive stand-in on a free port of 127.0.0.1.
    /// </summary>
    public class GDriveExplorerTests : IDisposable
    {
        private const string Token = "test-token";
        private readonly DriveServer.DriveServer server;
        private readonly GDriveExplorer explorer;

        public GDriveExplorerTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            this.server = new DriveServer.DriveServer(url, Token);
            this.server.Start();
            Environment.SetEnvironmentVariable("GDRIVE_API_URL", url);
            Environment.SetEnvironmentVariable("GDRIVE_ACCESS_TOKEN", Token);
            this.explorer = new GDriveExplorer();
        }

        public void Dispose()
        {
            this.server.Stop();
        }

        private string[] Titles(GDriveFilesResponse response)
        {
            return response.Files.Select(f => f.Title).ToArray();
        }

        private GDriveFile Find(string folderId, string title)
        {
            return this.explorer.GetFiles(folderId, null, null, null, SortOrder.Title).Files.Single(f => f.Title == title);
        }

        private UploadQueueItem Upload(string folderId, string name, byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content);
            UploadQueueItem item = new UploadQueueItem(folderId, path, content.Length);
            Assert.True(this.explorer.UploadFile(item));
            return item;
        }

        [Fact]
        public void BrowseListsOnlyTheFolderUntrashedFilesSortedByTitle()
        {
            Assert.True(this.explorer.CreateFolder("Photos", "root"));
            string photos = this.Find("root", "Photos").Id;
            this.Upload(photos, "zebra.jpg", new byte[] { 1 });
            this.Upload(photos, "apple.jpg", new byte[] { 2 });
            this.Upload(photos, "old.jpg", new byte[] { 3 });
            this.Upload("root", "elsewhere.jpg", new byte[] { 4 });
            Assert.True(this.explorer.TrashFile(this.Find(photos, "old.jpg").Id));

            GDriveFilesResponse response = this.explorer.GetFiles(photos, null, null, null, SortOrder.Title);

            Assert.Equal(new[] { "apple.jpg", "zebra.jpg" }, this.Titles(response));
            Assert.True(this.Find("root", "Photos").IsFolder);
            Assert.Equal(-1, this.Find("root", "Photos").FileSize);
        }

        [Fact]
        public void SearchFiltersTheFolderAndTheTrashByTitle()
        {
            foreach (string title in new[] { "Tax report", "Holiday", "it's a report", "Report old" })
                Assert.True(this.explorer.CreateFolder(title, "root"));
            Assert.True(this.explorer.TrashFile(this.Find("root", "Report old").Id));

            Assert.Equal(new[] { "it's a report", "Tax report" }, this.Titles(this.explorer.GetFiles("root", "report", null, null, SortOrder.Title)));
            Assert.Equal(new[] { "it's a report" }, this.Titles(this.explorer.GetFiles("root", "it's", null, null, SortOrder.Title)));
            Assert.Equal(new[] { "Report old" }, this.Titles(this.explorer.GetTrashedFiles("report", null, null)));
            Assert.Empty(this.explorer.GetTrashedFiles("holiday", null, null).Files);
        }

        [Fact]
        public void TrashUnTrashAndDeleteMoveAFile()
        {
            this.Upload("root", "draft.txt", new byte[] { 1, 2 });
            string id = this.Find("root", "draft.txt").Id;

            Assert.True(this.explorer.TrashFile(id));
            Assert.Empty(this.explorer.GetFiles("root", null, null, null, SortOrder.Title).Files);
            Assert.True(this.explorer.GetTrashedFiles(null, null, null).Files.Single().Trashed);

            Assert.True(this.explorer.UnTrashFile(id));
            Assert.Empty(this.explorer.GetTrashedFiles(null, null, null).Files);
            Assert.False(this.Find("root", "draft.txt").Trashed);

            Assert.True(this.explorer.DeleteFile(id));
            Assert.Empty(this.explorer.GetFiles("root", null, null, null, SortOrder.Title).Files);
            Assert.False(this.explorer.DeleteFile(id));
        }

        [Fact]
        public void CreateFolderInAFolderThenRenameIt()
        {
            Assert.True(this.explorer.CreateFolder("Work", "root"));
            string work = this.Find("root", "Work").Id;
            Assert.True(this.explorer.CreateFolder("New folder", work));

            Assert.True(this.explorer.RenameFile(this.Find(work, "New folder").Id, "Plans"));

            Assert.Equal(new[] { "Plans" }, this.Titles(this.explorer.GetFiles(work, null, null, null, SortOrder.Title)));
            Assert.True(this.Find(work, "Plans").IsFolder);
            Assert.False(this.explorer.RenameFile("missing", "x"));
        }

        [Fact]
        public void UploadThenDownloadGivesTheSameBytes()
        {
            byte[] content = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            UploadQueueItem upload = this.Upload("root", "data.bin", content);
            Assert.Equal(content.Length, upload.BytesSent);

            GDriveFile file = this.Find("root", "data.bin");
            Assert.Equal(content.Length, file.FileSize);
            DownloadQueueItem download = new DownloadQueueItem(file.DownloadUrl, Path.GetTempFileName(), file.FileSize);

            Assert.True(this.explorer.DownloadFile(download));

            Assert.Equal(content, File.ReadAllBytes(download.FilePath));
            Assert.Equal(content.Length, download.BytesReceived);

            UploadQueueItem cancelled = new UploadQueueItem("root", download.FilePath, content.Length) { Worker = new BackgroundWorker() { WorkerSupportsCancellation = true } };
            cancelled.Worker.CancelAsync();
            Assert.ThrowsAny<Exception>(() => this.explorer.UploadFile(cancelled));
            Assert.Equal(new[] { "data.bin" }, this.Titles(this.explorer.GetFiles("root", null, null, null, SortOrder.Title)));
        }

        [Fact]
        public void AboutReportsTheQuotaUsedByTheUploads()
        {
            Assert.Equal(0, this.explorer.GetInfo().BytesUsed);

            this.Upload("root", "notes.txt", new byte[1234]);

            GDriveAbout about = this.explorer.GetInfo();
            Assert.Equal(1234, about.BytesUsed);
            Assert.True(about.BytesTotal > about.BytesUsed);
            Assert.False(string.IsNullOrEmpty(about.UserName));
        }

        [Fact]
        public void ARefusedTokenThrowsOnGetAndFailsTheOtherCalls()
        {
            Environment.SetEnvironmentVariable("GDRIVE_ACCESS_TOKEN", "expired");
            GDriveExplorer refused = new GDriveExplorer();

            Assert.ThrowsAny<Exception>(() => refused.GetInfo());
            Assert.ThrowsAny<Exception>(() => refused.GetFiles("root", null, null, null, SortOrder.Title));
            Assert.False(refused.CreateFolder("x", "root"));
            Assert.Empty(this.explorer.GetFiles("root", null, null, null, SortOrder.Title).Files);
        }
    }
}
