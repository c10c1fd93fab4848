/*
 * Holds one shared GDriveExplorer instance in a mutable static field.
 */
using GDrive.Framework;
namespace GDrive.Explorer.ViewModels
{
    public static class StorageServer
    {
        public static GDriveExplorer Current = new GDriveExplorer();
    }

}
