/*
 * Shows one device track's details: its artwork, tag fields, rating stars and file path. It also
 * lets the user export the artwork into a new folder. The two-argument constructor stores the
 * device and track model. Labels and title are filled at construction, but track data is loaded
 * only in Window_Loaded. That load fetches artwork from the device when the model has none cached,
 * stores it back on the model, and then builds the image. Exporting asks for a folder and creates
 * a uniquely named subfolder. For iOS devices it copies the artwork files off the device;
 * otherwise it saves the artwork bitmap as a JPEG.
 */
using CalrivioPodLib;
using CalrivioPodLib.Parsers.iTunesDB;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolsHelper.Tool;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using Entity = CalrivioPodLib.Entity;

namespace TransferUI.View.Windows {
    /// <summary>
    /// Interaction logic for DetailWindow.xaml
    /// </summary>
    public partial class DetailWindow : Window {
        /// <summary>
        /// Set only by the two-argument constructor; with the parameterless one both stay null and
        /// LoadTrackData returns at once.
        /// </summary>
        private IPod _ipod;
        private TrackModel _trackModel;

        public DetailWindow() {
            this.InitializeComponent();
            this.LoadTextBlockName();
            this.SetWindowTitle();
        }

        /// <summary>
        /// Stores the device and track before InitializeComponent; track fields are filled later,
        /// when the window has loaded.
        /// </summary>
        public DetailWindow(IPod ipod, TrackModel track) {
            this._ipod = ipod;
            this._trackModel = track;
            this.InitializeComponent();
            this.LoadTextBlockName();
            this.SetWindowTitle();
        }

        private void SetWindowTitle() {
            String title = ToolsHelperView.GetWindowTitle();

            this.window_Title.Text = title;
            this.Title = title;
        }

        /// <summary>
        /// Does nothing without a device or without a track item; otherwise loads artwork first,
        /// then the text fields.
        /// </summary>
        private void LoadTrackData(TrackModel trackModel) {
            if (this._ipod == null) {
                return;
            }
            if (trackModel != null && trackModel.TrackItem != null) {
                this.LoadSongArtwork(trackModel);
                this.LoadSongBaseInfo(trackModel);
            }
        }

        /// <summary>
        /// The cache field depends on the device type: iOS tracks keep raw bytes in ArtworkByte,
        /// other devices a bitmap in ArtworkBitmap. Only an empty cache triggers a device read. The
        /// checks use the stored track, which is the same object as the parameter when called from
        /// Window_Loaded.
        /// </summary>
        private void LoadSongArtwork(TrackModel trackModel) {
            Boolean _flag = false;
            if (this._ipod.DeviceInfo.IsIosDevice) {
                if (this._trackModel.ArtworkByte == null) {
                    _flag = true;
                }
            } else {
                if (this._trackModel.ArtworkBitmap == null) {
                    _flag = true;
                }
            }
            if (_flag) {
                this.GetDeviceArtwork(trackModel);
            }
            // Found artwork is shown at 180 pixels with the save panel visible; otherwise a
            // bundled placeholder is shown at 140 pixels and the save panel is hidden, so there is
            // nothing to export.
            Application.Current.Dispatcher.Invoke((Action)(() => {
                var trackArtwork = this.ConvertTrackArtwork(trackModel);
                if (trackArtwork != null) {
                    this.ArtworkImg.Source = trackArtwork;
                    this.ArtworkImg.Width = 180;
                    this.ArtworkImg.Height = 180;
                    this.savePanel.Visibility = Visibility.Visible;
                } else {
                    this.savePanel.Visibility = Visibility.Hidden;
                    this.ArtworkImg.Width = 140;
                    this.ArtworkImg.Height = 140;
                    this.ArtworkImg.Source = new BitmapImage(new Uri(@"/Resources/Image/PhotoView/defaultPhoto.png", UriKind.Relative));
                }
            }));
        }

