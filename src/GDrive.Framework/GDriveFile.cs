namespace GDrive.Framework
{
    public class GDriveFile
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public bool IsFolder { get; set; }

        /// <summary>
        /// Size in bytes; -1 where Drive gives none (folders, Google documents)
        /// </summary>
        public long FileSize { get; set; }

        public string DownloadUrl { get; set; }

        public bool Trashed { get; set; }
    }
}
