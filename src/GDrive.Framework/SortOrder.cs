/*
 * Its only member, Title, makes GetFiles ask Drive for orderBy=title.
 */
namespace GDrive.Framework
{
    public enum SortOrder
    {
        Title
    }
}