        /// <summary>
        /// Copies the model's fields into the text blocks, adds rating stars when the rating
        /// converts to at least one star, and shows either the file path or the model's tip text.
        /// </summary>
        private void LoadSongBaseInfo(TrackModel trackModel) {
            this.txtTitle.Text = trackModel.Name;
            this.txtArtist.Text = trackModel.Artist;
            this.txtAlbum.Text = trackModel.AlbumName;

            this.txtTimeLength.Text = ToolsHelperView.GetTimeLength(trackModel.TimeSeconds);
            this.txtSize.Text = ToolsHelperView.GetFileSizeString(trackModel.ByteCount);
            this.txtBitRate.Text = trackModel.TrackItem.Bitrate + " kbps";
            // Units are appended to the raw values as they are; nothing is scaled.
            this.txtSampleRate.Text = trackModel.TrackItem.SampleRate + " KHz";

            // Formatted as year-month-day with a 24-hour time.
            this.txtLastModified.Text = trackModel.TrackItem.DateLastModified.DateTime.ToString("yyyy-MM-dd HH:mm:ss");
            this.txtPlayCount.Text = trackModel.TrackItem.PlayCount + "";

            // The panel is hidden with zero margin both for a zero rating and for one that
            // converts to no stars, so it takes no space.
            if (trackModel.RatingNumber > 0) {
                var wrapPanel = this.ConvertRating(trackModel.RatingNumber);
                if (wrapPanel != null) {
                    wrapPanel.Margin = new Thickness(0, 2, 0, 0);
                    this.panelRating.Children.Add(wrapPanel);
                    this.panelRating.Margin = new Thickness(0, 10, 0, 4);
                    this.panelRating.Visibility = Visibility.Visible;
                } else {
                    this.panelRating.Visibility = Visibility.Hidden;
                    this.panelRating.Margin = new Thickness(0, 0, 0, 0);
                }
            } else {
                this.panelRating.Visibility = Visibility.Hidden;
                this.panelRating.Margin = new Thickness(0, 0, 0, 0);
            }

            if (trackModel.IsFileExist) {
                this.txtPath.Text = trackModel.TrackItem.FilePath;
            } else {
                this.txtPath.Text = trackModel.SongTips;
            }
        }

        /// <summary>
        /// Values of 20 or more are divided by 20 with integer division, so 60 gives 3 stars and 30
        /// gives 1. Values from 1 to 19 are used directly as the star count, so 4 gives 4. A result
        /// of 0 returns null.
        /// </summary>
        private WrapPanel ConvertRating(Int32 value) {
            var _intValue = value;
            if (_intValue >= 20) {
                _intValue = _intValue / 20;
            }

            if (_intValue == 0) {
                return null;
            }

            var _wrapPanel = new WrapPanel() { };

            Uri uriImage = new Uri("pack://application:,,,/Resources/Image/Common/rating.png");
            for (int i = 0; i < _intValue; i++) {
                Image _img = new Image();
                _img.Source = new BitmapImage(uriImage);
                _img.Width = 14;
                _img.Height = 14;
                _wrapPanel.Children.Add(_img);
            }
            return _wrapPanel;
        }

        /// <summary>
        /// Prefers non-empty artwork bytes over the bitmap; returns null when neither is present.
        /// </summary>
        private BitmapSource ConvertTrackArtwork(TrackModel trackModel) {
            if (trackModel.ArtworkByte != null && trackModel.ArtworkByte.Length > 0) {
                return ImageHelper.ConvertBytesToBitmapSource(trackModel.ArtworkByte);
            }
            if (trackModel.ArtworkBitmap != null) {
                return ImageHelper.ConvertBitmapToBitmapSource(trackModel.ArtworkBitmap);
            }
            return null;
        }

        /// <summary>
        /// Requests artwork in RGB565 format through the device-specific call, then copies the
        /// result onto the model so later loads find it cached.
        /// </summary>
        private void GetDeviceArtwork(TrackModel trackModel) {
            var _track = trackModel.TrackItem;

            if (this._ipod.DeviceInfo.IsIosDevice) {
                _track.GetIosMediaAlbumArtwork(this._ipod, ArtworkFormat.KCGColorSpaceRGB565);
                trackModel.ArtworkByte = _track.ArtworkByteData;
            } else {
                _track.GetPodMediaAlbumArtwork(ArtworkFormat.KCGColorSpaceRGB565);
                trackModel.ArtworkBitmap = _track.ArtworkBitmap;
            }
        }

        /// <summary>
        /// The first five labels pass through ConvertNameText so a resource string that already
        /// ends in a colon does not end up with two before ": " is appended; the rest are appended
        /// directly.
        /// </summary>
        private void LoadTextBlockName() {
            String endText = ": ";

            this.txtTitleName.Text = this.ConvertNameText(LanguageResManager.GetResourceValue("iBook_id_5")) + endText;

            this.txtArtistName.Text = this.ConvertNameText(LanguageResManager.GetResourceValue("iBook_id_6")) + endText;

            this.txtAlbumName.Text = this.ConvertNameText(LanguageResManager.GetResourceValue("ListView_id_8")) + endText;

            this.txtTimeName.Text = this.ConvertNameText(LanguageResManager.GetResourceValue("Listview_Header_id_2")) + endText;

            this.txtSizeName.Text = this.ConvertNameText(LanguageResManager.GetResourceValue("iBook_id_8")) + endText;

            this.txtBitRateName.Text = LanguageResManager.GetResourceValue("Common_id_25") + endText;

            this.txtSampleRateName.Text = LanguageResManager.GetResourceValue("Common_id_26") + endText;

            this.txtLastMoifiedName.Text = LanguageResManager.GetResourceValue("Common_id_27") + endText;

            this.txtPlayCountName.Text = LanguageResManager.GetResourceValue("Common_id_28") + endText;

            this.txtPathName.Text = LanguageResManager.GetResourceValue("Common_id_29") + endText;
        }

