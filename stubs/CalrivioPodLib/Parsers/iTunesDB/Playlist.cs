// Stand-in for the maker's device library and the device: one playlist of the device, kept in
// Records/playlists.xml as its name, kind and the ids of its tracks. The master playlist holds every track.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public class Playlist
    {
        public const string KindPodcast = "Podcast";
        public const string KindAudiobook = "Audiobook";
        public const string KindiTunesU = "iTunesU";
        public const string KindVoiceMemo = "VoiceMemo";
        public const string KindPurchases = "Purchases";
        public const string KindSmart = "Smart";

        public Playlist()
        {
            TrackIds = new List<long>();
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public bool IsMaster { get; set; }

        /// <summary>Empty for a user playlist, otherwise one of the Kind* names.</summary>
        public string Kind { get; set; }

        public List<long> TrackIds { get; set; }

        /// <summary>The device's tracks the playlist's ids refer to.</summary>
        [XmlIgnore]
        internal TrackList Library { get; set; }

        [XmlIgnore]
        public bool IsPodcastPlaylist { get { return Kind == KindPodcast; } }

        [XmlIgnore]
        public bool IsAudiobookPlaylist { get { return Kind == KindAudiobook; } }

        [XmlIgnore]
        public bool IsiTunesUPlaylist { get { return Kind == KindiTunesU; } }

        [XmlIgnore]
        public bool IsVoiceMemoPlaylist { get { return Kind == KindVoiceMemo; } }

        [XmlIgnore]
        public bool IsPurchases { get { return Kind == KindPurchases; } }

        [XmlIgnore]
        public bool IsSmartPlaylist { get { return Kind == KindSmart; } }

        /// <summary>The playlist's tracks that the device holds, in playlist order.</summary>
        [XmlIgnore]
        public List<Track> BindingTrackList
        {
            get
            {
                if (Library == null)
                    return new List<Track>();
                if (IsMaster)
                    return new List<Track>(Library);
                List<Track> list = new List<Track>();
                foreach (long id in TrackIds)
                {
                    Track track = Library.FindByDBId(id);
                    if (track != null)
                        list.Add(track);
                }
                return list;
            }
        }

        [XmlIgnore]
        public List<Track> Tracks
        {
            get { return BindingTrackList; }
        }

        [XmlIgnore]
        public int TrackCount
        {
            get { return BindingTrackList.Count; }
        }

        public void AddTrack(Track track)
        {
            if (!IsMaster && !TrackIds.Contains(track.DBId))
                TrackIds.Add(track.DBId);
        }

        public void RemoveTrack(Track track)
        {
            TrackIds.Remove(track.DBId);
        }
    }
}
