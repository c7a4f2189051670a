using System.Collections.Generic;
using CalrivioPodLib;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.Parsers.iTunesDB;
using ToolsHelper.SysLog;

namespace TransferUI.DataAccess
{
    /// <summary>
    /// The playlists of the device the media pages show: one instance, set to a device by
    /// InitPlaylistRepository and read by the playlist page and the add-to-playlist menus.
    /// </summary>
    public class PlaylistRepository
    {
        #region MemberVariables
        private static PlaylistRepository _instence = null;
        private DataBoundList<Playlist> _playlistData = null;
        #endregion

        #region MemberProperties

        public DataBoundList<Playlist> PlaylistData
        {
            get { return _playlistData; }
        }

        #endregion

        #region Methods

        public static PlaylistRepository CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new PlaylistRepository();
            }
            return _instence;
        }

        public void InitPlaylistRepository(IPod ipod)
        {
            if (ipod == null || ipod.Playlists == null)
            {
                LogMessager.WriteInfo("device ipod object or its playlists is null.");
                _playlistData = null;
                return;
            }
            _playlistData = ipod.Playlists.BindingList;
        }

        /// <summary>
        /// The playlists the user made: neither master nor smart, and none of the special kinds.
        /// </summary>
        public List<Playlist> GetUserAddPlaylist()
        {
            List<Playlist> userPlaylists = new List<Playlist>();
            if (_playlistData == null)
            {
                return userPlaylists;
            }
            foreach (Playlist item in _playlistData)
            {
                if (item.IsMaster || item.IsSmartPlaylist || item.IsPodcastPlaylist || item.IsAudiobookPlaylist
                    || item.IsiTunesUPlaylist || item.IsVoiceMemoPlaylist || item.IsPurchases)
                {
                    continue;
                }
                userPlaylists.Add(item);
            }
            return userPlaylists;
        }

        #endregion
    }
}
