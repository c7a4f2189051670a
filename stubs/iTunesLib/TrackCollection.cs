// Stand-in for the media app's COM automation (iTunesLib): a list of tracks, indexed from 1.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace iTunesLib
{
    internal class TrackCollection : IITTrackCollection
    {
        private readonly List<IITTrack> _tracks;

        public TrackCollection(LibraryFolder library, List<XElement> tracks)
        {
            _tracks = tracks.Select(t => (IITTrack)new TrackObject(library, t)).ToList();
        }

        public int Count
        {
            get { return _tracks.Count; }
        }

        public IITTrack this[int index]
        {
            get { return index >= 1 && index <= _tracks.Count ? _tracks[index - 1] : null; }
        }

        public IITTrack get_ItemByName(string Name)
        {
            return _tracks.FirstOrDefault(t => t.Name == Name);
        }

        public IEnumerator GetEnumerator()
        {
            return _tracks.GetEnumerator();
        }
    }
}
