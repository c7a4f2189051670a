/*
 * A dialog that collects a bookmark title and, for links, a URL. After it closes, the caller reads
 * Result, Bookmark_Title, Bookmark_Url and IsFolder from it. Each of the three constructors sets
 * up a different layout. The isFolder-only one fixes the type and hides the type chooser. The
 * parameterless one shows the chooser and keeps the URL section collapsed until a type is picked.
 * The three-argument one prefills both text fields for editing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// BookmarkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BookmarkWindow : Window
    {
        /// <summary>
        /// Stays false unless OkBtn_Click runs, so closing the window by any other path reads as a
        /// cancel.
        /// </summary>
        bool _result = false;

        public bool Result
        {
            get { return _result; }
            
        }



        /// <summary>
        /// Read straight from the text box on each access, so it returns whatever was typed, even
        /// when the URL field is hidden.
        /// </summary>
        public string Bookmark_Url
        {
            get { return this.url_infor.Text; }
           
        }


        public bool IsFolder
        {
            get { return isFolder; }
            set { isFolder = value; }
        }

        public string Bookmark_Title
        {
            get { return this.title_infor.Text; }
           
        }
       
        /// <summary>
        /// Starts as true, which matches the parameterless constructor, where the URL section
        /// begins collapsed.
        /// </summary>
        bool isFolder = true;
        public BookmarkWindow(bool isFolder)
        {
            InitializeComponent();

            this.SetWindowTitle();

            this.isFolder = isFolder;

            if (isFolder)
            {
                url_block.Visibility = Visibility.Collapsed;
                url_infor.Visibility = Visibility.Collapsed;
            }

            typeChooseContent.Visibility = Visibility.Collapsed;
           
        }

        /// <summary>
        /// The type chooser stays visible here, so BookmarkType_Clicked decides later whether this
        /// is a folder or a link.
        /// </summary>
        public BookmarkWindow()
        {
            InitializeComponent();

            this.SetWindowTitle();

            urlContent.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Unlike the single-argument constructor, the type chooser is hidden only for folders, so
        /// an existing link can still change type.
        /// </summary>
        public BookmarkWindow(bool isFolder,string title, string url)
        {
            InitializeComponent();
            this.SetWindowTitle();


            this.isFolder = isFolder;

            if (isFolder)
            {
                url_block.Visibility = Visibility.Collapsed;
                url_infor.Visibility = Visibility.Collapsed;
                typeChooseContent.Visibility = Visibility.Collapsed;
            }

            this.title_infor.Text = title;
            this.url_infor.Text = url;
        }

        private void SetWindowTitle()
        {
            string title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;
            this.Title = title;
        }
        #region WINDOW
       
        private void Window_DragMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Close(object sender, RoutedEventArgs e)
        {
            this._result = false;
            this.Close();
        }
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            this._result = true;
            this.Close();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        #endregion

        /// <summary>
        /// A Tag of "0" selects a link: it shows the URL section and clears IsFolder. Any other tag
        /// value is treated as a folder.
        /// </summary>
        private void BookmarkType_Clicked(object sender, RoutedEventArgs e)
        {
            RadioButton button = sender as RadioButton;
            if (button != null)
            {
                string tag = button.Tag.ToString();
                if (tag == "0")
                {
                    this.urlContent.Visibility = Visibility.Visible;
                    this.IsFolder = false;
                }
                else
                {
                    this.urlContent.Visibility = Visibility.Collapsed;
                    this.IsFolder = true;
                }
            }
        }
    }
}
