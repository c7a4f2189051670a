/*
 * A text-entry dialog that asks for a name and reports what the user typed. The constructor picks
 * the prompt from the menu category, and for System it also pre-fills the text box. The button
 * tagged "0" confirms, and any other button cancels. After the window closes, the caller reads
 * IsCancel and InputValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.Model;
using TransferUI.Properties;
using TransferUI.Utilities;

namespace TransferUI.View.Dialog
{
    /// <summary>
    /// AddTextWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddTextWindow : Window
    {
 
        /// <summary>
        /// The category that decides the prompt title and, for System, the preset content text.
        /// </summary>
        private MenuItemCategory _menuItem;

        public bool IsCancel
        {
            get { return _isCancel; }
            set { _isCancel = value; }
        }
        public string InputValue
        {
            get { return _inputValue; }
            set { _inputValue = value; }
        }

        private bool _isCancel = false;
        private string _inputValue = "";

        public AddTextWindow(MenuItemCategory menuItem)
        {
            _menuItem = menuItem;
            this.InitializeComponent();
            SetTipsTitle();
        }

        public AddTextWindow(string setValue, MenuItemCategory menuItem)
        {
            // The category must be stored before SetTipsTitle runs, because that method branches
            // on it.
            _menuItem = menuItem;
            this.InitializeComponent();
            SetTipsTitle();
            // The content is assigned after SetTipsTitle, so setValue replaces the default text
            // that the System category puts in the box.
            txtContent.Text = setValue;
        }

        private void SetTipsTitle()
        {
            // Categories other than Playlists, MyAlbums and System keep the title text from the
            // markup. The window title below is set for every category.
            if(_menuItem==MenuItemCategory.Playlists)
            {
                txtTitle.Text = LanguageResManager.GetResourceValue("Playlist_id_2");// "Name the playlist";
            }
            else  if (_menuItem == MenuItemCategory.MyAlbums)
            {
                txtTitle.Text = LanguageResManager.GetResourceValue("PhotoView_id_3");
            }
            else if(_menuItem==MenuItemCategory.System)
            {
                txtTitle.Text = LanguageResManager.GetResourceValue("Listview_Header_id_1")+":";
                txtContent.Text = LanguageResManager.GetResourceValue("Common_id_19"); //见证奇迹的时刻
            }

            string title = ToolsHelperView.GetWindowTitle();
            window_Title.Text = title;
        }

        #region UI事件
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // A tag of "0" marks the confirm button, and every other tag takes the cancel branch.
            if (btn.Tag.ToString() == "0")
            {
                IsCancel = false;
                // The text goes through the file-name corrector first. If the corrected text is
                // blank, the dialog stays open with IsCancel already false, so the user can type
                // again.
                InputValue = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(this.txtContent.Text);
                if (string.IsNullOrWhiteSpace(InputValue))
                    return;
                this.Close();
            }
            else
            {
                IsCancel = true;
                // Cancelling clears InputValue, so a caller that reads it after the dialog closes
                // gets an empty string.
                InputValue = "";
            }
            this.Close();
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing through this button marks the dialog as cancelled but leaves InputValue as
            // it was.
            IsCancel = true;
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The drop shadow follows activation: it is created with true while the window is
            // active and with false after deactivation.
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        #endregion
    }
}
