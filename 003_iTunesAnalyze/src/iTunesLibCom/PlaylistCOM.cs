using System;
using ToolsHelper.SysLog;
using iTunesLib;
using iTunesAnalyze.iTunesLibCom.Model;

namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// iTunesCOM Api Playlist 包装类
    /// </summary>
    public class PlaylistCOM : iTunesLibCOM
    {
        public PlaylistCOM()
        {
            InitiTunesInstence();
        }

        /// <summary>
        /// 检查Playlist是否已经存在
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns></returns>
        public bool CheckPlayListIsExist(string playlistName)
        {
            return FindiTunesPlaylist(playlistName) != null;
        }

        /// <summary>
        /// 创建Playlist
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns>the new playlist; null when it could not be created</returns>
        public PlaylistModel CreatePlayList(string playlistName)
        {
            PlaylistModel playlistModel = null;
            try
            {
                IITPlaylist itPlaylist = itApp.CreatePlaylist(playlistName);
                if (itPlaylist != null)
                {
                    playlistModel = ToPlaylistModel(itPlaylist);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            return playlistModel;
        }

        /// <summary>
        /// 按名称查找Playlist
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns>the playlist; null when there is none of that name</returns>
        public PlaylistModel FindPlaylist(string playlistName)
        {
            IITPlaylist itPlaylist = FindiTunesPlaylist(playlistName);
            if (itPlaylist == null)
            {
                return null;
            }
            return ToPlaylistModel(itPlaylist);
        }

        /// <summary>
        /// 添加歌曲文件至Playlist
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="playlistModel"></param>
        /// <returns></returns>
        public bool AddTrackToPlaylist(string filePath, PlaylistModel playlistModel)
        {
            if (string.IsNullOrEmpty(filePath) || playlistModel == null)
            {
                return false;
            }
            IITUserPlaylist userPlaylist = playlistModel.ItPlayList as IITUserPlaylist;
            if (userPlaylist == null)
            {
                LogMessager.WriteInfo("Playlist Is Not A User Playlist.");
                return false;
            }
            IITOperationStatus toStatus = null;
            try
            {
                toStatus = userPlaylist.AddFile(filePath);
            }
            catch (Exception ex)
            {
                toStatus = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            return toStatus != null;
        }

        public override bool SetiTunesWindowMinmized()
        {
            return ControliTunesBrowserWindow(WindowType.Minimized, true);
        }

        private IITPlaylist FindiTunesPlaylist(string playlistName)
        {
            IITSource librarySource = itApp.LibrarySource;
            if (librarySource == null || librarySource.Playlists == null)
            {
                return null;
            }
            return librarySource.Playlists.get_ItemByName(playlistName);
        }

        private static PlaylistModel ToPlaylistModel(IITPlaylist itPlaylist)
        {
            PlaylistModel playlistModel = new PlaylistModel();
            playlistModel.ItPlayList = itPlaylist;
            playlistModel.Index = itPlaylist.Index;
            playlistModel.Name = itPlaylist.Name;
            playlistModel.PlaylistID = itPlaylist.PlaylistID;
            playlistModel.TrackCount = itPlaylist.Tracks != null ? itPlaylist.Tracks.Count : 0;
            playlistModel.PlayKind = (int)itPlaylist.Kind;
            return playlistModel;
        }
    }
}
