namespace iTunesAnalyze.iTunesLibCom.Model
{
    /// <summary>
    /// iTunes Track Model
    /// </summary>
    public class iTunesTrack
    {
        /// <summary>
        /// name
        /// </summary>
        private string _name = "";

        /// <summary>
        /// artist
        /// </summary>
        private string _artist = "";

        /// <summary>
        /// album
        /// </summary>
        private string _album = "";

        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// artist
        /// </summary>
        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }
        /// <summary>
        /// album
        /// </summary>
        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }
    }
}
