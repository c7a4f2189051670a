namespace ToolsHelper.MediaInfo
{
    /// <summary>
    /// Kinds of stream in a media file, numbered as the MediaInfo library numbers them.
    /// </summary>
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu
    }
}
