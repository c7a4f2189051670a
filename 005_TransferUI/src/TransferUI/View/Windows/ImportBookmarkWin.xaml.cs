/*
 * A dialog that fills an ImportBookmarkVM taken from DataContext. It works in one of two ways:
 * importing browser bookmarks, or building a list of custom bookmarks one at a time and inserting
 * them together. Every handler that needs the view model casts DataContext and does nothing if the
 * cast fails. Import and insert close the window with DialogResult true, and the close button
 * closes it with false. Setting DialogResult is only allowed on a window shown with ShowDialog, so
 * callers must open it that way. Changes to AddedBookmarkItemVMs are made through the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// ImportBookmarkWin.xaml 的交互逻辑
    /// </summary>
    public partial class ImportBookmarkWin : Window
    {
        public ImportBookmarkWin()
        {
            InitializeComponent();
            string title = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = title;

            // The content moves from 588 to 0 over 0.2 seconds, and switchBackAnimation runs the
            // same path in reverse.
            switchContentAnimation.From = 588;
            switchContentAnimation.To = 0;
            switchContentAnimation.Duration = TimeSpan.FromSeconds(0.2);

            switchBackAnimation.From = 0;
            switchBackAnimation.To = 588;
            switchBackAnimation.Duration = TimeSpan.FromSeconds(0.2);
        }
        DoubleAnimation switchContentAnimation = new DoubleAnimation();
        DoubleAnimation switchBackAnimation = new DoubleAnimation();
        
        #region window

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void Window_DragMove(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        
        private void Window_Close(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void border_MouseEnter(object sender, MouseEventArgs e)
        {
           
        }

        private void border_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void CustomerAddBookmark_Clicked(object sender, RoutedEventArgs e)
        {

           
        }

        /// <summary>
        /// The import is left to the view model. The dialog closes with a true result only when
        /// DataContext really is an ImportBookmarkVM; otherwise the window stays open.
        /// </summary>
        private void ImprotBrowerBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            ImportBookmarkVM bookmarkVM = this.DataContext as ImportBookmarkVM;
            if (bookmarkVM != null)
            {
                bookmarkVM.ImportBookmark();
                this.DialogResult = true;
                this.Close();
            }
        }

        private void AddSingleBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            ImportBookmarkVM bookmarkVM = this.DataContext as ImportBookmarkVM;
            if (bookmarkVM != null)
            {
                // Both a name and a URL are required. If either is null or empty, nothing is added
                // and the typed text is left in place.
                if (string.IsNullOrEmpty(bookmarkVM.BookmarkItemName) || string.IsNullOrEmpty(bookmarkVM.BookmarkItmeUrl))
                {
                    return;
                }
              
                // Entries added here are always links, never folders.
                BookmarkItemViewModel bookmark = new BookmarkItemViewModel();
                bookmark.Name = bookmarkVM.BookmarkItemName;
                bookmark.Url = bookmarkVM.BookmarkItmeUrl;
                bookmark.IsFolder = false;

                // Dispatcher.Invoke runs the add on the UI thread and waits for it to finish. The
                // item is therefore already in AddedBookmarkItemVMs before the inputs are reset
                // below.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        bookmarkVM.AddedBookmarkItemVMs.Add(bookmark);                   
                    }));
                // Resetting both properties starts the next entry empty, so several bookmarks can
                // be queued one after another before inserting.
                bookmarkVM.BookmarkItemName = "";
                bookmarkVM.BookmarkItmeUrl = "";
            }
           
        }

        /// <summary>
        /// The panel and IsImportFromBrowser are set together so the view model's mode matches what
        /// the user sees; HideBrowserContent_Click reverses both.
        /// </summary>
        private void ShowBrowserContent_Click(object sender, RoutedEventArgs e)
        {
            this.BrowserImportStackPanel.Visibility = Visibility.Visible;
            ImportBookmarkVM bookmarkVM = this.DataContext as ImportBookmarkVM;
            if (bookmarkVM != null)
            {
                bookmarkVM.IsImportFromBrowser = true;
            }
            
        }
        private void HideBrowserContent_Click(object sender, RoutedEventArgs e)
        {
            this.BrowserImportStackPanel.Visibility = Visibility.Collapsed;
            ImportBookmarkVM bookmarkVM = this.DataContext as ImportBookmarkVM;
            if (bookmarkVM != null)
            {
                bookmarkVM.IsImportFromBrowser = false;
            }
            
        }
        /// <summary>
        /// Hands the queued custom bookmarks to the view model, then closes with a true result.
        /// </summary>
        private void InsertCustomerBookmark_Clicked(object sender, RoutedEventArgs e)
        {
            ImportBookmarkVM bookmarkVM = this.DataContext as ImportBookmarkVM;
            if (bookmarkVM != null)
            {
                bookmarkVM.InsertCustomerBookmark();
                this.DialogResult = true;
                this.Close();
            }
            
        }

        /// <summary>
        /// Each delete button carries its row's BookmarkItemViewModel in Tag. A tag of any other
        /// type is ignored, and removal matches the item held in AddedBookmarkItemVMs.
        /// </summary>
        private void DeleteSelectedItem_Click(object sender, RoutedEventArgs e)
        {
            Button deleteBtn = sender as Button;
            object tag = deleteBtn.Tag;
            if (tag is BookmarkItemViewModel)
            {
                BookmarkItemViewModel bookmarkItemVM = tag as BookmarkItemViewModel;
                ImportBookmarkVM bookmarkVM= this.DataContext as ImportBookmarkVM;
                if (bookmarkVM != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        bookmarkVM.AddedBookmarkItemVMs.Remove(bookmarkItemVM);
                    }));
                }
            }
        }
        #endregion
    }
}
