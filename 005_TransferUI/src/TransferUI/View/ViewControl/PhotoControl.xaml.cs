/*
 * Displays the items of a PhotoViewModel (taken from DataContext) in three alternative views: a
 * tile list (photoListView), a grid (PhotoGridView) and a by-time list (soryByTimelistView inside
 * soryByTimeBorder). It forwards user actions to that view model. When the tile or grid view
 * scrolls, the items its virtualizing panel currently holds are mapped to a run of PhotosInAlbum,
 * and thumbnails for just that run are requested on a background thread. Selection lives in each
 * item's IsSelected and is updated from list selection, Ctrl+A, per-date check boxes and a
 * select-all check box whose state follows the grid. Dropped files, the Delete and plus keys,
 * context menus and double-click preview also go to the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel;
using Microsoft.Win32;
using System.IO;
using TransferUI.Utilities;
using TransferUI.Model;
using TransferUI.VirutalPanel;
using System.Threading;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using TransferUI.View.Windows.PlayPhoto;
using TransferUI.Controls;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// Interaction logic for PhotoControl.xaml
    /// </summary>
    public partial class PhotoControl : UserControl
    {
        /// <summary>
        /// Holds the visible tile-view items while thumbnails load, and is also the lock object
        /// that serializes tile-view loads. It is cleared and refilled by every LoadPhotoThumbnail
        /// call with isWrapPanel true.
        /// </summary>
        List<PhotoItemViewModel> photoList = new List<PhotoItemViewModel>();
        /// <summary>
        /// Plays the same role as photoList, for the grid view, when isWrapPanel is false.
        /// </summary>
        List<PhotoItemViewModel> gridViewPhotoList = new List<PhotoItemViewModel>();
        /// <summary>
        /// Static, so its value is shared by every PhotoControl instance.
        /// photoListView_ScrollChanged sets it, and UserControl_Loaded reads it and clears it.
        /// </summary>
        static bool isScrollChanged;
        public PhotoControl()
        {
            InitializeComponent();
        }
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
                // Keeps the tile list the same width as the control and 40 units shorter. For
                // example, a new size of 800 by 600 gives a list of 800 by 560.
                double width = e.NewSize.Width;
                double height = e.NewSize.Height;
                photoListView.Width = width;
                photoListView.Height = height - 40;
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PhotoViewModel pdm = this.DataContext as PhotoViewModel;
            if(!isScrollChanged)
            {
                if (pdm != null)
                    pdm.switchButton = leafRadioBtn;
                // Loads thumbnails for the tiles already on screen without waiting for a real
                // scroll. Passing nulls works because the handler reads neither argument. The call
                // sets isScrollChanged, which the next line clears again.
                photoListView_ScrollChanged(null,null);
                isScrollChanged = false;
            }
            // The guard comes after the block above because that block only uses pdm after its own
            // null check.
            if (pdm == null)
                return;
            // Panorama albums swap in a different tile style and item container style, looked up
            // by resource key. A missing resource gives null from TryFindResource.
            if (pdm.ItemCategory == MenuItemCategory.Panoramas)
            {
                photoListView.Style = (Style)TryFindResource("panoramasTileView");
                photoListView.ItemContainerStyle = (Style)TryFindResource("panoramasItemStyle");
            }

            // All three context menus (time, photo, list) take their delete item's enabled state
            // and visibility from the view model each time the control loads.
            TimeMenu_delete.IsEnabled = pdm.IsDelEnabled;
            TimeMenu_delete.Visibility = pdm.IsDelVisibility;
            PhotoMenu_delete.IsEnabled = pdm.IsDelEnabled;
            PhotoMenu_delete.Visibility = pdm.IsDelVisibility;
            ListMenu_delete.IsEnabled = pdm.IsDelEnabled;
            ListMenu_delete.Visibility = pdm.IsDelVisibility;
        }

        private void photoListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the list's own selection into each item's IsSelected, so other code can read
            // the selection from the view model items alone.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    PhotoItemViewModel lbi = item as PhotoItemViewModel;
                    lbi.IsSelected = true;
                }
            }


            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    PhotoItemViewModel lbi = item as PhotoItemViewModel;
                    lbi.IsSelected = false;
                }
            }
        }
        private WrapPanel sortTimeWrapPanel;
         
        bool isAllChecked;

        private void sortTimePanel_Loaded(object sender, RoutedEventArgs e)
        {
            sortTimeWrapPanel = sender as WrapPanel;
        }

        /// <summary>
        /// Keeps the tile view in step with the by-time list by scrolling it to the same fraction
        /// of its height. For example, an offset of 300 in a 1200-high extent is a ratio of 0.25,
        /// which becomes an offset of 500 in a 2000-high tile extent. A result of zero is not
        /// applied, so the tile view is not moved in that case.
        /// </summary>
        private void soryByTimelistView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (soryByTimelistView.Items.Count == 0)
                return;
            ScrollViewer scrollViewer = UITools.FindVisualChild<ScrollViewer>(photoListView);
            if (scrollViewer != null)
            {
                double targetExtentHeight = scrollViewer.ExtentHeight;
                double sourceExtentHeight = e.ExtentHeight;
                double scrollRatio = e.VerticalOffset / sourceExtentHeight;
                double targetOffset = scrollRatio * targetExtentHeight;
                if (targetOffset > 0)
                {
                    scrollViewer.ScrollToVerticalOffset(targetOffset);
                }
            }

        }
        /// <summary>
        /// Requests thumbnails for the grid rows that currently exist in the
        /// VirtualizingStackPanel. The work runs on a new thread so thumbnail loading does not
        /// block the UI.
        /// </summary>
        private void PhotoGridView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (PhotoGridView.Items.Count == 0)
                return;
            PhotoViewModel pdvm = this.DataContext as PhotoViewModel;
            VirtualizingStackPanel virtualizingStacPanel = UITools.FindVisualChild<VirtualizingStackPanel>(PhotoGridView);
            if (virtualizingStacPanel != null)
            {

                Thread thread = new Thread(new ThreadStart(() =>
                    {
                        List<PhotoItemViewModel> panelPhotoVM = new List<PhotoItemViewModel>();
                        // The panel's children are UI elements, so they are read synchronously on
                        // the dispatcher thread. Only the data contexts are passed back to the
                        // worker.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            for (int i = 0; i < virtualizingStacPanel.Children.Count; i++)
                            {
                                ListViewItem item = virtualizingStacPanel.Children[i] as ListViewItem;
                                PhotoItemViewModel targetPiecePhotoViewModel = item.DataContext as PhotoItemViewModel;
                                panelPhotoVM.Add(targetPiecePhotoViewModel);
                            }
                        }));
                        // Locking gridViewPhotoList stops two overlapping scroll threads from
                        // clearing and filling that shared list at the same time.
                        lock (gridViewPhotoList)
                            LoadPhotoThumbnail(pdvm, panelPhotoVM,false);
                    }));
                thread.Start();
            }


        }

        /// <summary>
        /// Does for the tile view's VirtualWrapPanel what PhotoGridView_ScrollChanged does for the
        /// grid, using photoList as buffer and lock. It also marks isScrollChanged.
        /// </summary>
        private void photoListView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            isScrollChanged = true;
            if (photoListView.Items.Count == 0)
                return;
            PhotoViewModel pdvm = this.DataContext as PhotoViewModel;
            VirtualWrapPanel virtualWarpPanel = UITools.FindVisualChild<VirtualWrapPanel>(photoListView);
            if (virtualWarpPanel != null)
            {

                Thread thread = new Thread(new ThreadStart(() =>
                    {
                        List<PhotoItemViewModel> panelPhotoVM = new List<PhotoItemViewModel>();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            for (int i = 0; i < virtualWarpPanel.Children.Count; i++)
                            {
                                ListViewItem item = virtualWarpPanel.Children[i] as ListViewItem;
                                PhotoItemViewModel targetPiecePhotoViewModel = item.DataContext as PhotoItemViewModel;
                                panelPhotoVM.Add(targetPiecePhotoViewModel);
                            }
                        }));
                        lock (photoList)
                            LoadPhotoThumbnail(pdvm, panelPhotoVM,true);
                    }));
                thread.Start();
            }
        }

        /// <summary>
        /// Turns the realized containers into a run of album items. The run starts at the album
        /// index of the first realized item and is as long as the number realized. It is then
        /// clipped to the album's end, and each item in it gets a GetPhotoThumbnail call on the
        /// calling thread. An empty panel list gives a start and count of 0, so nothing is loaded.
        /// </summary>
        private void LoadPhotoThumbnail(PhotoViewModel pdvm, List<PhotoItemViewModel> panelPhotoVM,bool isWrapPanel)
        {
            if (panelPhotoVM == null)
                return;
            int indexofstart = 0;
            int photoCountinScroll = 0;

            if (panelPhotoVM != null && panelPhotoVM.Count > 0)
            {
                PhotoItemViewModel targetPhotoVM = panelPhotoVM[0];
                // IndexOf returns -1 if the first item is not in PhotosInAlbum. The loops below
                // then skip index -1, because of the i >= 0 checks.
                indexofstart = pdvm.PhotosInAlbum.IndexOf(targetPhotoVM);
                photoCountinScroll = panelPhotoVM.Count;
            }
            if(isWrapPanel)
            {
                photoList.Clear();
            }
            else
            {
                gridViewPhotoList.Clear();
            }
            // For example, with 100 album items, a start of 40 and 20 realized items, indexes 40
            // to 59 are taken. With a start of 90 and 20 realized, the sum 110 exceeds 100, so the
            // else branch takes 90 to 99.
            if (photoCountinScroll + indexofstart <= pdvm.PhotosInAlbum.Count)
            {
                for (int i = indexofstart; i < photoCountinScroll + indexofstart; i++)
                {
                    if (i >= 0)
                    {
                        if (isWrapPanel)
                        {

                            PhotoItemViewModel photoItem = pdvm.PhotosInAlbum[i];
                            if (photoItem != null)
                                photoList.Add(photoItem);
                        }
                        else
                        {
                            PhotoItemViewModel photoItem = pdvm.PhotosInAlbum[i];
                            if (photoItem != null)
                                gridViewPhotoList.Add(photoItem);
                        }
                    }
                }
            }
            else
            {
                for (int i = indexofstart; i < pdvm.PhotosInAlbum.Count; i++)
                {
                    if (i >= 0)
                    {
                        if (isWrapPanel)
                            photoList.Add(pdvm.PhotosInAlbum[i]);
                        else
                            gridViewPhotoList.Add(pdvm.PhotosInAlbum[i]);
                    }
                }
            }


            if (isWrapPanel)
            {
                for (int i = 0; i < photoList.Count; i++)
                {
                    pdvm.GetPhotoThumbnail(photoList[i]);
                }
            }
            else
            {
                for (int i = 0; i < gridViewPhotoList.Count; i++)
                {
                    pdvm.GetPhotoThumbnail(gridViewPhotoList[i]);
                }
            }
            // Empties the caller's list after use. Each scroll handler creates a new list, so no
            // other caller shares it.
            panelPhotoVM.Clear();
        }
        /// <summary>
        /// Clicking the grid closes the leaf menu in the view model and unchecks leafRadioBtn. It
        /// also resets _isMenuArrowChecked so the next button click is treated as a fresh check.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PhotoViewModel pvm = this.DataContext as PhotoViewModel;
            if (pvm != null)
            {
                pvm.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                // SortArrow status
                _isMenuArrowChecked = false;
            }
        }

        /// <summary>
        /// Ctrl+A marks every album item selected. As a preview (tunneling) event it reaches this
        /// control before its child lists. It does not set Handled, so the focused list still gets
        /// the key afterwards.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.A && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                PhotoViewModel pvm = this.DataContext as PhotoViewModel;
                if (pvm != null && pvm.PhotosInAlbum.Count > 0)
                {
                    foreach (PhotoItemViewModel piv in pvm.PhotosInAlbum)
                    {
                        piv.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// The three view buttons each leave exactly one of the by-time border, the grid and the
        /// tile list visible.
        /// </summary>
        private void sortByTime_Click(object sender, RoutedEventArgs e)
        {
            soryByTimeBorder.Visibility = Visibility.Visible;
            PhotoGridView.Visibility = Visibility.Collapsed;
            photoListView.Visibility = Visibility.Collapsed;
        }

        private void gridView_Click(object sender, RoutedEventArgs e)
        {
            PhotoGridView.Visibility = Visibility.Visible;
            photoListView.Visibility = Visibility.Collapsed;
            soryByTimeBorder.Visibility = Visibility.Collapsed;
        }
        private void tileView_Click(object sender, RoutedEventArgs e)
        {
            PhotoGridView.Visibility = Visibility.Collapsed;
            photoListView.Visibility = Visibility.Visible;
            soryByTimeBorder.Visibility = Visibility.Collapsed;
        }

        private void parent_Click(object sender, RoutedEventArgs e)
        {
            PhotoViewModel pvm = this.DataContext as PhotoViewModel;
            CheckBox cb = sender as CheckBox;
            // The sender is a check box inside a date group, and its DataContext is the group's
            // item, which is passed on as is.
            PhotoItemViewModel piv = cb.DataContext as PhotoItemViewModel;

            // IsChecked is bound to IsExpanded; the view model also copes with a date that does not parse.
            pvm.ExpandedCommandMethod(piv);
        }
        /// <summary>
        /// Selects or clears every album item whose creation date matches the check box's content.
        /// A CreateDate that Convert.ToDateTime can parse is first rewritten in yyyy-MM-dd form.
        /// One that cannot be parsed is compared as the raw string.
        /// </summary>
        private void allChecked_Click(object sender, RoutedEventArgs e)
        {
            PhotoViewModel pvm = this.DataContext as PhotoViewModel;
            CheckBox cb = sender as CheckBox;
            string content = string.Empty;
            if (cb.IsChecked == true)
            {
                foreach (PhotoItemViewModel piv in pvm.PhotosInAlbum)
                {
                    try
                    {
                        content = Convert.ToDateTime(piv.CreateDate).ToString("yyyy-MM-dd");
                    }
                    catch (Exception)
                    {
                        content = piv.CreateDate;
                    }
                    // The match is an exact, case-sensitive string comparison, so the check box
                    // content must use the same yyyy-MM-dd form.
                    if (content == cb.Content.ToString())
                    {
                        piv.IsSelected = true;
                    }
                }

            }
            else
            {
                foreach (PhotoItemViewModel piv in pvm.PhotosInAlbum)
                {
                    try
                    {
                        content = Convert.ToDateTime(piv.CreateDate).ToString("yyyy-MM-dd");
                    }
                    catch (Exception)
                    {
                        content = piv.CreateDate;
                    }
                    if (content == cb.Content.ToString())
                    {
                        piv.IsSelected = false;
                    }
                }
            }
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
         
        }



        private void InnerBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the preview. Video items are skipped.
            if (e.ClickCount == 2)
            {
                Border v = sender as Border;
                PhotoItemViewModel pv = v.DataContext as PhotoItemViewModel;
                PhotoViewModel pvm = this.DataContext as PhotoViewModel;
                if (pvm.PhotosInAlbum != null && pv != null && !pv.PhotoIsVideo)
                {
                    // The preview gets the clicked item plus a ToList copy of the album. It is
                    // shown modally, owned by the main window when one exists.
                    PreviewView pvs = new PreviewView(pv, pvm.PhotosInAlbum.ToList(), pvm._ipod);
                    MainWindow mw = MainViewManager.getInstence().MainWindowObject;
                    if (mw != null)
                    {
                        pvs.Owner = mw;
                    }
                    pvs.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Applies the select-all check box's state to every album item.
        /// </summary>
        private void SelectedAll_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            PhotoViewModel pvm = this.DataContext as PhotoViewModel;
            if (pvm != null)
            {
                // While this flag is set, PhotoGridView_SelectionChanged returns at once. Any
                // selection change raised during this loop therefore does not recompute the check
                // box being clicked. The flag is cleared even when there is no view model.
                isAllChecked = true;
                for (int i = 0; i < pvm.PhotosInAlbum.Count; i++)
                {
                    pvm.PhotosInAlbum[i].IsSelected = cb.IsChecked.Value;
                }
            }
            isAllChecked = false;
        }
        private bool _isMenuArrowChecked = false;
        /// <summary>
        /// Lets the radio button be unchecked by a second click, which a radio button does not do
        /// by itself. First click: IsChecked true, remembered false, so true is remembered. Second
        /// click: IsChecked true equals the remembered true, so the button is unchecked and the
        /// memory reset to false.
        /// </summary>
        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool newChecked =leafRadioBtn.IsChecked.Value;
            if (newChecked == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !newChecked;
                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = newChecked;
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A new view model starts with the leaf button unchecked. _isMenuArrowChecked is not
            // reset here.
            if (leafRadioBtn.IsChecked == true)
            {
                leafRadioBtn.IsChecked = false;
            }
        }

        private void PhotoView_fileDroped(object sender, DragEventArgs e)
        {
            PhotoViewModel photovm = this.DataContext as PhotoViewModel;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (photovm != null && files != null)
                {
                    // A drop of a single file whose name starts with "__DragNDrop__Temp__" and
                    // that sits directly in the temp folder is ignored. GetTempPath ends with a
                    // separator, so GetDirectoryName of it yields the temp folder itself, which is
                    // then compared with the file's folder.
                    if (files.Length == 1)
                    {
                        string szCurPath = Path.GetTempPath();
                        if (Path.GetDirectoryName(files[0]) == Path.GetDirectoryName(szCurPath))
                        {
                            string fileName = Path.GetFileName(files[0]);
                            if (fileName.StartsWith("__DragNDrop__Temp__"))
                            {
                                return;
                            }
                        }
                    }


                    // Only files that pass the view model's photo filter are stored in
                    // DropFilePathes before the add command runs.
                    photovm.IsDropImport = true;
                    string photoFilter = photovm.GetPhotoFilter();
                    string[] legalfiles = ToolsHelperView.FilterLegalImportFiles(files, photoFilter);
                    photovm.DropFilePathes = legalfiles;
                    // The worker thread only marshals back with Dispatcher.Invoke. The UI thread
                    // is busy in this handler, so AddCommandMethod runs once the drop handler has
                    // returned.
                    ThreadStart ts = delegate()
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            photovm.AddCommandMethod();
                        }));
                    };
                    Thread thread = new Thread(ts);
                    thread.Start();
                }

            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            PhotoViewModel pvm = this.DataContext as PhotoViewModel;
            if (pvm != null)
            {
                // Delete runs DelCommand only when CanExecuteCommand(null) returns true. The plus
                // key (OemPlus) runs AddCommand with no such check.
                if (e.Key == Key.Delete)
                {
                    if (pvm.CanExecuteCommand(null)==true)
                    {
                        pvm.DelCommand.Execute(null);
                    }
                }
                else if (e.Key == Key.OemPlus)
                {
                    pvm.AddCommand.Execute(null);
                }
            }
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu _contextMenu = sender as ContextMenu;
            PhotoViewModel photoController = this.DataContext as PhotoViewModel;
            if (photoController != null)
            {
                // Camera roll, photo stream, photo video and photo share albums hide the add item.
                // Every other category shows it again, so the item's visibility is reset each time
                // the menu opens.
                MenuItemCategory _category = photoController.menuItemModel.ItemCategory;
                switch (_category)
                {
                    case MenuItemCategory.CameraRoll:
                    case MenuItemCategory.PhotoStream:
                    case MenuItemCategory.PhotoVideo:
                    case MenuItemCategory.PhotoShare:
                        HiddenAddMenu(_contextMenu, true);
                        break;                 
                    default:
                        HiddenAddMenu(_contextMenu, false);
                        break;
                }
            }
           
        }
        /// <summary>
        /// Finds the first MenuItem tagged "add" and sets its visibility, then stops. Any later
        /// items with the same tag are left as they are, and separators and other non-MenuItem
        /// entries are skipped.
        /// </summary>
        private void HiddenAddMenu(ContextMenu contextMenu, bool isHidden)
        {
            if (contextMenu != null && contextMenu.Items.Count > 0)
            {
                for (int i = 0; i < contextMenu.Items.Count; i++)
                {
                    if (contextMenu.Items[i] is MenuItem)
                    {
                        MenuItem mi = contextMenu.Items[i] as MenuItem;
                        if (mi.Tag != null && mi.Tag.ToString() == "add")
                        {
                            if (isHidden)
                            {
                                mi.Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                mi.Visibility = Visibility.Visible;
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The button's item has its IsExpanded flipped before the view model is told, so
        /// ExpandedCommandMethod sees the new state.
        /// </summary>
        private void bgButton_Click(object sender, RoutedEventArgs e)
        {
            Button _tb = sender as Button;
            if (_tb.DataContext != null && _tb.DataContext is PhotoItemViewModel)
            {
                PhotoItemViewModel _tiv = _tb.DataContext as PhotoItemViewModel;
                // 展开状态
                if (_tiv.IsExpanded == true)
                    _tiv.IsExpanded = false;
                else
                    _tiv.IsExpanded = true;
                PhotoViewModel _pvm = this.DataContext as PhotoViewModel;
                _pvm.ExpandedCommandMethod(_tiv);
            }
        }

        private void PhotoGridView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isAllChecked)
                return;
            PhotoViewModel photoController = this.DataContext as PhotoViewModel;
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    PhotoItemViewModel lbi = item as PhotoItemViewModel;
                    lbi.IsSelected = true;
                }
            }


            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    PhotoItemViewModel lbi = item as PhotoItemViewModel;
                    lbi.IsSelected = false;
                }
            }

            // After mirroring the selection, the header check box is set to checked only when no
            // album item is unselected. An empty album gives FirstOrDefault null, so the box is
            // checked.
            if (photoController != null && checkbox !=null)
            {
                PhotoItemViewModel track = photoController.PhotosInAlbum.FirstOrDefault(tempTrack => { return !tempTrack.IsSelected; });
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

        /// <summary>
        /// The select-all check box, captured when it loads. It is null until then, and
        /// PhotoGridView_SelectionChanged skips its update while it is null.
        /// </summary>
        CheckBox checkbox;
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            // Selecting the first grid row when the header check box loads raises
            // PhotoGridView_SelectionChanged. That handler marks the first item selected and sets
            // the check box state.
            PhotoGridView.SelectedIndex = 0;
        }
    }
}
