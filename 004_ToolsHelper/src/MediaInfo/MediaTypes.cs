using System;

namespace ToolsHelper.MediaInfo
{
    /// <summary>
    /// What an opened file holds: video and/or audio streams, or Unknown when it cannot be told.
    /// </summary>
    [Flags]
    public enum MediaTypes
    {
        Unknown = 0,
        Video = 1,
        Audio = 2
    }
}
