// Stand-in for the maker's device library and the device: the kind of a message attachment.
namespace BackupAndRestoreCommon
{
    public enum AttachmentType
    {
        Image,
        Video,
        Audio,
        Size,
        Contact,
        File
    }
}
