/*
 * The four iCloud data kinds: calendar, contact, note and bookmark.
 */
namespace TransferUI.Utilities
{
    public enum iCloudType
    {
        Calendar,
        Contact,
        Note,
        Bookmark
    }
}
