// Stand-in for the maker's device library and the device: the purchased media of the device,
// kept apart from its other tracks in Records/purchases.xml.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public class PurchaseList
    {
        internal PurchaseList(List<Track> tracks)
        {
            PurchasesTracks = tracks;
        }

        public List<Track> PurchasesTracks { get; private set; }
    }
}
