// Stand-in for the maker's device library and the device: what a mixed copy takes of one kind of content.
using System.Collections.Generic;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers.iTunesDB;
using IPhoneConnector;

namespace CalrivioPodLib.Transfer.MultipleTypeTrans
{
    public class TransInfo
    {
        public List<Track> Tracklist { get; set; }

        /// <summary>Whether ratings and play counts go along with the tracks.</summary>
        public bool RatingAndPlaycounts { get; set; }

        public List<ApplicationEntry> Applist { get; set; }

        public ArchiveTypeEnum AppArchiveType { get; set; }
    }
}
