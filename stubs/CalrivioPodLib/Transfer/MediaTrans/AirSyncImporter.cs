// Stand-in for the maker's device library and the device: adds files to a device under a content category
// (and into a playlist when one is given): copies each file in and records it.
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class AirSyncImporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<TrackImportEntity> _files;
        private readonly Nodes _node;
        private readonly long _playlistId;

        public AirSyncImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, string convertCachePath)
            : this(identifyKey, files, node, 0, convertCachePath)
        {
        }

        public AirSyncImporter(string identifyKey, List<TrackImportEntity> files, Nodes node, long playlistId, string convertCachePath)
        {
            _identifyKey = identifyKey;
            _files = files;
            _node = node;
            _playlistId = playlistId;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            List<NewTrack> tracks = new List<NewTrack>();
            foreach (TrackImportEntity file in _files)
            {
                MediaType? kind = file.IsContainMediaType ? (MediaType)file.MediaTypeInt : KindOf(_node);
                tracks.Add(TrackFromFile(file.FilePath, kind, file.IsVideo));
            }
            Playlist playlist = _playlistId != 0 ? pod.Playlists.GetPlaylistById(_playlistId) : null;
            int done = ImportTracks(pod, tracks, playlist);
            pod.EndSync();
            OnComplete(MsgCompleted, done);
        }

        /// <summary>The media kind files added under a category get; none for the general ones.</summary>
        private static MediaType? KindOf(Nodes node)
        {
            switch (node)
            {
                case Nodes.Music:
                case Nodes.MediaMusic:
                    return MediaType.Audio;
                case Nodes.Movies:
                case Nodes.MediaMovies:
                case Nodes.MediaVideo:
                    return MediaType.Video;
                case Nodes.MusicVideos:
                    return MediaType.MusicVideo;
                case Nodes.TvShows:
                    return MediaType.TVShow;
                case Nodes.PodCasts:
                case Nodes.MediaPodcast:
                    return MediaType.Podcast;
                case Nodes.MediaVideoPodcast:
                    return MediaType.VideoPodcast;
                case Nodes.Audiobook:
                case Nodes.MediaAudioBook:
                    return MediaType.AudioBook;
                case Nodes.iTunesU:
                case Nodes.MediaiTunesU:
                    return MediaType.iTunesUType;
                case Nodes.Ringtones:
                case Nodes.Tones:
                    return MediaType.Ringtone;
                case Nodes.VoiceMemos:
                case Nodes.MediaVoiceMemo:
                    return MediaType.VoiceMemo;
                case Nodes.iBooks:
                case Nodes.MediaBooks:
                    return MediaType.Book;
                default:
                    return null;
            }
        }
    }
}
