/*
 * A plain mutable record for one file: its path and name, play count, rating, last-played time,
 * track name, album and artist, a code string and an ImportFileDiscrible value. Each property
 * reads and writes its own backing field directly, with no validation, conversion or change
 * notification, so any value, null included, is stored exactly as assigned.
 */
using System;

namespace iTunesAnalyze.LibraryWriteData
{
    public class UnitFileEntity
    {
        private string _fileaPth = "";

        private string _fileName = "";

        private int _playedCount;

        /// <summary>
        /// Defaults to DateTime.MinValue, so a file with no recorded play carries that value rather
        /// than a null.
        /// </summary>
        private DateTime _playedDate = new DateTime();

        /// <summary>
        /// No range check is applied; like the play count, it starts at zero until set.
        /// </summary>
        private int _rating;

        private string _trackName = "";

        private string _trackAlbum = "";

        private string _trackArtist = "";

        private string _d5Code = "";

        /// <summary>
        /// Initialised per entity, so a new entity has a description ready to fill without a
        /// separate assignment first.
        /// </summary>
        private ImportFileDiscrible _discribleFile = new ImportFileDiscrible();

        public string FileaPth
        {
            get
            {
                return _fileaPth;
            }
            set
            {
                _fileaPth = value;
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                _fileName = value;
            }
        }

        public int PlayedCount
        {
            get
            {
                return _playedCount;
            }
            set
            {
                _playedCount = value;
            }
        }

        public int Rating
        {
            get
            {
                return _rating;
            }
            set
            {
                _rating = value;
            }
        }

        public DateTime PlayedDate
        {
            get
            {
                return _playedDate;
            }
            set
            {
                _playedDate = value;
            }
        }

        public string TrackName
        {
            get
            {
                return _trackName;
            }
            set
            {
                _trackName = value;
            }
        }

        public string TrackAlbum
        {
            get
            {
                return _trackAlbum;
            }
            set
            {
                _trackAlbum = value;
            }
        }

        public string TrackArtist
        {
            get
            {
                return _trackArtist;
            }
            set
            {
                _trackArtist = value;
            }
        }

        /// <summary>
        /// The setter does not check the string's length or format.
        /// </summary>
        public string Md5Code
        {
            get
            {
                return _d5Code;
            }
            set
            {
                _d5Code = value;
            }
        }

        public ImportFileDiscrible DiscribleFile
        {
            get
            {
                return _discribleFile;
            }
            set
            {
                _discribleFile = value;
            }
        }
    }
}
