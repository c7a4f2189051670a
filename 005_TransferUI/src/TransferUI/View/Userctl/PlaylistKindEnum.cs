namespace TransferUI.View.Userctl
{
    /// <summary>
    /// 媒体库播放列表的种类，值与媒体库导出文件中的 Distinguished Kind 相同；
    /// LibraryTracks 和 Playlist 是页面自己的种类（-1 全部歌曲，-2 用户播放列表）。
    /// </summary>
    public enum PlaylistKindEnum
    {
        Playlist = -2,
        LibraryTracks = -1,
        Movie = 2,
        TVShow = 3,
        Music = 4,
        Book = 5,
        Ringtone = 7,
        Podcast = 10,
        VoiceMemo = 14,
        Application = 18,
        iTunesU = 31,
        HomeVideo = 48
    }
}
