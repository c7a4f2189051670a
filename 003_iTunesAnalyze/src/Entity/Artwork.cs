/*
 * Holds artwork metadata: a title, an artist and an app title, plus an optional persistent ID. The
 * ID can only be set through the constructor; the text fields are settable and start as empty
 * strings.
 */
using System;

namespace iTunesAnalyze.Entity
{
    public class Artwork
    {
        private byte[] _persistentid;
        private string _title = "";
        private string _artist = "";
        private string _apptitle = "";

        public Artwork()
        {
            this._persistentid = null;
        }

        public Artwork(byte[] id)
        {
            // A null id leaves the ID null. Otherwise the bytes are copied, so later changes to
            // the caller's array do not reach this object.
            if (id != null)
            {
                this._persistentid = new byte[id.Length];
                Array.Copy(id, 0, this._persistentid, 0, id.Length);
            }
        }

        public string Title
        {
            set { _title = value; }
            get { return _title; }
        }

        public string Artist
        {
            set { _artist = value; }
            get { return _artist; }
        }

        public string Apptitle
        {
            set { _apptitle = value; }
            get { return _apptitle; }
        }

        public byte[] Persistentid
        {
            get { return _persistentid; }
        }
    }
}
