// Stand-in for the maker's device library and the device: the device's media records (Records/tracks.xml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.Exceptions;

namespace CalrivioPodLib.Parsers.iTunesDB
{
    public class TrackList : IEnumerable<Track>
    {
        private readonly IPod _pod;
        private readonly DataBoundList<Track> _tracks;

        internal TrackList(IPod pod, List<Track> tracks)
        {
            _pod = pod;
            _tracks = new DataBoundList<Track>(tracks);
        }

        public DataBoundList<Track> BindingList
        {
            get { return _tracks; }
        }

        public int Count
        {
            get { return _tracks.Count; }
        }

        public Track Find(Predicate<Track> match)
        {
            return _tracks.Find(match);
        }

        public List<Track> FindAll(Predicate<Track> match)
        {
            return _tracks.FindAll(match);
        }

        public Track FindByDBId(long dbId)
        {
            return _tracks.Find(t => t.DBId == dbId);
        }

        /// <summary>
        /// Records a file for the device. The record gets its device path at once; the file is copied there now
        /// when copyFile is true, otherwise by the caller or by the next IOS5Sync. totalSize is the bytes of all
        /// files added in this run, checked against the device's free space.
        /// </summary>
        public Track Add(NewTrack newTrack, bool copyFile, long totalSize)
        {
            FileInfo source = new FileInfo(newTrack.FilePath);
            if (!source.Exists)
                throw new FileNotFoundException(newTrack.FilePath);
            if (Math.Max(totalSize, source.Length) > _pod.DeviceInfo.TotalDataAvailable)
                throw new OutOfDiskSpaceException(source.Name);

            MediaType mediaType = newTrack.DBMediaType ?? (newTrack.IsVideo == true ? MediaType.Video : MediaType.Audio);
            string title = string.IsNullOrEmpty(newTrack.Title) ? Path.GetFileNameWithoutExtension(source.Name) : newTrack.Title;
            if (_tracks.Exists(t => t.MediaType == mediaType && t.Size == source.Length && t.Title == title
                && (t.Artist ?? "") == (newTrack.Artist ?? "") && (t.Album ?? "") == (newTrack.Album ?? "")))
                throw new TrackAlreadyExistsException(title);

            Track track = new Track
            {
                DBId = IPod.NewRecordId(),
                Title = title,
                Artist = newTrack.Artist,
                Album = newTrack.Album,
                AlbumArtist = newTrack.AlbumArtist,
                Genre = newTrack.Genre,
                Composer = newTrack.Composer,
                Comment = newTrack.Comments,
                Year = newTrack.Year,
                TrackNumber = newTrack.TrackNumber,
                AlbumTrackCount = newTrack.AlbumTrackCount,
                DiscNumber = newTrack.DiscNumber,
                TotalDiscCount = newTrack.TotalDiscCount,
                MediaType = mediaType,
                Size = source.Length,
                LengthMilliSeconds = newTrack.Length,
                Bitrate = newTrack.Bitrate,
                SampleRate = newTrack.SampleRate,
                AudioChannels = newTrack.AudioChannels,
                DateAdded = DateTime.Now,
                DateModified = DateTime.Now,
                DeviceRoot = _pod.DeviceRoot,
                SrcFilePath = source.FullName
            };
            string name = string.IsNullOrEmpty(newTrack.BookFileName) ? source.Name : newTrack.BookFileName;
            track.FilePath = _pod.FreeDevicePath(MediaFolder(mediaType), name);
            if (!string.IsNullOrEmpty(newTrack.ArtworkFile) && File.Exists(newTrack.ArtworkFile))
            {
                track.ArtworkFile = "iTunes_Control/Artwork/" + track.DBId + Path.GetExtension(newTrack.ArtworkFile);
                _pod.FileSystem.CopyWithProgress(newTrack.ArtworkFile, _pod.FileSystem.LocalPath(track.ArtworkFile));
            }
            if (copyFile)
            {
                _pod.FileSystem.CopyWithProgress(source.FullName, _pod.FileSystem.LocalPath(track.FilePath));
                track.FileIsExist = true;
            }
            _tracks.Add(track);
            _pod.MusicChanged();
            return track;
        }

        internal bool Remove(Track track)
        {
            return _tracks.Remove(track);
        }

        /// <summary>The device folder that holds files of a media kind.</summary>
        internal static string MediaFolder(MediaType mediaType)
        {
            switch (mediaType)
            {
                case MediaType.Ringtone:
                    return "iTunes_Control/Ringtones";
                case MediaType.Book:
                case MediaType.Pdf:
                    return "Books";
                case MediaType.VoiceMemo:
                    return "Recordings";
                default:
                    return "iTunes_Control/Music";
            }
        }

        public IEnumerator<Track> GetEnumerator()
        {
            return _tracks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
