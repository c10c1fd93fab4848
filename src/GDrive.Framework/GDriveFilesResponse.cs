/*
 * One page of a file listing; NextPageToken is null when the reply has none, and otherwise it is
 * passed back as pageToken to get the next page.
 */
using System.Collections.Generic;

namespace GDrive.Framework
{
    public class GDriveFilesResponse
    {
        public List<GDriveFile> Files { get; set; }

        public string NextPageToken { get; set; }
    }
}
