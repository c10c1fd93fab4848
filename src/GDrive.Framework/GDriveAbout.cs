/*
 * Account name, picture and storage quota from Drive's about call; both byte counts are 0 when the
 * reply omits them.
 */
namespace GDrive.Framework
{
    public class GDriveAbout
    {
        public string UserName { get; set; }

        public string UserDisplayName { get; set; }

        public string PictureUrl { get; set; }

        public long BytesTotal { get; set; }

        public long BytesUsed { get; set; }
    }
}
