/*
 * Dialog for choosing user playlists from a playlistSelViewModel found through DataContext. The
 * caller reads Result after it closes; only the yes button sets it true, and only when at least
 * one playlist is selected. A header checkbox selects or clears every playlist, and each child
 * checkbox click recounts the selection to set the header to match. The title comes from
 * ToolsHelperView, and the border's drop shadow changes as the window gains or loses activation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// PlaylistSelWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlaylistSelWindow : Window
    {
        private CheckBox checkBox;
        /// <summary>
        /// Stays false unless yesButton_Click closes the window with a non-empty selection.
        /// </summary>
        private bool _result = false;
        public bool Result
        {
            get { return _result; }
            set { _result = value; }
        }

        public PlaylistSelWindow()
        {
            InitializeComponent();

            #region
            string title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;
            this.Title = title;
            #endregion
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        private void Window_DragMove(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The activated shadow is passed true here and false on deactivation.
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void yesButton_Click(object sender, RoutedEventArgs e)
        {
            playlistSelViewModel vm = this.DataContext as playlistSelViewModel;
            if (vm != null)
            {
                // GetSelectPlaylist is called to refresh SelPlaylist before it is counted; with
                // nothing selected the window stays open.
                vm.GetSelectPlaylist();
                if (vm.SelPlaylist.Count > 0)
                {
                    Result = true;
                    Close();
                }
            }
        }

        private void noButton_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            playlistSelViewModel vm = this.DataContext as playlistSelViewModel;
            if (vm != null)
            {
                if (vm.UserPlaylists != null)
                {
                    foreach (var item in vm.UserPlaylists)
                    {
                        // A null IsChecked is treated as unchecked, clearing every playlist.
                        item.IsSelected = ((CheckBox)sender).IsChecked == true;
                    }
                }
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.checkBox = sender as CheckBox;
        }

        private void ChildCheckbox_Click(object sender, RoutedEventArgs e)
        {
            playlistSelViewModel vm = this.DataContext as playlistSelViewModel;
            if (vm != null)
            {
                vm.GetSelectPlaylist();
                // The header is checked only when every playlist is selected, e.g. 3 selected out
                // of 4 leaves it unchecked.
                if (vm.SelPlaylist.Count != vm.UserPlaylists.Count)
                {
                    this.checkBox.IsChecked = false;
                }
                else
                {
                    this.checkBox.IsChecked = true;
                }
            }
        }

        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            // The label text is the "Playlist_id_2" resource with its colons removed.
            string value = LanguageResManager.GetResourceValue("Playlist_id_2").Replace(":","");
            tb.Text = value;
        }
    }
}
