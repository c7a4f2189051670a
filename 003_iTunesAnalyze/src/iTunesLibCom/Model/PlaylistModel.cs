using System;
using iTunesLib;

namespace iTunesAnalyze.iTunesLibCom.Model
{
    /// <summary>
    /// Playlist Model
    /// </summary>
    public class PlaylistModel
    {
        /// <summary>
        /// IITPlaylist
        /// </summary>
        private IITPlaylist _itPlayList;

        /// <summary>
        /// index
        /// </summary>
        private int _index;

        /// <summary>
        /// name
        /// </summary>
        private string _name = "";

        /// <summary>
        /// playlistid
        /// </summary>
        private int _playlistID;

        /// <summary>
        /// trackcount
        /// </summary>
        private int _trackCount;

        /// <summary>
        /// playkind
        /// </summary>
        private int _playKind;

        /// <summary>
        /// IITPlaylist
        /// </summary>
        public IITPlaylist ItPlayList
        {
            get { return _itPlayList; }
            set { _itPlayList = value; }
        }
        /// <summary>
        /// index
        /// </summary>
        public int Index
        {
            get { return _index; }
            set { _index = value; }
        }
        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// playlist id
        /// </summary>
        public int PlaylistID
        {
            get { return _playlistID; }
            set { _playlistID = value; }
        }
        /// <summary>
        /// track count
        /// </summary>
        public int TrackCount
        {
            get { return _trackCount; }
            set { _trackCount = value; }
        }
        /// <summary>
        /// play kind id
        /// </summary>
        public int PlayKind
        {
            get { return _playKind; }
            set { _playKind = value; }
        }

       

    }

}
