/*
 * Wraps one Track entity so a list view can bind to it and tracks whether the row is selected.
 * Every data property reads and writes straight through to the wrapped Track, so edits made here
 * change the caller's Track object itself. Most setters raise a property-change notification. The
 * setters for Tracktype, Location, Filefoldercount, Libraryfoldercount, Playlistlist, Playcount
 * and Lastplaydate change the track without one, so a bound view shows their new values only when
 * it reads them again.
 */
using iTunesAnalyze.Entity;
using System.Collections.Generic;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.iTunesViewModel
{
	public class iTunesLibraryTrackItemViewModel : ViewModelBase
	{
		/// <summary>
		/// Selection belongs only to the view model and is not stored on the Track.
		/// </summary>
		private bool _isSelected;

		/// <summary>
		/// Set only by the constructor and used by every pass-through property and by the tooltip;
		/// if it is null, reading any of those members throws NullReferenceException.
		/// </summary>
		public Track _track;

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
				// The notification is raised even when the new value equals the old one.
				base.OnPropertyChanged("IsSelected");
			}
		}

		public int Trackid
		{
			get
			{
				return _track.Trackid;
			}
			set
			{
				_track.Trackid = value;
				base.OnPropertyChanged("Trackid");
			}
		}

		public string Name
		{
			get
			{
				return _track.Name;
			}
			set
			{
				_track.Name = value;
				base.OnPropertyChanged("Name");
			}
		}

		public string Artist
		{
			get
			{
				return _track.Artist;
			}
			set
			{
				_track.Artist = value;
				base.OnPropertyChanged("Artist");
			}
		}

		public string Album
		{
			get
			{
				return _track.Album;
			}
			set
			{
				_track.Album = value;
				base.OnPropertyChanged("Album");
			}
		}

		public string Genre
		{
			get
			{
				return _track.Genre;
			}
			set
			{
				_track.Genre = value;
				base.OnPropertyChanged("Genre");
			}
		}

		public string Kind
		{
			get
			{
				return _track.Kind;
			}
			set
			{
				_track.Kind = value;
				base.OnPropertyChanged("Kind");
			}
		}

		public string Localurl
		{
			get
			{
				return _track.Localurl;
			}
			set
			{
				_track.Localurl = value;
				base.OnPropertyChanged("Localurl");
			}
		}

		public int Size
		{
			get
			{
				return _track.Size;
			}
			set
			{
				_track.Size = value;
				base.OnPropertyChanged("Size");
			}
		}

		public long Totaltime
		{
			get
			{
				return _track.Totaltime;
			}
			set
			{
				_track.Totaltime = value;
				base.OnPropertyChanged("Totaltime");
			}
		}

		public string Datemodified
		{
			get
			{
				return _track.Datemodified;
			}
			set
			{
				_track.Datemodified = value;
				base.OnPropertyChanged("Datemodified");
			}
		}

		public string Dateadded
		{
			get
			{
				return _track.Dateadded;
			}
			set
			{
				_track.Dateadded = value;
				base.OnPropertyChanged("Dateadded");
			}
		}

		public string Ituneskeywords
		{
			get
			{
				return _track.Ituneskeywords;
			}
			set
			{
				_track.Ituneskeywords = value;
				base.OnPropertyChanged("Ituneskeywords");
			}
		}

		public string Itunessubtitle
		{
			get
			{
				return _track.Itunessubtitle;
			}
			set
			{
				_track.Itunessubtitle = value;
				base.OnPropertyChanged("Itunessubtitle");
			}
		}

		public string Summary
		{
			get
			{
				return _track.Summary;
			}
			set
			{
				_track.Summary = value;
				base.OnPropertyChanged("Summary");
			}
		}

		public int Bitrate
		{
			get
			{
				return _track.Bitrate;
			}
			set
			{
				_track.Bitrate = value;
				base.OnPropertyChanged("Bitrate");
			}
		}

		public string Persistentid
		{
			get
			{
				return _track.Persistentid;
			}
			set
			{
				_track.Persistentid = value;
				base.OnPropertyChanged("Persistentid");
			}
		}

		public string Tracktype
		{
			get
			{
				return _track.Tracktype;
			}
			set
			{
				_track.Tracktype = value;
			}
		}

		public string Location
		{
			get
			{
				return _track.Location;
			}
			set
			{
				_track.Location = value;
			}
		}

		public int Filefoldercount
		{
			get
			{
				return _track.Filefoldercount;
			}
			set
			{
				_track.Filefoldercount = value;
			}
		}

		public int Libraryfoldercount
		{
			get
			{
				return _track.Libraryfoldercount;
			}
			set
			{
				_track.Libraryfoldercount = value;
			}
		}

		public List<Playlist> Playlistlist
		{
			get
			{
				return _track.Playlistlist;
			}
			set
			{
				_track.Playlistlist = value;
			}
		}

		public int Playcount
		{
			get
			{
				return _track.Playcount;
			}
			set
			{
				_track.Playcount = value;
			}
		}

		public int Lastplaydate
		{
			get
			{
				return _track.Lastplaydate;
			}
			set
			{
				_track.Lastplaydate = value;
			}
		}

		public int Rating
		{
			get
			{
				return _track.Rating;
			}
			set
			{
				_track.Rating = value;
				base.OnPropertyChanged("Rating");
			}
		}

		/// <summary>
		/// These read-only members return the Track's values as they are, with no change
		/// notification.
		/// </summary>
		public bool IsExist => _track.IsExist;

		public bool VideoImg => _track.VideoImg;

		public bool IsBooks => _track.IsBooks;

		public string MediaTime => _track.MediaTime;

		/// <summary>
		/// Rebuilt on every read, and no notification is raised when Name, Size or Location change,
		/// so a bound tooltip refreshes only when it is read again.
		/// </summary>
		public string TitleToolTips => SetTitleToolTips();

		/// <summary>
		/// Returns the same flag as IsExist; the tooltip uses it to choose between its two forms.
		/// </summary>
		public bool IsFileExist => _track.IsExist;

		public iTunesLibraryTrackItemViewModel(Track track)
		{
			_track = track;
		}

		/// <summary>
		/// For a file that exists, the result has three lines: the name, then a localized size
		/// label with the formatted size, then a localized location label with Location. A track
		/// named "Song" at "C:\Music\Song.mp3" gives "Song", then the size line, then the location
		/// line. Otherwise the result is the localized not-exist message with Name put in place of
		/// its {0} placeholder.
		/// </summary>
		private string SetTitleToolTips()
		{
			if (IsFileExist)
			{
				string text = Name + "\n";
				text = text + LanguageResManager.GetResourceValue("ListView_id_12") + ": " + ToolsHelperView.GetFileSizeString(_track.Size, 2, true) + "\n";
				return text + LanguageResManager.GetResourceValue("Common_id_22") + ": " + _track.Location;
			}
			string resourceValue = LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist");
			return string.Format(resourceValue, Name);
		}
	}
}
