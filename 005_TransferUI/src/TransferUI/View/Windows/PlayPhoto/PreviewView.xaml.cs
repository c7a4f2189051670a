/*
 * Shows one photo from a list full-screen, reading the file from the device file system behind
 * _ipod, and lets the user pan, zoom, rotate and step to the previous or next photo.
 * LoadPhotoOrgImg opens the file on a worker thread and hands the stream to the UI dispatcher,
 * where ReadIosOriginalImage decodes it. A version counter makes results from superseded loads be
 * dropped. Pan, wheel and button zoom all edit one shared TransformGroup resource,
 * "ImageTransformResource", whose child 0 the code treats as a ScaleTransform and child 1 as a
 * TranslateTransform. Rotation redraws from the decoded bitmap that ReadIosOriginalImage keeps in
 * originalImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.IO;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Documents;
using ToolsHelper.SysLog;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Utilities;
using System.Drawing;
using TransferUI.Controls;
using Point = System.Windows.Point;

namespace TransferUI.View.Windows.PlayPhoto
{
    /// <summary>
    /// PreviewView.xaml 的交互逻辑
    /// </summary>
    public partial class PreviewView : Window
    {
        /// <summary>
        /// Copies of the current ScaleTransform values that the zoom and shrink buttons step from;
        /// the wheel, MinPictureArea and the button handlers write them back, but
        /// ScaleTranslateImage does not.
        /// </summary>
        private double scalex = 1;
        private double scaley = 1;

        #region 全局变量

        /// <summary>
        /// Set on left press and cleared on release over MasterImage; MasterImage_MouseMove pans
        /// only while it is true.
        /// </summary>
        private bool m_IsMouseLeftButtonDown;
        /// <summary>
        /// Last pointer position relative to the dragged control; each move adds only the distance
        /// from this point, then replaces it.
        /// </summary>
        private Point m_PreviousMousePoint;
        private CalrivioPodLib.IPod _ipod;
        private int _currImgIndex = 0;
        /// <summary>
        /// Current rotation in degrees, kept to 0, 90, 180 or 270 by the rotate buttons and reset
        /// to 0 on every load.
        /// </summary>
        private int LeftAngle = 0;
        /// <summary>
        /// Bumped by each load; the dispatcher callback compares its captured copy with this and
        /// returns if a newer load has started, so fast prev/next clicks never show an older photo
        /// last.
        /// </summary>
        private int _loadVersion = 0;
        /// <summary>
        /// Decoded GDI+ bitmap of the shown photo and the source for every rotation;
        /// ReadIosOriginalImage disposes it before decoding the next photo.
        /// </summary>
        private System.Drawing.Image originalImage = null;
        /// <summary>
        /// Result of the last rotation, disposed before the next rotation replaces it.
        /// </summary>
        private System.Drawing.Bitmap revolveimg;
        public List<PhotoItemViewModel> PhotoList
        {
            get { return _photoList; }
            set { _photoList = value; }
        }
        /// <summary>
        /// Placeholder shown when the photo file is not found on the device.
        /// </summary>
        private BitmapImage CoverBitmapImg;
        /// <summary>
        /// Display mode chosen by the toolbar buttons; SetImageSizeAndArea lays out each newly
        /// loaded image by it.
        /// </summary>
        private PictureShowType _prictureType = PictureShowType.Default;
        #endregion
        private PhotoItemViewModel _currPhoto;
        private List<PhotoItemViewModel> _photoList;

        #region 预览界面初始化
        public PreviewView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The fields are set before InitializeComponent, and SetWindowSize runs after it because
        /// it touches the named elements perViewer and MasterImage. Window_Loaded reads _currPhoto
        /// and _photoList, which the parameterless constructor leaves unset.
        /// </summary>
        public PreviewView(PhotoItemViewModel photoItem, List<PhotoItemViewModel> photoItems, CalrivioPodLib.IPod ipod)
        {
            _currPhoto = photoItem;
            _photoList = photoItems;
            _ipod = ipod;
            InitializeComponent();

            SetWindowSize();
            //初始默认设置图片
            CoverBitmapImg = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/default.png"));
        }
        #endregion

        private void MasterImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContentControl rect = sender as ContentControl;
            if (rect == null)
                return;

            // Capture taken on press is released here, so the control stops getting mouse events
            // when the pointer is outside it.
            rect.ReleaseMouseCapture();

            m_IsMouseLeftButtonDown = false;
        }

        private void MasterImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContentControl rect = sender as ContentControl;
            if (rect == null)
                return;

            // Capturing the mouse keeps move and release events coming to this control even when a
            // fast drag leaves its bounds.
            rect.CaptureMouse();

            m_IsMouseLeftButtonDown = true;

            m_PreviousMousePoint = e.GetPosition(rect);
        }

        private void MasterImage_MouseMove(object sender, MouseEventArgs e)
        {
            ContentControl rect = sender as ContentControl;
            if (rect == null)
                return;

            if (m_IsMouseLeftButtonDown)
                DoImageMove(rect, e);
        }

        /// <summary>
        /// Pans by the pointer's change since the last event. For example, previous (100,50) and
        /// current (110,45) move the image by +10 in X and -5 in Y. The pressed-button check stops
        /// panning if the release was never seen.
        /// </summary>
        private void DoImageMove(ContentControl rectangle, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            TranslateTransform trans = tg.Children[1] as TranslateTransform;

            // Determine the shape's new coordinates.
            Point p = e.GetPosition(rectangle);

            trans.X += (p.X - m_PreviousMousePoint.X);
            trans.Y += (p.Y - m_PreviousMousePoint.Y);

            m_PreviousMousePoint = p;
        }

        /// <summary>
        /// Zooms about the pointer. p is the point of the untransformed image under the cursor,
        /// taken through the inverse transform. After the scale changes, the translation is set so
        /// that p*scale + translate equals the cursor position again. A wheel delta of 120 changes
        /// the scale by 0.12, with a floor of 0.2 (tested on ScaleX only) and no ceiling. Example:
        /// scale 1, no translation, cursor (200,100), delta 120 gives scale 1.12 and translation
        /// (-24,-12).
        /// </summary>
        private void MasterImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ContentControl rect = sender as ContentControl;
            TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;

            // Inverse is null when the transform cannot be inverted, for example at scale 0, and
            // then the wheel does nothing.
            if (tg.Inverse != null)
            {
                Point masterPoint = new Point();
                Point p = new Point();
                masterPoint = e.GetPosition(rect);
                p = tg.Inverse.Transform(masterPoint);

                ScaleTransform scaleTransform = tg.Children[0] as ScaleTransform;
                TranslateTransform translateTransform = tg.Children[1] as TranslateTransform;

                double perscale = e.Delta * 0.001;
                if (scaleTransform.ScaleX + perscale < 0.2)
                {
                    scaleTransform.ScaleX = 0.2;
                    scalex = scaleTransform.ScaleX;
                    scaleTransform.ScaleY = 0.2;
                    scaley = scaleTransform.ScaleY;
                }
                else
                {
                    scaleTransform.ScaleX = scaleTransform.ScaleX + e.Delta * 0.001;
                    scalex = scaleTransform.ScaleX;
                    scaleTransform.ScaleY = scaleTransform.ScaleY + e.Delta * 0.001;
                    scaley = scaleTransform.ScaleY;
                }

                translateTransform.Y = -1 * ((p.Y * scaleTransform.ScaleY) - masterPoint.Y);
                translateTransform.X = -1 * ((p.X * scaleTransform.ScaleX) - masterPoint.X);


            }

        }
        #region 左右滑动
        /// <summary>
        /// Finds the photo's position by PhotoID with a linear scan; when no ID matches,
        /// _currImgIndex keeps its old value.
        /// </summary>
        public void UpdateCurrImgIndex(PhotoItemViewModel photovm)
        {
            if ((PhotoList == null) || (PhotoList.Count() <= 0) ||
                (photovm == null))
            {
                return;
            }
            int i = 0; 
            foreach (PhotoItemViewModel _p in PhotoList)
            {
                if (_p.PhotoID == photovm.PhotoID)
                {
                    _currImgIndex = i;
                    break;
                }
                i++;
            }
        }
        /// <summary>
        /// 上一张图片
        /// </summary>
        public void PrePhotosImage()
        {
            // Steps back one photo and loads it. At the first photo nothing loads and only the
            // previous button is disabled, so the buttons change state only when a step is
            // attempted.
            int _currIndex = _currImgIndex - 1;
            if (_currIndex >= 0)
            {
                _currImgIndex = _currIndex;
                _currPhoto = _photoList[_currIndex];
                LoadPhotoOrgImg(_currPhoto.FilePath);
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
            }
            else
            {
                perBtn.IsEnabled = false;
                nextBtn.IsEnabled = true;
            }
        }

        /// <summary>
        /// 下一张图片
        /// </summary>
        public void NextPhotosImage()
        {
            // Mirror of PrePhotosImage: at the last photo nothing loads and the next button is
            // disabled.
            int _currIndex = _currImgIndex + 1;
            if (_currIndex < _photoList.Count)
            {
                _currImgIndex = _currIndex;
                _currPhoto = _photoList[_currIndex];
                LoadPhotoOrgImg(_currPhoto.FilePath);
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = true;
            }
            else
            {
                perBtn.IsEnabled = true;
                nextBtn.IsEnabled = false;
            }
        }
        #endregion
        #region 品牌初始化

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 原封面载录完成
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // FindIndex returns -1 when the photo is not in the list; a later next step then loads
            // index 0.
            _currImgIndex = _photoList.FindIndex(p => p.PhotoID == _currPhoto.PhotoID);
            LoadPhotoOrgImg(_currPhoto.FilePath);
        }
        /// <summary>
        /// 加载高清原图
        /// </summary>
        private void LoadPhotoOrgImg(string PhotoPath)
        {
            // Shows the loading border, resets rotation and claims a new load version before the
            // worker starts. The worker thread checks for and opens the file; decoding and all UI
            // updates run inside Dispatcher.Invoke on the UI thread. A missing file shows
            // CoverBitmapImg instead.
            LoadBorder.Visibility = Visibility.Visible;
            LeftAngle = 0;
            int loadVersion = ++_loadVersion;
            Thread thread = new Thread(() =>
            {
                if (_ipod.FileSystem.FileExists(PhotoPath))
                {
                    using (Stream fs = _ipod.FileSystem.OpenFile(PhotoPath, FileAccess.ReadWrite))
                    {
                        if (fs != null)
                        {
                            try
                            {
                                Dispatcher display = Application.Current.Dispatcher;
                                // Invoke is synchronous, so the worker waits here and the using
                                // block keeps fs open until the UI callback has read it.
                                display.Invoke(new Action(() =>
                                {
                                    // A newer load has started; returning leaves LoadBorder for
                                    // that load's callback to hide.
                                    if (loadVersion != _loadVersion) return;
                                    ImageSource imgSrc = ReadIosOriginalImage(fs);
                                    if (imgSrc != null)
                                    {
                                        // Layout is reset for the new image before its brush is
                                        // set, so the old photo's zoom and pan do not carry over.
                                        SetImageSizeAndArea(true);
                                        ImageBrush imageBrush = new ImageBrush(imgSrc);
                                        imageBrush.Stretch = Stretch.Uniform;
                                        previewImage.Background = imageBrush;
                                    }
                                    LoadBorder.Visibility = Visibility.Collapsed;
                                }));
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }
                        }
                        fs.Close();
                    }
                }
                else
                {
                    Dispatcher display = Application.Current.Dispatcher;
                    display.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (loadVersion != _loadVersion) return;
                            if (CoverBitmapImg != null)
                            {
                                SetImageSizeAndArea(true);

                                ImageBrush imageBrush = new ImageBrush(CoverBitmapImg);
                                imageBrush.Stretch = Stretch.Uniform;
                                previewImage.Background = imageBrush;
                            }
                            LoadBorder.Visibility = Visibility.Collapsed;
                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }

                    }));
                }
            });
            thread.Start();

        }
        /// <summary>
        /// 读取IOS高清图片，并显示(布局文件)
        /// </summary>
        /// <param name="fs"></param>
        public ImageSource ReadIosOriginalImage(Stream fs)
        {
            // Copies the whole stream into a MemoryStream in fixed-size blocks, closes the source,
            // and decodes with System.Drawing.Bitmap. It then converts a second Bitmap to a WPF
            // ImageSource through ImageHelper. Returns null if reading throws, the stream is
            // empty, or decoding fails. As a side effect it replaces originalImage, which later
            // rotations use; after a failed decode originalImage is null and rotation does
            // nothing.
            ImageSource ret_imgSrc = null;
            int blockLen = 3670182;
            MemoryStream mstream = new MemoryStream();
            try
            {
                while (fs.Position != fs.Length)
                {

                    byte[] buff = new byte[blockLen];
                    int readLen = fs.Read(buff, 0, buff.Length);
                    // Stops if the stream reports more length than it actually delivers, which
                    // would otherwise loop forever.
                    if (readLen <= 0)
                    {
                        break;
                    }
                    fs.Seek((int)fs.Position, SeekOrigin.Begin);
                    mstream.Write(buff, 0, readLen);
                    mstream.Seek((int)mstream.Position, SeekOrigin.Begin);
                    buff = null;
                }

                fs.Close();

            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                // A null mstream marks the read as failed for the check below.
                mstream = null;
            }
            if (mstream != null && mstream.Length > 0)
            {
                //更换图片时，需要释放掉内存资源
                if (originalImage != null)
                {
                    originalImage.Dispose();
                    originalImage = null;
                }
                Bitmap tiff_img = null;
                try
                {
                    //创建第1个原始图片
                    originalImage = new Bitmap(mstream);
                    //克隆第2个图片对象，以免图片 的 gdi所关联内存被释放
                    tiff_img = new Bitmap(originalImage);
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    originalImage = null;
                    tiff_img = null;
                }
                if (tiff_img != null)
                {
                    ret_imgSrc = ImageHelper.ConvertBitmapToBitmapSource(tiff_img);
                }
            }
            else
            {
                ret_imgSrc = null;
            }
            return ret_imgSrc;
        }
        #endregion
        #region 旋转角度

        /// <summary>
        /// 旋转的共用方法
        /// </summary>
        /// <param name="Angle"></param>
        /// <returns></returns>
        private bool CommonRevolveMethod(int Angle)
        {
            // Rotates from originalImage every time, so Angle is absolute to the decoded photo and
            // repeated turns do not stack up resampling. With no decoded image (placeholder shown
            // or decode failed) it changes nothing and returns true; it returns false only when an
            // exception occurs. The current zoom and pan are kept.
            bool success = true;
            if (originalImage != null)
            {
                if (revolveimg != null)
                {
                    revolveimg.Dispose();
                    revolveimg = null;
                }
                try
                {
                    revolveimg = ImageHelper.RotateImage(originalImage, Angle);
                    if (revolveimg != null)
                    {
                        ImageSource imgsrc = ImageHelper.TransFormBitmapSourceNoDispose(revolveimg);
                        ImageBrush imageBrush = new ImageBrush(imgsrc);
                        imageBrush.Stretch = Stretch.Uniform;
                        this.previewImage.Background = imageBrush;
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return success;
        }
        #endregion

        /// <summary>
        /// Sizes the window to the primary screen's working area from WinForms SystemInformation;
        /// the viewer and image widths follow the window width.
        /// </summary>
        private void SetWindowSize()
        {
            try
            {
                this.Height = System.Windows.Forms.SystemInformation.WorkingArea.Height;
                this.Width = System.Windows.Forms.SystemInformation.WorkingArea.Width;
                perViewer.Width = this.Width;
                MasterImage.Width = this.Width;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 设置图片大小和显示区域
        /// </summary>
        private void SetImageSizeAndArea(bool IsInit)
        {
            // Chooses the layout by _prictureType. Scale 1 with no translation shows the whole
            // photo fitted, because the brush uses Stretch.Uniform. Default uses MinPictureArea
            // when the photo's original height is below the viewer height and the fitted view
            // otherwise. OriginalSize always uses MinPictureArea, and SuitWindow always uses the
            // fitted view. If the transform cannot be inverted or there is no current photo, it
            // only logs.
            TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            if (tg.Inverse != null && _currPhoto != null)
            {
                double perviewheight = perViewer.ActualHeight;
                if (_prictureType == PictureShowType.Default)
                {
                    if (_currPhoto.OriginalHeigth < perviewheight)
                    {
                        MinPictureArea(tg, perviewheight);
                    }
                    else
                    {
                        //如果图片原始大小超过预览界面大小，平移值重设0且比例为1，显示图片原始大小；
                        ScaleTranslateImage(1, 0, 0);
                    }
                }
                else if (_prictureType == PictureShowType.OriginalSize)
                {
                    MinPictureArea(tg, perviewheight);
                }
                else if (_prictureType == PictureShowType.SuitWindow)
                {
                    ScaleTranslateImage(1, 0, 0);
                }
            }
            else
            {
                LogMessager.WriteInfo("Current Show Image ViewModel Is Null! Code Method Name:SyncPhotoUI.View.PhotosView.MinPictureArea.");
            }
        }
        #region 缩放
        /// <summary>
        /// 图像按原始比例放大
        /// </summary>
        /// <param name="group"></param>
        private void ScaloriginalSize(TransformGroup group)
        {
            ContentControl panelRect = MasterImage;

            ScaleTranslateImage(1, 0, 0);

            TranslateTransform transTrans = group.Children[1] as TranslateTransform;
            Point masterPoint = new Point(panelRect.ActualWidth / 2, panelRect.ActualHeight / 2);
            Point p = group.Inverse.Transform(masterPoint);
            double new_scalevalue = (_currPhoto.OriginalWidth / 120d) * 0.12 + 1;
            ScaleTransform scaleTrans = group.Children[0] as ScaleTransform;
            scaleTrans.ScaleX = new_scalevalue;
            scalex = scaleTrans.ScaleX;
            scaleTrans.ScaleY = new_scalevalue;
            scaley = scaleTrans.ScaleY;
            transTrans.X = -1 * ((p.X * scaleTrans.ScaleX) - masterPoint.X);
            transTrans.Y = -1 * ((p.Y * scaleTrans.ScaleY) - masterPoint.Y);
        }
        /// <summary>
        /// 缩小图片至固定界面比例
        /// </summary>
        private void MinPictureArea(TransformGroup group, double perviewH)
        {
            // Scales the fitted image so it shows at its original pixel height, assuming the
            // uniformly stretched image fills the viewer height. Example: original 300 in a
            // 600-high viewer gives scale 0.5. With viewer width 1000, X = 500 - 250 = 250 and Y =
            // 300 - 150 = 150, which centers the image.
            double originalheight = 0;
            if (_currPhoto != null)
            {
                originalheight = _currPhoto.OriginalHeigth;
            }
            else
            {
                originalheight = 124;
            }

            // A zero height would give scale 0, which makes the transform non-invertible and would
            // block every later zoom, so the fitted view is used instead.
            if (originalheight == 0)
            {
                ScaleTranslateImage(1, 0, 0);
                return;
            }
            // Rounded to two decimals, so the vertical centering below, which uses the unrounded
            // height, can be off by a little.
            double scalevalue = Math.Round(originalheight / perviewH, 2);
            ScaleTransform scaleTrans = group.Children[0] as ScaleTransform;
            scaleTrans.ScaleX = scalevalue;
            scaleTrans.ScaleY = scalevalue;
            scalex = scaleTrans.ScaleX;
            scaley = scaleTrans.ScaleY;
            TranslateTransform transTrans = group.Children[1] as TranslateTransform;
            transTrans.X = (perViewer.ActualWidth / 2) - ((perViewer.ActualWidth * scalex) / 2);
            transTrans.Y = (perViewer.ActualHeight / 2) - (originalheight / 2);
        }
        /// <summary>
        /// 放到原始大小
        /// </summary>
        private void originalImg_Click(object sender, RoutedEventArgs e)
        {
            if (_currPhoto == null) return;
            // Sets the mode first, because SetImageSizeAndArea reads it.
            _prictureType = PictureShowType.OriginalSize;
            SetImageSizeAndArea(false);
        }
        /// <summary>
        /// 适应窗口
        /// </summary>
        private void suitWindowImg_Click(object sender, RoutedEventArgs e)
        {
            // Shows the fitted view and resets the mirrored scale, since ScaleTranslateImage does
            // not update it.
            _prictureType = PictureShowType.SuitWindow;
            ScaleTranslateImage(1, 0, 0);
            scalex = 1;
            scaley = 1;
        }
        /// <summary>
        /// 放大
        /// </summary>
        private void zoomBtn_Click(object sender, RoutedEventArgs e)
        {
            // Finds the image point under the panel center before resetting the transform. It then
            // applies scalex + 0.1 with a translation that keeps that point at the center, and
            // sets no upper limit. Example: scale 1, center (500,300) gives scale 1.1 and
            // translation (-50,-30).
            TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
            ContentControl panelRect = MasterImage;
            Point masterPoint = new Point(panelRect.ActualWidth / 2, panelRect.ActualHeight / 2);
            Point p = tg.Inverse.Transform(masterPoint);

            ScaleTranslateImage(1, 0, 0);
            scalex += 0.1;
            scaley += 0.1;
            double Tx = -1 * ((p.X * scalex) - masterPoint.X);
            double Ty = -1 * ((p.Y * scaley) - masterPoint.Y);
            ScaleTranslateImage(scalex, Tx, Ty);


        }
        /// <summary>
        /// 缩小
        /// </summary>
        private void narrowBtn_Click(object sender, RoutedEventArgs e)
        {
            // Shrinks by 0.1 about the panel center with a floor of 0.2. Example: 0.25 - 0.1 =
            // 0.15 is below the floor, so the scale becomes 0.2; at 0.2 the outer check makes
            // further clicks do nothing.
            if (scalex > 0.2 && scaley > 0.2)
            {
                TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;
                if (tg != null && tg.Inverse != null)
                {
                    ContentControl panelRect = MasterImage;
                    Point masterPoint = new Point(panelRect.ActualWidth / 2, panelRect.ActualHeight / 2);
                    Point p = tg.Inverse.Transform(masterPoint);

                    ScaleTransform scaleTransform = tg.Children[0] as ScaleTransform;
                    if (scaleTransform.ScaleX - 0.1 < 0.2)
                    {
                        scalex = 0.2;
                        scaley = 0.2;
                        scaleTransform.ScaleX = scalex;
                        scaleTransform.ScaleY = scaley;
                    }
                    else
                    {
                        scalex -= 0.1;
                        scaley -= 0.1;
                        scaleTransform.ScaleX = scalex;
                        scaleTransform.ScaleY = scaley;
                    }

                    TranslateTransform translateTransform = tg.Children[1] as TranslateTransform;
                    translateTransform.X = -1 * ((p.X * scaleTransform.ScaleX) - masterPoint.X);
                    translateTransform.Y = -1 * ((p.Y * scaleTransform.ScaleY) - masterPoint.Y);


                }
            }
        }
        /// <summary>
        /// 设置缩放值和平移值
        /// </summary>
        /// <param name="scanleValue"></param>
        /// <param name="transx"></param>
        /// <param name="transy"></param>
        private void ScaleTranslateImage(double scanleValue, double transx, double transy)
        {
            // Sets a uniform scale and a translation together without touching scalex/scaley, so
            // callers must keep those in step. It does nothing when the transform cannot be
            // inverted.
            TransformGroup tg = MainGrid.FindResource("ImageTransformResource") as TransformGroup;

            if (tg != null && tg.Inverse != null)
            {
                ScaleTransform scaleTransform = tg.Children[0] as ScaleTransform;
                scaleTransform.ScaleX = scanleValue;
                scaleTransform.ScaleY = scanleValue;
                TranslateTransform translateTransform = tg.Children[1] as TranslateTransform;
                translateTransform.X = transx;
                translateTransform.Y = transy;
            }
        }

        #endregion
        /// <summary>
        /// 图片左旋转
        /// </summary>
        private void leftwhirlBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cycles 0 → 90 → 180 → 270 → 0.
            if (LeftAngle < 270)
            {
                LeftAngle += 90;
            }
            else
            {
                LeftAngle = 0;
            }
            CommonRevolveMethod(LeftAngle);
        }
        /// <summary>
        /// 图片右旋转
        /// </summary>
        private void rightwhirlBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cycles 0 → 270 → 180 → 90 → 0; it shares LeftAngle with the left button, so one turn
            // each way returns to the start.
            if (LeftAngle == 0)
            {
                LeftAngle = 270;
            }
            else
            {
                LeftAngle -= 90;
            }
            CommonRevolveMethod(LeftAngle);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // PhotoList is the caller's own list object, so Clear empties it for the caller as
            // well.
            PhotoList.Clear();
            _currPhoto = null;
            GC.Collect();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marks every key-down as handled so no control in the window acts on it; keys act
            // only on key-up below.
            e.Handled = true;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Left and Right step through the photos and Escape closes; every key is marked
            // handled.
            if (e.Key == Key.Left)
            {
                PrePhotosImage();
            }
            else if (e.Key == Key.Right)
            {
                NextPhotosImage();
            }
            else if (e.Key == Key.Escape)
            {
                this.Close();
            }
            e.Handled = true;
        }

        private void perBtn_Click(object sender, RoutedEventArgs e)
        {
            PrePhotosImage();
        }

        private void nextBtn_Click(object sender, RoutedEventArgs e)
        {
            NextPhotosImage();
        }
    }
}
