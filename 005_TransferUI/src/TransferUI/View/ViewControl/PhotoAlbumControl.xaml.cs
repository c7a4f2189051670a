/*
 * Code-behind for a photo album view. It keeps the album list, photo list and grid sizes in step
 * with the control. It forwards mouse, keyboard, drag-drop and context-menu events to the
 * PhotoAlbumViewModel held in DataContext. Vertical scrolling of the photo list calls
 * LoadListViewImage, where a background thread walks the realized ListViewItems through the
 * dispatcher and asks the view model for each thumbnail. The grid selection and the header
 * checkbox both write IsSelected on the photo view models, and the isAllChecked flag makes the
 * grid's SelectionChanged handler return early while the checkbox loop runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.VirutalPanel;
using TransferUI.View.Windows;
using TransferUI.View.Windows.PlayPhoto;
using CalrivioPodLib.Parsers.Photo;
using TransferUI.Utilities;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;
using System.Threading;
using TransferUI.Controls;
namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// PhotoAlbumControl.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoAlbumControl : UserControl
    {
        public PhotoAlbumControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clicking the grid closes the leaf menu: the view model gets "false", the toggle is
        /// unchecked, and _isMenuArrowChecked is reset so that leafRadioBtn_Click sees matching
        /// closed states.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
            if (photoAlbumVM != null)
            {
                photoAlbumVM.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        /// <summary>
        /// Depth-first search: each child is tested before its own subtree, so a match deep under
        /// an earlier sibling wins over a later sibling; returns null when nothing in the tree
        /// matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // Search immediate children
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T)
                    return (T)child;
                else
                {
                    DependencyObject grandChild = FindVisualChild<T>(child);
                    if (grandChild != null)
                        return (T)grandChild;
                }
            }

            return null;
        }

        //photoListView 视图发生滚动时改变
        private void photoListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only a vertical scroll on a non-empty list starts a thumbnail load; horizontal-only
            // changes are ignored.
            if (photoListView.Items.Count == 0)
                return;

            if (e.VerticalChange == 0)
                return;

            LoadListViewImage();
        }

        public void LoadListViewImage()
        {
            PhotoAlbumViewModel pdvm = this.DataContext as PhotoAlbumViewModel;
            VirtualWrapPanel VWPanel = null;

            VWPanel = FindVisualChild<VirtualWrapPanel>(photoListView);

            // Until the list's items panel exists in the visual tree there is nothing to walk, so
            // no thread is started.
            if (VWPanel == null)
            {
                return;
            }

            UIElementCollection collection = VWPanel.Children;
            System.Threading.Thread thread = null;
            // The walk runs off the UI thread. After a 100 ms pause each thread takes LockData, so
            // rapid scroll events queue threads that walk the panel one after another rather than
            // at once.
            thread = new System.Threading.Thread(() =>
            {
                Thread.Sleep(100);
                lock (LockData)
                {
                    LoadPhotoThumbnail(pdvm, collection);
                }
            });
            thread.Start();
        }
        /// <summary>
        /// Static, so it is shared by every instance of this control.
        /// </summary>
        private static object LockData = new object();
        /// <summary>
        /// The panel's children belong to the UI thread, so every read of them goes through
        /// Dispatcher.Invoke, while GetPhotoThumbnail itself is called on the worker thread.
        /// </summary>
        private static void LoadPhotoThumbnail(PhotoAlbumViewModel pdvm, UIElementCollection collection)
        {
            int count = 0;
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                count = collection.Count;
            }));
            try
            {
                int number = 0;
                for (int i = 0; i < count; i++)
                {

                    // The child count is re-read on each pass because the panel can drop children
                    // while the loop runs; e.g. with 12 children at the start and 8 after a
                    // scroll, the loop stops at i = 8.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        number = collection.Count;
                    }));
                    if (i >= number)
                    {
                        break;
                    }

                    PhotoItemViewModel photoVM = null;
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        ListViewItem item = collection[i] as ListViewItem;
                        photoVM = item.DataContext as PhotoItemViewModel;
                    }));
                    if (photoVM != null)
                    {
                        pdvm.GetPhotoThumbnail(photoVM);
                    }

                }
            }
            catch
            {
                // Any exception ends the rest of this pass; it is logged and not rethrown.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Load Photo Thumbnail Image Error.");
            }
        }

        /// <summary>
        /// The album list gets the control height minus 40, and both photo views fill the width
        /// left beside it; e.g. a 1000×600 control with a 250-wide album list gives 750×560 for the
        /// photo list and grid.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width, height;
            width = e.NewSize.Width;
            height = e.NewSize.Height;

            AlbumListView.Height = height - 40;
            photoListView.Height = AlbumListView.Height;

            photoListView.Width = width - AlbumListView.ActualWidth;
            PhotoGridView.Width = photoListView.Width;
            PhotoGridView.Height = photoListView.Height;
        }

        private void AlbumPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the album panel changes width, the photo views take the rest of the control's
            // current width.
            photoListView.Width = this.ActualWidth - e.NewSize.Width;
            PhotoGridView.Width = photoListView.Width;
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+A marks every photo in the current album as selected through its view model;
            // this runs in the tunnelling phase, before child controls see the key.
            if (e.Key == Key.A && ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control))
            {
                PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
                if (photoAlbumVM != null && photoAlbumVM.AlbumPhotos.Count > 0)
                {
                    foreach (PhotoItemViewModel item in photoAlbumVM.AlbumPhotos)
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        private void AlbumListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
            if (photoAlbumVM == null)
                return;
            if (AlbumListView.SelectedItems != null && AlbumListView.SelectedItems.Count > 0)
            {
                int count = AlbumListView.SelectedItems.Count;
                if (count > 0)
                {
                    // With several albums selected, the last entry in SelectedItems is the one
                    // loaded; burst albums go through their own loader.
                    PhotoAlbumModel model = (PhotoAlbumModel)AlbumListView.SelectedItems[count - 1];
                    if (photoAlbumVM.AlbumType == AlbumTypeEnum.PotoBursts)
                    {
                        photoAlbumVM.LoadPotoBurstsAlbumPhotos(model);
                    }
                    else
                    {
                        photoAlbumVM.LoadAlbumPhotos(model);
                    }
                }
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PhotoAlbumViewModel photoDataVM = this.DataContext as PhotoAlbumViewModel;
            if (photoDataVM != null)
            {
                // The view model receives the toggle button and this control so it can reach them
                // later; the delete buttons' enabled and visible states are copied once, at load.
                photoDataVM.switchButton = leafRadioBtn;
                photoDataVM.albumControl = this;
                photoDele.IsEnabled = photoDataVM.IsDelEnabled;
                photoDele.Visibility = photoDataVM.DelBtnVisible;
                listDele.IsEnabled = photoDataVM.IsDelEnabled;
                listDele.Visibility = photoDataVM.DelBtnVisible;
            }
        }

        private void gridView_Click(object sender, RoutedEventArgs e)
        {
            // The grid and tile views are exclusive: each button shows one of them and collapses
            // the other.
            PhotoGridView.Visibility = Visibility.Visible;
            photoListView.Visibility = Visibility.Collapsed;
        }

        private void tileView_Click(object sender, RoutedEventArgs e)
        {
            PhotoGridView.Visibility = Visibility.Collapsed;
            photoListView.Visibility = Visibility.Visible;
        }

        private void InnerBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the preview. It receives the clicked photo, a list
            // snapshot of the album's photos and the device object, and it blocks as a modal
            // dialog owned by the main window when there is one.
            if (e.ClickCount == 2)
            {
                Border border = sender as Border;
                PhotoItemViewModel item = border.DataContext as PhotoItemViewModel;
                PhotoAlbumViewModel album = this.DataContext as PhotoAlbumViewModel;
                if (album != null && album.AlbumPhotos != null)
                {
                    List<PhotoItemViewModel> photoList = album.AlbumPhotos.ToList();
                    PreviewView preWindow = new PreviewView(item, photoList,album._ipod);
                    MainWindow main = MainViewManager.getInstence().MainWindowObject;
                    if (main != null)
                    {
                        preWindow.Owner = main;
                    }
                    preWindow.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Tracks whether the leaf menu is considered open, separately from the button's own
        /// checked state.
        /// </summary>
        private bool _isMenuArrowChecked = false;

        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isChecked = leafRadioBtn.IsChecked.Value;
            // When the new checked state equals the tracked one, the click is undone and the flag
            // is cleared; e.g. if the button is checked while the flag is false, a click unchecks
            // it, false equals false, and the button is re-checked with the flag left false.
            if (isChecked == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !isChecked;
                _isMenuArrowChecked = false;
                return;
            }
            else
            {
                _isMenuArrowChecked = isChecked;
            }
        }

        #region Checkbox
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            PhotoAlbumViewModel photoDataVM = this.DataContext as PhotoAlbumViewModel;
            if (photoDataVM != null && photoDataVM.AlbumPhotos != null && photoDataVM.AlbumPhotos.Count > 0)
            {
                // isAllChecked is raised only for the loop so that PhotoGridView_SelectionChanged
                // returns early, and it is cleared afterwards even when the album has no photos.
                isAllChecked = true;
                foreach (PhotoItemViewModel item in photoDataVM.AlbumPhotos)
                {
                    item.IsSelected = checkbox.IsChecked.Value;
                }
            }
            isAllChecked = false;
        }

        private void PhotoAlbum_filesDroped(object sender, DragEventArgs e)
        {
            PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] dropfile = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (photoAlbumVM != null && dropfile != null)
                {
                    //过滤 Temp目录下的人为创建的DragNDrop文件，也会引起Crash
                    if(dropfile.Length == 1)
                    {
                        string tempPath = Path.GetTempPath();
                        if (Path.GetDirectoryName(dropfile[0]) == Path.GetDirectoryName(tempPath))
                        {
                            string fileName = Path.GetFileName(dropfile[0]);
                            if(fileName.StartsWith("__DragNDrop__Temp__"))
                            {
                                return;
                            }
                        }
                    }

                    // The drop flag and the filtered paths are stored on the view model first. The
                    // new thread only marshals AddPhotoCommandMethod back to the UI thread, so the
                    // import runs after this drop handler has returned.
                    photoAlbumVM.IsDropImport = true;
                    string photoFilter = photoAlbumVM.GetPhotoFilter();
                    photoAlbumVM.DropfilePathes = ToolsHelperView.FilterLegalImportFiles(dropfile, photoFilter);
                    ThreadStart proc = delegate()
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            photoAlbumVM.AddPhotoCommandMethod();
                        }));
                    };
                    Thread t = new Thread(proc);
                    t.Start();
                }
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
            if (photoAlbumVM != null)
            {
                if (e.Key == Key.Delete)
                {
                    // Delete runs DelPhotoCommand only when CanExecuteDeleteAlbum allows it, while
                    // the plus key runs AddPhotoCommand without any such check.
                    if (photoAlbumVM.CanExecuteDeleteAlbum(null))
                    {
                        photoAlbumVM.DelPhotoCommand.Execute(null);
                    }
                }
                else if (e.Key == Key.OemPlus)
                {
                    photoAlbumVM.AddPhotoCommand.Execute(null);
                }
            }
        }

        #endregion

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Add and delete entries are hidden for device albums and shown for others; with no
            // album selected, the menu is left as it was.
            object obj = this.AlbumListView.SelectedItem;
            if (obj != null)
            {
                ContextMenu menu = sender as ContextMenu;
                PhotoAlbumModel photoAlbumModel = obj as PhotoAlbumModel;
                if (photoAlbumModel.IsDeviceAlbum)
                {
                    HiddenAddMenu(menu, true);
                }
                else
                {
                    HiddenAddMenu(menu, false);
                }
            }
        }

        /// <summary>
        /// 隐藏或显示菜单项
        /// </summary>
        /// <param name="contextMenu"></param>
        /// <param name="isHidden"></param>
        private void HiddenAddMenu(ContextMenu contextMenu, bool isHidden)
        {
            // Only MenuItems tagged "add" or "delete" are changed; other entries and items without
            // a tag keep their visibility.
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                for (int i = 0; i < contextMenu.Items.Count; i++)
                {
                    if (contextMenu.Items[i] is MenuItem)
                    {
                        MenuItem item = contextMenu.Items[i] as MenuItem;
                        if (item.Tag != null)
                        {
                            if (item.Tag.ToString() == "add" || item.Tag.ToString() == "delete")
                            {
                                if (isHidden)
                                {
                                    item.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    item.Visibility = Visibility.Visible;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// True only while CheckBox_Click is looping over the photos.
        /// </summary>
        private bool isAllChecked = false;
        /// <summary>
        /// Holds the last CheckBox that raised Loaded; PhotoGridView_SelectionChanged updates its
        /// state to mirror the selection.
        /// </summary>
        private CheckBox checkbox;
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
        }

        private void PhotoGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;
            PhotoAlbumViewModel photoAlbumVM = this.DataContext as PhotoAlbumViewModel;
            // Items added to or removed from the grid selection have their IsSelected set to
            // match, keeping the view models in step with the grid.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var i in e.AddedItems)
                {
                    PhotoItemViewModel track_i = i as PhotoItemViewModel;
                    track_i.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var j in e.RemovedItems)
                {
                    PhotoItemViewModel track_j = j as PhotoItemViewModel;
                    track_j.IsSelected = false;
                }
            }
            if (photoAlbumVM != null && checkbox != null)
            {
                // The header box is checked only when no photo is left unselected; e.g. 5 photos
                // with 4 selected leave it unchecked, and an empty album counts as fully selected.
                PhotoItemViewModel track = photoAlbumVM.AlbumPhotos.FirstOrDefault(photo => photo.IsSelected != true);
                if (track == null)
                {
                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.IsChecked = false;
                }
            }
        }
    }
}
