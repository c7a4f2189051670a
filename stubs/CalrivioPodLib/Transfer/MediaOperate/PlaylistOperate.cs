// Stand-in for the maker's device library and the device: playlist changes on a device: add, delete, rename,
// and adding tracks to a playlist.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.iTunesDB;

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public class PlaylistOperate : AbstractProcedure
    {
        private readonly string _name;
        private readonly List<long> _playlistIds;
        private readonly bool _deleteTracks;
        private readonly long _playlistId;
        private readonly List<Track> _tracks;
        private readonly Operation _operation;

        private enum Operation
        {
            Add,
            Delete,
            Rename,
            AddTracks
        }

        /// <summary>Adds an empty playlist.</summary>
        public PlaylistOperate(IPod pod, string name)
            : base(pod)
        {
            _name = name;
            _operation = Operation.Add;
        }

        /// <summary>Deletes playlists (and their tracks when deleteTracks is true).</summary>
        public PlaylistOperate(IPod pod, List<long> playlistIds, bool deleteTracks)
            : base(pod)
        {
            _playlistIds = playlistIds;
            _deleteTracks = deleteTracks;
            _operation = Operation.Delete;
        }

        /// <summary>Renames a playlist.</summary>
        public PlaylistOperate(IPod pod, long playlistId, string name)
            : base(pod)
        {
            _playlistId = playlistId;
            _name = name;
            _operation = Operation.Rename;
        }

        /// <summary>Adds tracks of the device to a playlist.</summary>
        public PlaylistOperate(IPod pod, List<Track> tracks, long playlistId)
            : base(pod)
        {
            _tracks = tracks;
            _playlistId = playlistId;
            _operation = Operation.AddTracks;
        }

        protected override void DoProcedure()
        {
            switch (_operation)
            {
                case Operation.Add:
                    OnMessage(MsgProcessing, _name);
                    Pod.Playlists.Add(_name);
                    break;
                case Operation.Delete:
                    foreach (long id in _playlistIds)
                    {
                        Playlist playlist = Pod.Playlists.GetPlaylistById(id);
                        if (playlist == null)
                            continue;
                        OnMessage(MsgProcessing, playlist.Name);
                        if (_deleteTracks)
                        {
                            foreach (Track track in playlist.BindingTrackList)
                                OnRemoved(track.DBId);
                        }
                        Pod.Playlists.Remove(playlist, _deleteTracks);
                    }
                    break;
                case Operation.Rename:
                    Playlist renamed = Pod.Playlists.GetPlaylistById(_playlistId);
                    if (renamed != null)
                    {
                        OnMessage(MsgProcessing, _name);
                        Pod.Playlists.Rename(renamed, _name);
                    }
                    break;
                case Operation.AddTracks:
                    Playlist target = Pod.Playlists.GetPlaylistById(_playlistId);
                    if (target == null)
                        break;
                    foreach (Track track in _tracks)
                    {
                        Track onDevice = Pod.Tracks.FindByDBId(track.DBId);
                        if (onDevice == null)
                            continue;
                        OnMessage(MsgProcessing, onDevice.GetDisplayName());
                        target.AddTrack(onDevice);
                    }
                    break;
            }
        }
    }
}
