/*
 * Talks to Drive's v2 REST API over one HttpClient and blocks on each call. Every request goes
 * through Send, which resolves the path against the base address and adds the Bearer token.
 * GetJson adds a success check and JSON parsing. ListFiles builds Drive query strings and maps the
 * items to GDriveFile. Uploads and downloads stream file bytes in 81920-byte chunks and keep the
 * queue item's byte counter current.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace GDrive.Framework
{
    /// <summary>
    /// Client of Google Drive's v2 REST API, signed in by the access token setting
    /// </summary>
    public class GDriveExplorer
    {
        /// <summary>
        /// Drive marks folders by this MIME type; it is sent when creating a folder and compared
        /// when listing.
        /// </summary>
        private const string FolderMimeType = "application/vnd.google-apps.folder";

        /// <summary>
        /// With an infinite timeout, a large transfer is never cut off by time, and a stalled
        /// request keeps its calling thread waiting.
        /// </summary>
        private readonly HttpClient client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };
        private readonly Uri apiUrl;
        private readonly string accessToken;

        /// <summary>
        /// Reads GDRIVE_API_URL (Drive's address) and GDRIVE_ACCESS_TOKEN (the OAuth access token sent as Bearer)
        /// </summary>
        public GDriveExplorer()
        {
            // Without GDRIVE_API_URL the built-in default base address is used; both values are
            // read once, so a changed variable takes effect only in a new instance.
            this.apiUrl = new Uri(Environment.GetEnvironmentVariable("GDRIVE_API_URL") ?? "https://www.googleapis.com/");
            this.accessToken = Environment.GetEnvironmentVariable("GDRIVE_ACCESS_TOKEN");
        }

        public GDriveAbout GetInfo()
        {
            JObject about = this.GetJson("drive/v2/about");
            return new GDriveAbout()
            {
                UserName = (string)about["name"],
                UserDisplayName = (string)about.SelectToken("user.displayName"),
                PictureUrl = (string)about.SelectToken("user.picture.url"),
                BytesTotal = (long?)about["quotaBytesTotal"] ?? 0,
                BytesUsed = (long?)about["quotaBytesUsed"] ?? 0
            };
        }

        public GDriveFilesResponse GetFiles(string folderId, string query, string pageToken, int? maxResults, SortOrder sortOrder)
        {
            // Example: folderId root with no search text and SortOrder.Title gives q = 'root' in
            // parents and trashed = false, with orderBy=title.
            return this.ListFiles(string.Format("'{0}' in parents and trashed = false", folderId), query, pageToken, maxResults, sortOrder == SortOrder.Title ? "title" : null);
        }

        public GDriveFilesResponse GetTrashedFiles(string query, string pageToken, int? maxResults)
        {
            return this.ListFiles("trashed = true", query, pageToken, maxResults, null);
        }

        public bool UploadFile(UploadQueueItem item)
        {
            // The upload is titled after the local file name and placed in item.Location; for
            // example, C:\x\a.txt is titled a.txt.
            JObject metadata = new JObject(new JProperty("title", Path.GetFileName(item.FilePath)), FolderParents(item.Location));
            // The JSON metadata part is added before the file part, and both go out as one
            // multipart/related request.
            MultipartContent content = new MultipartContent("related");
            content.Add(new StringContent(metadata.ToString(), Encoding.UTF8, "application/json"));
            content.Add(new UploadContent(item));
            // Only the status outcome is returned; a cancellation raised while the body is written
            // comes out of this call as an exception, not as false.
            return this.Send(HttpMethod.Post, "upload/drive/v2/files?uploadType=multipart", content).IsSuccessStatusCode;
        }

        public bool DownloadFile(DownloadQueueItem item)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
            // rather than held in memory; in Send the absolute DownloadUrl replaces the base
            // address.
            using (HttpResponseMessage response = this.Send(HttpMethod.Get, item.DownloadUrl, null, HttpCompletionOption.ResponseHeadersRead))
            {
                if (!response.IsSuccessStatusCode)
                    return false;

                byte[] buffer = new byte[81920];
                using (Stream source = response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                using (FileStream target = File.Create(item.FilePath))
                {
                    int read;
                    // Each chunk is written before BytesReceived grows, so the counter never runs
                    // ahead of the bytes on disk; File.Create replaces any existing file at that
                    // path.
                    while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        target.Write(buffer, 0, read);
                        item.BytesReceived += read;
                    }
                }
                return true;
            }
        }

        public bool CreateFolder(string title, string parentId)
        {
            // The body sets the title, the folder MIME type and a single parent, so Drive creates
            // an empty folder there.
            JObject folder = new JObject(new JProperty("title", title), new JProperty("mimeType", FolderMimeType), FolderParents(parentId));
            return this.Send(HttpMethod.Post, "drive/v2/files", Json(folder)).IsSuccessStatusCode;
        }

        public bool RenameFile(string id, string title)
        {
            return this.Send(new HttpMethod("PATCH"), "drive/v2/files/" + id, Json(new JObject(new JProperty("title", title)))).IsSuccessStatusCode;
        }

        public bool TrashFile(string id)
        {
            // Trashing and untrashing are POSTs with no body to the file's trash and untrash
            // endpoints, while DeleteFile removes the file with DELETE.
            return this.Send(HttpMethod.Post, "drive/v2/files/" + id + "/trash").IsSuccessStatusCode;
        }

        public bool UnTrashFile(string id)
        {
            return this.Send(HttpMethod.Post, "drive/v2/files/" + id + "/untrash").IsSuccessStatusCode;
        }

        public bool DeleteFile(string id)
        {
            return this.Send(HttpMethod.Delete, "drive/v2/files/" + id).IsSuccessStatusCode;
        }

        private GDriveFilesResponse ListFiles(string q, string query, string pageToken, int? maxResults, string orderBy)
        {
            // Backslashes are escaped before quotes, so the backslashes added before quotes are
            // not doubled; for example, it's becomes it\'s inside title contains '...'.
            if (!string.IsNullOrEmpty(query))
                q += string.Format(" and title contains '{0}'", query.Replace("\\", "\\\\").Replace("'", "\\'"));

            // The whole query is percent-encoded once as the q parameter; orderBy, pageToken and
            // maxResults are appended only when given.
            string path = "drive/v2/files?q=" + Uri.EscapeDataString(q);
            if (orderBy != null)
                path += "&orderBy=" + orderBy;
            if (!string.IsNullOrEmpty(pageToken))
                path += "&pageToken=" + Uri.EscapeDataString(pageToken);
            if (maxResults.HasValue)
                path += "&maxResults=" + maxResults.Value;

            JObject list = this.GetJson(path);
            return new GDriveFilesResponse()
            {
                Files = list["items"].Select(f => new GDriveFile()
                {
                    Id = (string)f["id"],
                    Title = (string)f["title"],
                    IsFolder = (string)f["mimeType"] == FolderMimeType,
                    FileSize = (long?)f["fileSize"] ?? -1,
                    DownloadUrl = (string)f["downloadUrl"],
                    Trashed = (bool?)f.SelectToken("labels.trashed") ?? false
                }).ToList(),
                NextPageToken = (string)list["nextPageToken"]
            };
        }

        private JObject GetJson(string path)
        {
            using (HttpResponseMessage response = this.Send(HttpMethod.Get, path))
            {
                response.EnsureSuccessStatusCode();
                return JObject.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        private HttpResponseMessage Send(HttpMethod method, string path, HttpContent content = null, HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead)
        {
            // new Uri(base, path) places a relative path under the base and keeps an absolute one
            // as it is; if the base has no trailing slash, its last segment is replaced.
            HttpRequestMessage request = new HttpRequestMessage(method, new Uri(this.apiUrl, path)) { Content = content };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", this.accessToken);
            // This blocks the calling thread until the reply arrives, so calling any public method
            // from the UI thread freezes it for that long.
            return this.client.SendAsync(request, completion).GetAwaiter().GetResult();
        }

        private static JProperty FolderParents(string parentId)
        {
            return new JProperty("parents", new JArray(new JObject(new JProperty("id", parentId))));
        }

        private static StringContent Json(JObject body)
        {
            return new StringContent(body.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The content of a local file, counting the bytes into BytesSent as they go out, until its worker is cancelled
        /// </summary>
        private class UploadContent : HttpContent
        {
            private readonly UploadQueueItem item;

            public UploadContent(UploadQueueItem item)
            {
                this.item = item;
                this.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            }

            /// <summary>
            /// Cancellation is checked after each read, so a pending cancel stops the upload before
            /// the next chunk goes out, and BytesSent stops growing.
            /// </summary>
            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                byte[] buffer = new byte[81920];
                using (FileStream file = File.OpenRead(this.item.FilePath))
                {
                    int read;
                    while ((read = await file.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        if (this.item.Worker != null && this.item.Worker.CancellationPending)
                            throw new OperationCanceledException();
                        await stream.WriteAsync(buffer, 0, read);
                        this.item.BytesSent += read;
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // Reporting the file's length lets the multipart content compute its total, so the
                // request carries a Content-Length rather than using chunked encoding.
                length = new FileInfo(this.item.FilePath).Length;
                return true;
            }
        }
    }
}
