/*
 * Carries one file queued for import: its path, an integer media type, whether it is a video, and
 * whether a media type was supplied.
 */
using System;

namespace ralviTo.Classes.ProgressMessage
{
    public class TrackImportEntity
    {
        private String _filePath;
        private int _mediaTypeInt;
        private Boolean _IsVedio;
        private bool _IsContainMediaType;

        public String FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public int MediaTypeInt
        {
            get { return _mediaTypeInt; }
            set { _mediaTypeInt = value; }
        }

        public Boolean IsVideo
        {
            get { return _IsVedio; }
            set { _IsVedio = value; }
        }

        /// <summary>
        /// Tells whether MediaTypeInt was supplied. The class stores this flag separately and does
        /// not derive it from MediaTypeInt.
        /// </summary>
        public bool IsContainMediaType
        {
            get { return _IsContainMediaType; }
            set { _IsContainMediaType = value; }
        }
    }
}
