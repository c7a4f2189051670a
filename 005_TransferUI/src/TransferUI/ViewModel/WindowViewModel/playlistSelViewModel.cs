/*
 * Builds a checkable list of playlists for a selection dialog and reports which ones were ticked.
 * Each constructor copies its source entries into UserPlaylistModel rows on a background thread.
 * Each add is handed to the WPF dispatcher, so the bound UserPlaylists collection changes only on
 * the UI thread. GetSelectPlaylist then gathers rows whose IsSelected is true, seeing only rows
 * already added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTunesAnalyze.Entity;
using System.Collections.ObjectModel;
using System.Threading;
using TransferUI.ViewModel.iTunesViewModel;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.ViewModel.WindowViewModel {
    public class playlistSelViewModel : ViewModelBase {
        /// <summary>
        /// Holds the result of GetSelectPlaylist, which may replace it with a new list, so read
        /// SelPlaylist again after each call.
        /// </summary>
        private List<UserPlaylistModel> _selPlaylist = new List<UserPlaylistModel>();

        ObservableCollection<UserPlaylistModel> _userPlaylists = new ObservableCollection<UserPlaylistModel>();
        public List<UserPlaylistModel> SelPlaylist { get { return _selPlaylist; } set { _selPlaylist = value; } }
        public ObservableCollection<UserPlaylistModel> UserPlaylists {
            get { return _userPlaylists; }
            set {
                _userPlaylists = value;
                this.OnPropertyChanged("UserPlaylists");
            }
        }

        /// <summary>
        /// Returns before any row exists, because the filling runs on its own thread.
        /// Dispatcher.Invoke blocks that thread until the UI thread has added the row, so rows
        /// appear one by one in input order.
        /// </summary>
        public playlistSelViewModel(List<iTunesLibraryPlaylistItemViewModel> playlist) {
            Thread thread = new Thread(() => {
                foreach (var item in playlist) {
                    UserPlaylistModel playlistItem = new UserPlaylistModel();
                    playlistItem.PlaylistName = item.Name;
                    playlistItem.PlaylistID = item.PlaylistId;
                    playlistItem.ITunesPlaylist = item._playList;

                    // The count is shown in parentheses, so 12 becomes "(12)".
                    playlistItem.TracksCount = "(" + item.PlayListMediaCount + ")";
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate {
                        UserPlaylists.Add(playlistItem);
                    }), null);
                }
            });
            thread.Start();

        }

        public playlistSelViewModel(List<PlaylistCollection> playlists) {
            Thread thread = new Thread(() => {
                foreach (var item in playlists) {
                    UserPlaylistModel playlistItem = new UserPlaylistModel();
                    playlistItem.PlaylistName = item.PlaylistName;
                    playlistItem.PlaylistID = item.PlaylistId;
                    // Rows built here carry DevicePlaylist and leave ITunesPlaylist unset, the
                    // reverse of the other constructor.
                    playlistItem.DevicePlaylist = item.PlaylistItem;

                    playlistItem.TracksCount = "(" + item.TracksCount + ")";
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate {
                        UserPlaylists.Add(playlistItem);
                    }), null);
                }
            });
            thread.Start();
        }

        /// <summary>
        /// If there are no rows, SelPlaylist becomes null. If there are rows but none is ticked, it
        /// stays the cleared, empty list. Otherwise it becomes a new list of the ticked rows in
        /// display order.
        /// </summary>
        public void GetSelectPlaylist() {
            _selPlaylist = _selPlaylist ?? new List<UserPlaylistModel>();
            _selPlaylist.Clear();

            if (UserPlaylists == null || UserPlaylists.Count == 0) {
                SelPlaylist = null;
                return;
            }
            var selList = from u in UserPlaylists where u.IsSelected == true select u;
            if (selList != null && selList.Count() > 0) {
                SelPlaylist = selList.ToList();
            }
        }
    }


    public class UserPlaylistModel : ViewModelBase {
        private bool _isSelected;
        private iTunesAnalyze.Entity.Playlist _iTunesPlaylist;
        private CalrivioPodLib.Parsers.iTunesDB.Playlist _devicePlaylist;

        private long _playlistID;
        private string _playlistName = "";
        private string _tracksCount = "";

        /// <summary>
        /// The change notification keeps a bound checkbox and this flag in step, and
        /// GetSelectPlaylist filters on this flag.
        /// </summary>
        public bool IsSelected { get { return _isSelected; } set { _isSelected = value; this.OnPropertyChanged("IsSelected"); } }
        public iTunesAnalyze.Entity.Playlist ITunesPlaylist { get { return _iTunesPlaylist; } set { _iTunesPlaylist = value; } }
        public CalrivioPodLib.Parsers.iTunesDB.Playlist DevicePlaylist { get { return _devicePlaylist; } set { _devicePlaylist = value; } }
        public long PlaylistID { get { return _playlistID; } set { _playlistID = value; this.OnPropertyChanged("PlaylistID"); } }
        public string PlaylistName { get { return _playlistName; } set { _playlistName = value; this.OnPropertyChanged("PlaylistName"); } }
        public string TracksCount { get { return _tracksCount; } set { _tracksCount = value; this.OnPropertyChanged("TracksCount"); } }


    }
}
