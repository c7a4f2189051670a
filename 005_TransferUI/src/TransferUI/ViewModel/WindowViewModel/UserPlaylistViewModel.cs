using System.Collections.ObjectModel;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.iTunesDB;
using TransferUI.DataAccess;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// The rows of the playlist picker (UserPlaylistWindow): the playlists the user made on the device.
    /// </summary>
    public class UserPlaylistViewModel : ViewModelBase
    {
        private ObservableCollection<UserPlaylistModel> _userPlaylists = new ObservableCollection<UserPlaylistModel>();

        public ObservableCollection<UserPlaylistModel> UserPlaylists
        {
            get { return _userPlaylists; }
            set
            {
                _userPlaylists = value;
                this.OnPropertyChanged("UserPlaylists");
            }
        }

        public UserPlaylistViewModel(IPod ipod)
        {
            PlaylistRepository repository = PlaylistRepository.CreateInstence();
            repository.InitPlaylistRepository(ipod);
            foreach (Playlist item in repository.GetUserAddPlaylist())
            {
                UserPlaylistModel playlistItem = new UserPlaylistModel();
                playlistItem.PlaylistName = item.Name;
                playlistItem.PlaylistID = item.Id;
                playlistItem.DevicePlaylist = item;
                playlistItem.TracksCount = "(" + item.TrackCount + ")";
                UserPlaylists.Add(playlistItem);
            }
        }
    }
}
