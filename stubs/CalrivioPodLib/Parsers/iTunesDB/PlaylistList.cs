// Stand-in for the maker's device library and the device: the device's playlists (Records/playlists.xml).
using System;
using System.Collections;
using System.Collections.Generic;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.Exceptions;

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public class PlaylistList : IEnumerable<Playlist>
    {
        private readonly IPod _pod;
        private readonly DataBoundList<Playlist> _playlists;

        internal PlaylistList(IPod pod, List<Playlist> playlists, TrackList tracks)
        {
            _pod = pod;
            _playlists = new DataBoundList<Playlist>(playlists);
            if (!_playlists.Exists(p => p.IsMaster))
                _playlists.Insert(0, new Playlist { Id = 1, Name = pod.DeviceInfo.DeviceName, IsMaster = true, Kind = "" });
            foreach (Playlist playlist in _playlists)
                playlist.Library = tracks;
        }

        public DataBoundList<Playlist> BindingList
        {
            get { return _playlists; }
        }

        public int Count
        {
            get { return _playlists.Count; }
        }

        public Playlist GetPlaylistById(long id)
        {
            return _playlists.Find(p => p.Id == id);
        }

        public Playlist GetPlaylistById(ulong id)
        {
            return GetPlaylistById((long)id);
        }

        /// <summary>Adds an empty user playlist; a name already used is not allowed.</summary>
        public Playlist Add(string name)
        {
            if (string.IsNullOrEmpty(name) || _playlists.Exists(p => p.Name == name))
                throw new OperationNotAllowedException("PlaylistNameExists", name);
            Playlist playlist = new Playlist { Id = IPod.NewRecordId(), Name = name, Kind = "" };
            playlist.Library = _pod.Tracks;
            _playlists.Add(playlist);
            _pod.MusicChanged();
            return playlist;
        }

        /// <summary>Renames a user playlist; a name already used is not allowed.</summary>
        public void Rename(Playlist playlist, string name)
        {
            if (playlist.IsMaster || string.IsNullOrEmpty(name) || _playlists.Exists(p => p != playlist && p.Name == name))
                throw new OperationNotAllowedException("PlaylistNameExists", name);
            playlist.Name = name;
            _pod.MusicChanged();
        }

        /// <summary>Removes a playlist (not the master one); the tracks stay on the device.</summary>
        public void Remove(Playlist playlist, bool deleteTracks)
        {
            if (playlist.IsMaster)
                throw new OperationNotAllowedException("PlaylistMasterRemove", playlist.Name);
            if (deleteTracks)
            {
                foreach (Track track in playlist.BindingTrackList)
                    _pod.TracksRemove(track);
            }
            _playlists.Remove(playlist);
            _pod.MusicChanged();
        }

        internal void RemoveTrack(Track track)
        {
            foreach (Playlist playlist in _playlists)
                playlist.RemoveTrack(track);
        }

        public IEnumerator<Playlist> GetEnumerator()
        {
            return _playlists.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
