using System;
using System.Text;

namespace iTunesAnalyze.Diagnostics
{
    public class InputRange
    {
        private long _origin;

        /**
         * @return offset where record (type & size) starts
         */
        public long Origin
        {
            get
            {
                return _origin;
            }
            set 
            {
                _origin = value;
            }
        }
        private int _length;

        /**
         * @return length of record
         */
        public int Length
        {
            get
            {
                return _length;
            }
            set
            {
                _length = value;
            }
        }
        private string _type;

        /**
         * @return human-readable string for record type
         */
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        private string _key  = "";

        /**
         * @return string for record key (only set if record is a dict)
         */
        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        private object _more;

        /**
         * @return additional information for record (if any). 
         * E.g. creation date for dates.
         */
        public object More
        {
            get
            {
                return _more;
            }
            set
            {
                _more = value;
            }
        }
        private string _details  = "";

        /**
         * @return string with additional details (if any),
         * but no more than 64 bytes. For data - i.e. artworks or
         * distinguished key - these are bytes in hex format.
         */
        public string Details
        {
            get
            {
                return _details;
            }
            set
            {
                _details = value;
            }
        }
        private byte[] _detailsdata;

   

        /**
         * @return binary data corresponding to Details
         * (should be present even if details string is not set)
         */
        public byte[] DetailsData
        {
            get
            {
                return _detailsdata;
            }
            set
            {
                _detailsdata = value;
            }
        }

        public InputRange(long origin)
        {
            this.Origin = origin;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("{0:D8}：{1}({2:D})",Origin,Type,Length));
            if (More != null)
            {
                sb.Append(" ");
                sb.Append(More);
            }
            if (Details != null)
            {
                sb.Append(" \"");
                sb.Append(Details);
                sb.Append("\"");
            }
            return sb.ToString();
        }
    }
}
