/*
 * A plain holder that pairs a playlist name with a music file path. Both start as empty strings,
 * and neither setter checks its value.
 */
namespace iTunesAnalyze.LibraryWriteData
{
    /// <summary>
    /// 存储用户选中的Playlist和需要添加至iTunes Library中的音乐
    /// </summary>
    public class PlaylistTrack
    {
        private string _playlistname = "";

        public string Playlistname
        {
            get { return _playlistname; }
            set { _playlistname = value; }
        }

        private string _musicpath = "";

        public string Musicpath
        {
            get { return _musicpath; }
            set { _musicpath = value; }
        }

    }
}
