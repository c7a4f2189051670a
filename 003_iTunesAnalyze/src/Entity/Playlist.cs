using System.Collections.Generic;

namespace iTunesAnalyze.Entity
{
    /// <summary>
    /// iTunes playlist entity &The attribute name fits that in the library file.
    /// </summary>
    public class Playlist
    {
        /// <summary>
        /// playlist's name
        /// </summary>
        private string _name = "";
        /// <summary>
        /// is the master (library) playlist
        /// </summary>
        private bool _master;
        /// <summary>
        /// playlist id
        /// </summary>
        private int _playlistid;
        /// <summary>
        /// distinguished kind (music, movies, podcasts...; 0 for a user playlist)
        /// </summary>
        private int _distinguishedkind;
        /// <summary>
        /// music
        /// </summary>
        private string _music = "";
        /// <summary>
        /// playlist persistent id
        /// </summary>
        private string _playlistpersistentid = "";
        /// <summary>
        /// tv shows
        /// </summary>
        private bool _tvshows;
        /// <summary>
        /// visible
        /// </summary>
        private bool _visible = true;
        /// <summary>
        /// all items
        /// </summary>
        private bool _allitems;
        /// <summary>
        /// smart playlist info
        /// </summary>
        private byte[] _smartinfo;
        /// <summary>
        /// smart playlist criteria
        /// </summary>
        private byte[] _smartcriteria;
        /// <summary>
        /// track ids of the playlist
        /// </summary>
        private List<int> _items = new List<int>();

        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// master
        /// </summary>
        public bool Master
        {
            get { return _master; }
            set { _master = value; }
        }
        /// <summary>
        /// playlist id
        /// </summary>
        public int Playlistid
        {
            get { return _playlistid; }
            set { _playlistid = value; }
        }
        /// <summary>
        /// distinguished kind
        /// </summary>
        public int Distinguishedkind
        {
            get { return _distinguishedkind; }
            set { _distinguishedkind = value; }
        }
        /// <summary>
        /// music
        /// </summary>
        public string Music
        {
            get { return _music; }
            set { _music = value; }
        }
        /// <summary>
        /// playlist persistent id
        /// </summary>
        public string Playlistpersistentid
        {
            get { return _playlistpersistentid; }
            set { _playlistpersistentid = value; }
        }
        /// <summary>
        /// tv shows
        /// </summary>
        public bool Tvshows
        {
            get { return _tvshows; }
            set { _tvshows = value; }
        }
        /// <summary>
        /// visible
        /// </summary>
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
        /// <summary>
        /// all items
        /// </summary>
        public bool Allitems
        {
            get { return _allitems; }
            set { _allitems = value; }
        }
        /// <summary>
        /// smart info
        /// </summary>
        public byte[] Smartinfo
        {
            get { return _smartinfo; }
            set { _smartinfo = value; }
        }
        /// <summary>
        /// smart criteria
        /// </summary>
        public byte[] Smartcriteria
        {
            get { return _smartcriteria; }
            set { _smartcriteria = value; }
        }
        /// <summary>
        /// track ids of the playlist, in playlist order
        /// </summary>
        public List<int> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Add a track id to the playlist
        /// </summary>
        /// <param name="trackid"></param>
        public void AddItem(int trackid)
        {
            _items.Add(trackid);
        }
    }
}
