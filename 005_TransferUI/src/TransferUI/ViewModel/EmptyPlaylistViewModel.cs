using System.Collections.Generic;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// The view model of the empty-playlist dialog (EmptyPlayListView): the playlists the user
    /// selected there. The dialog empties the list when it is cancelled or closed.
    /// </summary>
    public class EmptyPlaylistViewModel : ViewModelBase
    {
        private List<PlaylistCollection> _selectedEmpytPlayLists = new List<PlaylistCollection>();

        /// <summary>
        /// The playlists selected in the dialog's list.
        /// </summary>
        public List<PlaylistCollection> SelectedEmpytPlayLists
        {
            get { return this._selectedEmpytPlayLists; }
        }
    }
}
