/*
 * Shows a connected device's photos in two tabs: the camera roll, and a Photos tab that lists
 * albums and then the photos of a chosen album. The constructor finds the device by the key stored
 * in the application properties, reads its album list and makes a local photo folder under the
 * device's temp path. Page_Loaded picks the camera-roll album, and a background worker fills the
 * first list. The Photos tab, album double-clicks and the Albums button all go through
 * RunAlbumListBGWorkerToShowItems, which hooks either the album filler or the photo filler onto a
 * shared worker. _currentPhotoList is the shared state: the album opened last is what the photo
 * filler, the full-size viewer for Photos-tab tiles and the export handlers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalrivioPodLib.Parsers.Photo;
using ralviTo.Windows;
using System.ComponentModel;
using System.Threading;
using System.IO;
using System.Windows.Input;
using Forms = System.Windows.Forms;
using ToolsHelper;
using ToolsHelper.Tool;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ralviTo.Pager
{
    /// <summary>
    /// PhotoPage.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoPage : Page
    {
        /// <summary>
        /// Fills the Camera Roll list once after the page loads; its DoWork handler is attached in
        /// RunCameraRollBGWorkerToShowItems and is never removed.
        /// </summary>
        private BackgroundWorker _cameraRollBGWorker = new BackgroundWorker();
        /// <summary>
        /// Serves the Photos tab for both the album listing and the photo listing. It is replaced
        /// by a new instance when a run is still busy, and BGWorkerCompleted clears its DoWork
        /// handlers after each run.
        /// </summary>
        private BackgroundWorker _albumListBGWorker = new BackgroundWorker();


        private AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private CIPod pod;
        private string infinityKey;
        private List<PhotoAlbum> _albumList;
        private List<Photo> _currentPhotoList;
        private string _localPhotoDir;


        private enum BGWorkerRunningType
        {
            ShowPhotos,
            ShowAlbums
        }

        public PhotoPage()
        {
            this.InitializeComponent();

            // The same key string is kept in infinityKey so it can be passed on to the full-size
            // viewer.
            object key = System.Windows.Application.Current.Properties["Infinity"];
            if (key != null)
            {
                this.infinityKey = (string)key;
                this.pod = CIPodManager.getInstence().GetCIPodByKey(key.ToString());

                // The album list is read once here; the camera-roll lookup and the album listing
                // filter this same list later.
                _albumList = this.pod.GetPhotoAlbumList();
            }

            // Thumbnails and temporary full photos are written to a photo subfolder of the
            // device's temp path, which is created on first use.
            if (this.pod != null)
            {
                _localPhotoDir = Path.Combine(this.pod.TempFilesPath, "photo");
                if (!Directory.Exists(_localPhotoDir))
                {
                    Directory.CreateDirectory(this._localPhotoDir);
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._albumList != null)
            {
                // Only the first album of type CameraRoll is used; if there is none,
                // _currentPhotoList stays null and no worker starts.
                var album = this._albumList.Find(PhotoAlbum => PhotoAlbum.Type.Equals(PhotoAlbumType.CameraRoll));
                if (album != null)
                {
                    this._currentPhotoList = album.PhotoList;
                }
            }

            //初始化相机胶卷
            if (this._currentPhotoList != null)
            {
                RunCameraRollBGWorkerToShowItems();
            }
        }

        /// <summary>
        /// Starts the Photos-tab worker for the given listing. If a run is still busy, this
        /// requests its cancellation and swaps in a new worker. The swap matters because calling
        /// RunWorkerAsync on a busy BackgroundWorker throws.
        /// </summary>
        private void RunAlbumListBGWorkerToShowItems(BGWorkerRunningType runType)
        {
            _albumListBGWorker.WorkerSupportsCancellation = true;
            if (this._albumListBGWorker != null && this._albumListBGWorker.IsBusy)
            {
                this._albumListBGWorker.CancelAsync();
                this._albumListBGWorker.Dispose();
                this._albumListBGWorker = new BackgroundWorker();
            }

            // Any value other than ShowAlbums runs the photo filler against whatever
            // _currentPhotoList holds at this point.
            switch (runType)
            {
                case BGWorkerRunningType.ShowAlbums:
                    _albumListBGWorker.DoWork += new DoWorkEventHandler(this.ShowAlbumItemsInListBox);
                    break;
                default:
                    _albumListBGWorker.DoWork += new DoWorkEventHandler(this.ShowPhotoItemsInListBox);
                    break;
            }

            _albumListBGWorker.WorkerSupportsCancellation = true;
            // BGWorkerCompleted removes both DoWork handlers after each run, so a reused worker
            // starts the next call with only the handler chosen above.
            _albumListBGWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BGWorkerCompleted);
            _albumListBGWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Called only from Page_Loaded. The filler picks its target list from the selected tab,
        /// which is cameraRollBox while tab 0 is selected.
        /// </summary>
        private void RunCameraRollBGWorkerToShowItems()
        {
            _cameraRollBGWorker.DoWork += new DoWorkEventHandler(this.ShowPhotoItemsInListBox);
            _cameraRollBGWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Removing newly created delegates works because delegates are equal when they share
        /// target and method; removing a handler that is not attached does nothing.
        /// </summary>
        private void BGWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this._albumListBGWorker.DoWork -= new DoWorkEventHandler(this.ShowPhotoItemsInListBox);
            this._albumListBGWorker.DoWork -= new DoWorkEventHandler(this.ShowAlbumItemsInListBox);
        }

        /// <summary>
        /// Runs on a worker thread. The target list is picked and cleared on the UI thread:
        /// cameraRollBox for tab 0, otherwise photosListBox. Then each photo's thumbnail is fetched
        /// or built on this thread, and a tile is added through the dispatcher unless this worker
        /// has been cancelled.
        /// </summary>
        private void ShowPhotoItemsInListBox(object sender, DoWorkEventArgs e)
        {
            if (this._currentPhotoList != null)
            {
                var worker = (BackgroundWorker)sender;
                int i = 0;
                ListBox listbox = null;
                this.Dispatcher.Invoke(new Action(delegate()
                {
                    listbox = this.AlbumTabControl.SelectedIndex == 0 ? this.cameraRollBox : this.photosListBox;
                    listbox.Items.Clear();
                }));

                foreach (Photo photo in this._currentPhotoList)
                {
                    Action showListBoxItemAction = null;
                    // A cancellation request is honoured only when filling photosListBox, so the
                    // camera-roll fill always runs to the end.
                    if (worker.CancellationPending && listbox == this.photosListBox)
                    {
                        return;
                    }

                    // This does device file I/O on the worker thread. The File.Exists check below
                    // skips photos that had neither a device thumbnail nor a full photo.
                    var localThmbPath = GenerateThumbToLocal(photo);

                    if (File.Exists(localThmbPath))
                    {
                        // Dispatcher.Invoke waits until the UI thread has run the delegate, so the
                        // delegate reads i before the increment below.
                        this.Dispatcher.Invoke(showListBoxItemAction ?? (showListBoxItemAction = delegate()
                        {
                            if (worker.CancellationPending)
                            {
                                return;
                            }

                            if (i == 0)
                            {
                                listbox.Items.Clear();
                            }

                            listbox.Items.Add(ShowThumbListBoxItem(photo, localThmbPath));
                        }));
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Builds a 120x120 tile rotated by the photo's RotationAngle. The file name goes in Tag,
        /// and the tooltip shows name, size, capture time and type. Only image files get the
        /// double-click that opens the viewer, and the viewer is given this Tag.
        /// </summary>
        private ListBoxItem ShowThumbListBoxItem(Photo photo, string localThmbPath)
        {
            ListBoxItem item = new ListBoxItem();
            item.Padding = new Thickness(3, 3, 3, 3);
            item.Margin = new Thickness(10, 10, 10, 10);
            item.Tag = photo.Filename;

            TransformGroup group = new TransformGroup();
            group.Children.Add(new RotateTransform());

            BitmapImage src = new BitmapImage(new Uri(localThmbPath));
            Image image = new Image()
            {
                Height = 120,
                Width = 120,
                Source = src,
                LayoutTransform = group
            };

            // Because this is a LayoutTransform, layout measures the rotated bounds, not the
            // unrotated image.
            var rotateTransform = (image.LayoutTransform as TransformGroup).Children[0] as RotateTransform;
            rotateTransform.Angle = photo.RotationAngle;

            TextBlock tipOfFileName = new TextBlock();
            tipOfFileName.Text = string.Format("File Name: {0}", photo.Filename);

            TextBlock tipOfFileSize = new TextBlock();
            tipOfFileSize.Text = string.Format("File Size: {0}", CommonTools.GetFileSizeString(photo.FileSize, 2));

            TextBlock tipOfCreated = new TextBlock();
            tipOfCreated.Text = string.Format("Created: {0}", Helpers.GetDateTimeFromTimeStamp2001((uint)photo.CaptureTime).ToString());

            TextBlock tipOfType = new TextBlock();
            tipOfType.Text = string.Format("Type: {0}", photo.Type.ToString());

            StackPanel stackTip = new StackPanel();

            stackTip.Children.Add(tipOfFileName);
            stackTip.Children.Add(tipOfFileSize);
            stackTip.Children.Add(tipOfCreated);
            stackTip.Children.Add(tipOfType);

            item.ToolTip = stackTip;
            item.Content = image;

            if (photo.Type.Equals(Photo.PhotoType.ImageFile))
            {
                item.PreviewMouseDoubleClick += new MouseButtonEventHandler(item_MouseDoubleClick);
            }

            return item;
        }

        /// <summary>
        /// Album tile: the album object goes in Tag for albumItem_MouseDoubleClick. The cover is
        /// the first photo's thumbnail at that photo's rotation, or a bundled placeholder when the
        /// album has no first photo; in that case localThmbPath is not read and may be null. Albums
        /// with TotalCnt of 0 get no double-click.
        /// </summary>
        private ListBoxItem ShowAlbumListBoxItem(PhotoAlbum album, string localThmbPath)
        {
            ListBoxItem item = new ListBoxItem();
            item.Padding = new Thickness(3, 3, 3, 3);
            item.Margin = new Thickness(10, 10, 10, 10);
            item.Tag = album;

            LinearGradientBrush brush = new LinearGradientBrush(Colors.Black, Colors.White, new Point(0, 0), new Point(1, 1));
            item.Background = brush;

            Image image = new Image();
            image.Height = 120;
            image.Width = 120;

            if (album.GetFirstPhoto() != null)
            {
                TransformGroup group = new TransformGroup();
                group.Children.Add(new RotateTransform());

                image.Source = new BitmapImage(new Uri(localThmbPath));
                image.LayoutTransform = group;

                var rotateTransform = (image.LayoutTransform as TransformGroup).Children[0] as RotateTransform;
                rotateTransform.Angle = album.GetFirstPhoto().RotationAngle;
            }
            else
            {
                image.Source = new BitmapImage(new Uri("../Resource/Image/photos.jpg", UriKind.Relative));
            }

            TextBlock tipOfTitle = new TextBlock();
            tipOfTitle.Text = string.Format("{0}", album.Title);
            tipOfTitle.TextAlignment = TextAlignment.Center;

            TextBlock tipOfPhotoVideoCount = new TextBlock();
            tipOfPhotoVideoCount.Text = string.Format("{0} photos  {1} videos", album.PhotoCnt, album.VideoCnt);

            StackPanel stackTip = new StackPanel();

            stackTip.Children.Add(image);
            stackTip.Children.Add(tipOfTitle);
            stackTip.Children.Add(tipOfPhotoVideoCount);

            item.Content = stackTip;


            if (album.TotalCnt > 0)
            {
                item.PreviewMouseDoubleClick += new MouseButtonEventHandler(albumItem_MouseDoubleClick);
            }

            return item;
        }

        /// <summary>
        /// Returns where the local thumbnail should be, whether or not a file got there. If the
        /// device has a thumbnail, it is copied down. Otherwise, if the full photo exists, it is
        /// copied down and turned into a thumbnail by Photo.createThumbOf120. That thumbnail is
        /// uploaded to the device's thumbnail folder, created if missing, so later calls copy it
        /// directly. If neither file exists, nothing is written, which is why callers check
        /// File.Exists.
        /// </summary>
        private string GenerateThumbToLocal(Photo photo)
        {
            // Device paths are joined with '/', while local paths use Path.Combine.
            var thumbRemotePath = photo.ThumbnailPath + "/" + photo.ThumbnailFileName;
            var remotePath = photo.Directory + "/" + photo.Filename;
            var localThumbnailPath = Path.Combine(_localPhotoDir, photo.ThumbnailFileName);
            var localPhotoPath = Path.Combine(_localPhotoDir, photo.Filename);

            if (!pod.FileSystem.FileExists(thumbRemotePath))
            {
                if (pod.FileSystem.FileExists(remotePath))
                {
                    pod.FileSystem.CopyFileFromDevice(remotePath, localPhotoPath);
                    Photo.createThumbOf120(localPhotoPath, photo.Width, photo.Height, localThumbnailPath);
                    if (!pod.FileSystem.DirectoryExists(photo.ThumbnailPath))
                    {
                        pod.FileSystem.CreateDirectory(photo.ThumbnailPath);
                    }

                    pod.FileSystem.CopyFileToDevice(localThumbnailPath, thumbRemotePath);
                    // Deleting the local full photo is best effort; if it fails, the file stays in
                    // the photo folder and the error is ignored.
                    try
                    {
                        File.Delete(localPhotoPath);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else
            {
                pod.FileSystem.CopyFileFromDevice(thumbRemotePath, localThumbnailPath);
            }

            return localThumbnailPath;
        }

        /// <summary>
        /// Lists every album except the camera roll, both as labels in the left menu and as tiles
        /// in photosListBox. The clearing, label building and cover-thumbnail generation all run
        /// inside one dispatcher call, so the UI thread is busy until every cover is ready.
        /// </summary>
        private void ShowAlbumItemsInListBox(object sender, DoWorkEventArgs e)
        {
            var count = this.LbPhotoLeftMenu.Items.Count;
            var photoAlbumList = _albumList.FindAll(album => !album.Type.Equals(PhotoAlbumType.CameraRoll));

            this.Dispatcher.Invoke(new Action(delegate()
            {
                photosListBox.Items.Clear();
                this.LbPhotoLeftMenu.Items.Clear();

                foreach (PhotoAlbum album in photoAlbumList)
                {
                    this.CreateAlbumTree(album);

                    if (album.GetFirstPhoto() != null)
                    {
                        // If the cover thumbnail could not be produced, the album gets no tile,
                        // though its label is already in the left menu.
                        string localThmbPath = GenerateThumbToLocal(album.GetFirstPhoto());

                        if (File.Exists(localThmbPath))
                        {
                            photosListBox.Items.Add(ShowAlbumListBoxItem(album, localThmbPath));
                        }
                    }
                    else
                    {
                        Action showAlbumAction = null;
                        this.Dispatcher.Invoke(showAlbumAction ?? (showAlbumAction = (() => photosListBox.Items.Add(ShowAlbumListBoxItem(album, null)))));
                    }
                }
            }));
        }

        /// <summary>
        /// Opens an album tile: shows the Albums button and makes the album's photos current. It
        /// then selects the left-menu label whose Tag equals the tile's album and starts the photo
        /// filler. The search stops at the first match.
        /// </summary>
        private void albumItem_MouseDoubleClick(object sender, EventArgs e)
        {
            this.ShowReturnAlbumButton();

            ListBoxItem listBoxItem = null;

            if (sender is System.Windows.Controls.ListBoxItem)
            {
                listBoxItem = (ListBoxItem)sender;
            }

            if (listBoxItem != null)
            {
                //点击相簿
                this._currentPhotoList = ((PhotoAlbum)listBoxItem.Tag).PhotoList;

                //点击小相簿自动跳转到相应的大相簿
                for (int i = 0; i < this.LbPhotoLeftMenu.Items.Count; i++)
                {
                    var photoALbum = (PhotoAlbum)((Label)this.LbPhotoLeftMenu.Items[i]).Tag;
                    if (photoALbum != null && photoALbum.Equals((PhotoAlbum)listBoxItem.Tag))
                    {
                        this.LbPhotoLeftMenu.SelectedIndex = i++;
                        break;
                    }
                }
                RunAlbumListBGWorkerToShowItems(BGWorkerRunningType.ShowPhotos);
            }
        }

        /// <summary>
        /// Shown whenever an album's photos are listed, so the user can go back to the album tiles;
        /// a size of 0x0 hides it.
        /// </summary>
        private void ShowReturnAlbumButton()
        {
            this.BtnReturnAlbumList.Width = 74;
            this.BtnReturnAlbumList.Height = 22;
        }

        /// <summary>
        /// Only labels of non-empty albums get this handler. It opens the album like a tile does
        /// but leaves the menu selection as it is.
        /// </summary>
        private void LbPhotoLeftMenu_MouseDoubleClick(object sender, EventArgs e)
        {
            ShowReturnAlbumButton();
            //点击相簿
            this._currentPhotoList = ((PhotoAlbum)((Label)sender).Tag).PhotoList;

            RunAlbumListBGWorkerToShowItems(BGWorkerRunningType.ShowPhotos);
        }

        /// <summary>
        /// Opens the viewer modally with only the image files of the tile's list (the camera roll
        /// for cameraRollBox tiles, else the current list), the clicked tile's file name and the
        /// device key.
        /// </summary>
        private void item_MouseDoubleClick(object sender, EventArgs e)
        {
            ListBoxItem listBoxItem = null;

            if (sender is System.Windows.Controls.ListBoxItem)
            {
                listBoxItem = (ListBoxItem)sender;
            }

            if (listBoxItem != null)
            {
                var photoList = ItemsControl.ItemsControlFromItemContainer(listBoxItem) == this.cameraRollBox
                    ? this._albumList.Find(album => album.Type.Equals(PhotoAlbumType.CameraRoll)).PhotoList
                    : _currentPhotoList;
                ShowPhoto showPhoto = new ShowPhoto(
                    photoList.FindAll(photo => photo.Type.Equals(Photo.PhotoType.ImageFile)),
                    listBoxItem.Tag.ToString(), this.infinityKey);
                showPhoto.ShowDialog();
            }
        }

        /// <summary>
        /// SelectionChanged bubbles up from the list boxes inside the tabs, so only events raised
        /// by the TabControl itself are handled. The album listing loads the first time the Photos
        /// tab is shown while photosListBox is empty; later switches keep what it already shows.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs selectionEvent)
        {
            if (selectionEvent.OriginalSource is System.Windows.Controls.TabControl)
            {
                switch (this.AlbumTabControl.SelectedIndex)
                {
                    case 0:
                        break;
                    case 1:
                        if (this.photosListBox.Items.Count == 0)
                        {
                            HideReturnAlbumListButton();
                            RunAlbumListBGWorkerToShowItems(BGWorkerRunningType.ShowAlbums);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void HideReturnAlbumListButton()
        {
            this.BtnReturnAlbumList.Width = 0;
            this.BtnReturnAlbumList.Height = 0;
        }

        /// <summary>
        /// Keeps the lists sized to the page; for example, a page 600 high gives the camera roll
        /// and the left menu a height of 546.
        /// </summary>
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TobMenu.Width = e.NewSize.Width;
            this.cameraRollBox.Height = e.NewSize.Height - 54;
            this.LbPhotoLeftMenu.Height = this.cameraRollBox.Height;
        }

        /// <summary>
        /// Adds a left-menu label such as "Trip(12piece)" with the album in Tag; only albums with
        /// TotalCnt above zero react to a double-click.
        /// </summary>
        private void CreateAlbumTree(PhotoAlbum album)
        {
            var albumTitle = string.Format("{0}({1}piece)", album.Title, album.TotalCnt);
            Label lbAlbumTitle = new Label()
            {
                Content = albumTitle,
                Tag = album
            };

            if (album.TotalCnt > 0)
            {
                lbAlbumTitle.MouseDoubleClick += new MouseButtonEventHandler(LbPhotoLeftMenu_MouseDoubleClick);
            }

            this.LbPhotoLeftMenu.Items.Add(lbAlbumTitle);
        }

        /// <summary>
        /// Returns to the album tiles: selects the first menu label, hides this button and reruns
        /// the album listing, which clears both lists first.
        /// </summary>
        private void BtnReturnAlbumList_Click(object sender, RoutedEventArgs e)
        {
            this.LbPhotoLeftMenu.SelectedIndex = 0;
            HideReturnAlbumListButton();
            RunAlbumListBGWorkerToShowItems(BGWorkerRunningType.ShowAlbums);
        }

        /// <summary>
        /// Double-clicking the menu title does the same as the Albums button.
        /// </summary>
        private void LblAlbumMenuTitle_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.LbPhotoLeftMenu.SelectedIndex = 0;
            HideReturnAlbumListButton();
            RunAlbumListBGWorkerToShowItems(BGWorkerRunningType.ShowAlbums);
        }

        /// <summary>
        /// Asks for an export folder only when a photo list is current; only an OK result with a
        /// non-empty path reaches the inner block.
        /// </summary>
        private void ExportAllMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPhotoList != null)
            {
                Forms.FolderBrowserDialog rootFolder = new Forms.FolderBrowserDialog();
                var rootRet = rootFolder.ShowDialog();
                if (rootRet == Forms.DialogResult.OK)
                {
                    var exportPath = rootFolder.SelectedPath;
                    if (!string.IsNullOrEmpty(exportPath))
                    {
                    }
                }
            }
        }

        /// <summary>
        /// After an OK from the folder dialog, gathers photos for the selected tiles of
        /// cameraRollBox only, even when the menu was opened on photosListBox. Each tile's Tag is
        /// compared with Photo.Filename in the current list, and every match is added to
        /// exportPhotos.
        /// </summary>
        private void ExportSingleMenuItem_Click(object sender, RoutedEventArgs e)
        {
            string picpath = "";
            Forms.FolderBrowserDialog rootFolder = new Forms.FolderBrowserDialog();

            var rootRet = rootFolder.ShowDialog();
            List<Photo> exportPhotos = null;
            if (rootRet == Forms.DialogResult.OK)
            {
                var exportPath = rootFolder.SelectedPath;
                
                exportPhotos = new List<Photo>();
                foreach (ListBoxItem item in cameraRollBox.SelectedItems)
                {
                    IEnumerable<Photo> matchingPhotos = null;
                    picpath = item.Tag.ToString();
                    matchingPhotos = _currentPhotoList.Where(pl => pl.Filename == picpath);
                    exportPhotos.AddRange(matchingPhotos);
                }   
            }
        }
    }
}