        /// <summary>
        /// Removes one trailing colon only. For example, "Title:" becomes "Title", "Title::"
        /// becomes "Title:", and null or empty becomes "".
        /// </summary>
        private String ConvertNameText(String value) {
            String _text = "";
            if (String.IsNullOrEmpty(value)) {
                return "";
            }
            if (value.EndsWith(":")) {
                _text = value.Substring(0, value.Length - 1);
            } else {
                _text = value;
            }
            return _text;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            DragMove();
        }

        private void Window_Activated(object sender, EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e) {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            this.LoadTrackData(this._trackModel);
        }

        /// <summary>
        /// Returns "" when the folder dialog gives no directory. Otherwise the folder is named
        /// after the title, or the artist, or the album, or a new GUID when all are empty, with the
        /// name corrected by DirectoryNameValidater. An existing folder of that name gets a
        /// "-yyyyMMddHHmmss" timestamp suffix. The returned path is the "Artwork" subfolder inside
        /// it.
        /// </summary>
        private String GetExportPath() {
            String _path = "";
            String _directory = ToolsHelperView.folderDialog();
            if (!String.IsNullOrEmpty(_directory)) {
                //创建歌曲目录
                String _dictoryName = "";
                if (!String.IsNullOrEmpty(this.txtTitle.Text)) {
                    _dictoryName = this.txtTitle.Text;
                } else if (!String.IsNullOrEmpty(this.txtArtist.Text)) {
                    _dictoryName = this.txtArtist.Text;
                } else if (!String.IsNullOrEmpty(this.txtAlbum.Text)) {
                    _dictoryName = this.txtAlbum.Text;
                } else {
                    _dictoryName = Guid.NewGuid().ToString();
                }
                _dictoryName = DirectoryNameValidater.CorrectFileName(_dictoryName);

                _path = System.IO.Path.Combine(_directory, _dictoryName);
                if (System.IO.Directory.Exists(_path)) {
                    _dictoryName = _dictoryName + "-" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    _path = System.IO.Path.Combine(_directory, _dictoryName);
                }
                // Creates the song folder before the Artwork subfolder is added beneath it.
                System.IO.Directory.CreateDirectory(_path);

                //创建Artwork文件夹
                _path = System.IO.Path.Combine(_path, "Artwork");
                if (!System.IO.Directory.Exists(_path)) {
                    System.IO.Directory.CreateDirectory(_path);
                }
            }
            return _path;
        }

        /// <summary>
        /// Exports the artwork into the folder from GetExportPath. On iOS each listed artwork file
        /// that exists on the device is copied under its own file name, and missing paths are
        /// skipped. Other devices save the track's bitmap as a JPEG named after the corrected track
        /// name. Nothing happens without artwork or without a chosen folder.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            if (this._ipod.DeviceInfo.IsIosDevice) {
                var _listArtwork = this._trackModel.TrackItem.ArtworkList;
                if (_listArtwork != null && _listArtwork.Count > 0) {
                    String _savePath = this.GetExportPath();
                    if (!String.IsNullOrEmpty(_savePath)) {
                        try {
                            foreach (Entity.ArtworkEntity _art in _listArtwork) {
                                String _fileName = System.IO.Path.GetFileName(_art.FilePath);
                                if (!String.IsNullOrEmpty(_art.FilePath) && this._ipod.FileSystem.FileExists(_art.FilePath)) {
                                    String _filePath = System.IO.Path.Combine(_savePath, _fileName);
                                    this._ipod.FileSystem.CopyFileFromDevice(_art.FilePath, _filePath);
                                }
                            }
                            // The success message appears after the loop even if no file existed
                            // to copy.
                            String _tips = LanguageResManager.GetResourceValue("Common_id_30");
                            ToolsHelperView.OpenMessageWindow(_tips);
                        } catch (Exception ex) {
                            ToolsHelperView.OpenMessageWindow(ex.Message);
                        }
                    }
                }
            } else {
                var _bitmap = this._trackModel.TrackItem.ArtworkBitmap;
                if (_bitmap != null) {
                    String _savePath = this.GetExportPath();
                    if (!String.IsNullOrEmpty(_savePath)) {
                        try {
                            String _fileName = DirectoryNameValidater.CorrectFileName(this._trackModel.Name) + ".jpg";
                            String _savePathFile = System.IO.Path.Combine(_savePath, _fileName);
                            _bitmap.Save(_savePathFile, System.Drawing.Imaging.ImageFormat.Jpeg);

                            String _tips = LanguageResManager.GetResourceValue("Common_id_30");
                            ToolsHelperView.OpenMessageWindow(_tips);
                        } catch (Exception ex) {
                            ToolsHelperView.OpenMessageWindow(ex.Message);
                        }
                    }
                }
            }
        }
    }
}
