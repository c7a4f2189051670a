/*
 * Playlist picker dialog that copies the list's selection into SelPlaylistID. OK closes with that
 * value and Cancel closes with -1, so the caller reads SelPlaylistID after the window closes.
 */
using System.Windows;
using System.Windows.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;


namespace TransferUI.View.Dialog
{
    public partial class UserPlaylistWindow : Window
    {
        /// <summary>
        /// Stays 0 until a playlist is selected.
        /// </summary>
        private long _selPlaylistID;
        public long SelPlaylistID
        {
            get { return _selPlaylistID; }
            set { _selPlaylistID = value; }
        }
   

        public UserPlaylistWindow()
        {
            InitializeComponent();
            string title = ToolsHelperView.GetWindowTitle();
            this.Title = title;
        }

      
        private void uplView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object selectModel = uplView.SelectedItem;
            // A cleared selection leaves the previous ID in place.
            if (selectModel != null)
            {
                UserPlaylistModel pm = selectModel as UserPlaylistModel;
                SelPlaylistID = pm.PlaylistID;
            }
              
        }
        /// <summary>
        /// Nothing is reset here, so OK keeps whatever ID was last selected.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            SelPlaylistID = -1;
            this.Close();
        }
    }

}
