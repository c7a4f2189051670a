/*
 * Shows the progress of a background operation run by an AbstractProgress and lets the user answer
 * its questions. On Loaded the window subscribes to the progress object's events and starts it.
 * Each handler passes its work to the UI thread through Dispatcher.Invoke, where it updates the
 * bar, the two text lines or the OK/Cancel row, and imported files are added to the page passed
 * in. The SizeChanged handlers add up the parts' heights and resize the window. A completion can
 * close the window at once or start a timer that closes it after _closeTime; closing tells the
 * progress object to end. OK and Cancel set ThreadBreak and resume the worker thread that
 * OnConfirmMessage stored, so OnConfirmMessage must run before either button is clicked.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ralviTo.Classes;
using ralviTo.Classes.ProgressMessage;
using System.Threading;
using System.Windows.Threading;
using CalrivioPodLib.CommonEnum;
using ralviTo.Pager;
using ralviTo.Share;
using ToolsHelper.AppLoadImg;
using ConfirmButtonType = ToolsHelper.AppLoadImg.ConfirmButtonType;
using CalrivioPodLib.CPod;

namespace ralviTo.Dialog
{
    /// <summary>
    /// ProgressFrm.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressFrm : Window
    {
        private bool IsShowProgress = false;
        /// <summary>
        /// Source of every event this window shows; the parameterless constructor leaves it null,
        /// and then Window_Loaded subscribes nothing and starts nothing.
        /// </summary>
        private AbstractProgress _progress;
        /// <summary>
        /// Worker thread handed in by OnConfirmMessage; the OK and Cancel handlers check whether it
        /// is suspended and resume it.
        /// </summary>
        private Thread ThreadHandle;
        /// <summary>
        /// Page that receives imported files; OnFilesDictionary acts only when it is a
        /// FileSystemPage, AppDirectoryPage or StoragePage.
        /// </summary>
        private Page _PageObj;
        private bool _confirmResult;
        /// <summary>
        /// Set when closing begins so that file events arriving during shutdown no longer add
        /// entries to the page.
        /// </summary>
        private bool _closing = false;
        /// <summary>
        /// Last total content height worked out by the SizeChanged handlers and passed to
        /// ResizeWindow.
        /// </summary>
        private double ContentHeigth = 0.0;

        public bool ConfirmResult
        {
            get { return _confirmResult; }
            set { _confirmResult = value; }
        }
        /// <summary>
        /// Delay in milliseconds between a completion with closeFlag set and the automatic close;
        /// 1500 unless the four-argument constructor supplies another value.
        /// </summary>
        private double _closeTime = 1500;
        /// <summary>
        /// Created with the window, so its Tick runs on this window's dispatcher thread and OnTick
        /// may call Close directly.
        /// </summary>
        DispatcherTimer tm = new DispatcherTimer();
        public ProgressFrm()
        {
            InitializeComponent();
            SetButtonStyle();
        }

        public ProgressFrm(AbstractProgress Progress)
        {
            _progress = Progress;
            InitializeComponent();
            SetButtonStyle();
        }

        public ProgressFrm(AbstractProgress Progress, Page ImportPage)
        {
            InitializeComponent();
            _progress = Progress;
            _PageObj = ImportPage;
            SetButtonStyle();
        }

        public ProgressFrm(AbstractProgress Progress, Page ImportPage, double CloseTime)
        {
            InitializeComponent();
            _progress = Progress;
            _PageObj = ImportPage;
            _closeTime = CloseTime;
            SetButtonStyle();
        }

        /// <summary>
        /// Subscribing comes before startProgress so that no event raised as soon as the work
        /// begins is missed; the work therefore starts only once the window has loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonImage();
            StartImg instance = StartImg.getInstence();
            string icon = instance.GetLoadImg(LoadImg.Bg);
            Uri uri = new Uri(icon, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uri);
            if (_progress != null)
            {
                _progress.FileProgressEvent += OnProgressEvent;
                _progress.FileProgressMessageEvent += Importer_FileDescription;
                _progress.ProgressMessageEvent += OnMessage;
                _progress.Completed += OnMessageComplete;
                _progress.ProductLimitShowEvent += OnProductLimitShowEvent;
                _progress.FilesDictionaryEvent += OnFilesDictionary;
                _progress.startProgress();
            }
        }

        /// <summary>
        /// The import path has its backslashes turned into forward slashes before it reaches the
        /// page, e.g. "Music\a.mp3" becomes "Music/a.mp3"; models with a null or empty path are
        /// skipped, and nothing is added once _closing is set.
        /// </summary>
        private void OnFilesDictionary(FileSystemImportModel ImportModel)
        {
            if (ImportModel != null && _PageObj != null && !_closing)
            {
                if (_PageObj is FileSystemPage)
                {
                    FileSystemPage Page = _PageObj as FileSystemPage;
                    if (!string.IsNullOrEmpty(ImportModel.ImportPath))
                    {
                        Page.CreateFileToPanel(ImportModel.ImportName,ImportModel.Type, ImportModel.ImportPath.Replace("\\", "/"), ImportModel.ImportFileSize);
                    }
                }
                else if (_PageObj is AppDirectoryPage)
                {
                    AppDirectoryPage Page = _PageObj as AppDirectoryPage;
                    if (!string.IsNullOrEmpty(ImportModel.ImportPath))
                    {
                        Page.CreateFileToPanel(ImportModel.ImportName, ImportModel.Type, ImportModel.ImportPath.Replace("\\", "/"), ImportModel.ImportFileSize);
                    }
                }
                else if (_PageObj is StoragePage)
                {
                    StoragePage Page = _PageObj as StoragePage;
                    if (!string.IsNullOrEmpty(ImportModel.ImportPath))
                    {
                        Page.CreateFileToPanel(ImportModel.ImportName, ImportModel.Type, ImportModel.ImportPath.Replace("\\", "/"), ImportModel.ImportFileSize);
                    }
                }              
            }
        }

        /// <summary>
        /// Assigns the close button's image for each mouse state, as paths relative to this
        /// dialog's folder.
        /// </summary>
        private void SetButtonImage()
        {
            ImgClose.ShowDown = "../Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "../Resource/FrameImg/close.png";
        }

        /// <summary>
        /// Only singleProgressValue drives the bar: it is multiplied by 4 to get the fill width
        /// inside the 400-wide outer border, so 25 gives 100 px and 100 fills it; a negative value
        /// is clamped to 0.
        /// </summary>
        protected void OnProgressEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                if (MainProgress.Height != 25)
                {
                    MainProgress.Height = 25;
                    ContentPanel.Height = ContentPanel.ActualHeight + 25;
                }
                MainProgress.Visibility = Visibility.Visible;

                double progressValue = singleProgressValue * 4;
                // The inner fill starts hidden with zero height and is shown again whenever it is
                // hidden or has been cleared to zero height.
                if (FileProgress.Visibility == Visibility.Hidden || FileProgress.Height == 0)
                {
                    FileProgress.Visibility = Visibility.Visible;
                    FileProgress.Height = 25;
                }
                FileProgress.Width = progressValue < 0 ? 0 : progressValue;
            }), new object[] { });
        }
        /// <summary>
        /// Hides the bar by setting the heights to zero while leaving Visibility as it is; the
        /// height change raises MainProgress_SizeChanged, which shrinks the window.
        /// </summary>
        private void ClearProgress()
        {
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      MainProgress.Height = 0;
                                                      FileProgress.Height = 0;
                                                      FileProgress.Width = 0;
                                                  }), new object[] { });
        }

        /// <summary>
        /// Replaces the main status line with the message; the window grows or shrinks through
        /// ProgressDescribe_SizeChanged when the wrapped text changes height.
        /// </summary>
        protected void OnMessage(string Message)
        {          
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      ProgressDescribe.Text = Message;
                                                  }), new object[] { });
        }          

        /// <summary>
        /// Replaces the per-file line under the bar with the text the progress object sends for the
        /// current file.
        /// </summary>
        protected void Importer_FileDescription(string DescriptionTips)
        {       
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      FileDescription.Text = (DescriptionTips);
                                                  }), new object[] { });
        }

        /// <summary>
        /// 异常处理
        /// </summary>
        protected void OnMessageError( string EMessage, string ErrorMessage)
        {
            // Removes the bar and the status line and shows the error text in the file line, with
            // OK as the only button offered.
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      ClearProgress();
                                                      ProgressDescribe.Text = ("");
                                                      ProgressDescribe.Height = 0;
                                                      FileDescription.Text = (ErrorMessage);

                                                      ShowButton();
                                                  }), new object[] { });
        }

        /// <summary>
        /// Buttons in this window are hidden by giving them zero width and height instead of
        /// changing Visibility; this layout shows OK at 67x23 and collapses Cancel.
        /// </summary>
        private void ShowButton()
        {
            BtnOk.Width = 67;
            BtnOk.Height = 23;
            BtnCancel.Width = 0;
            BtnCancel.Height = 0;
        }

        /// <summary>
        /// Removes the bar, the button row and the file text, then shows Message if there is one; a
        /// window Tag holding boolean true closes the window at once after a non-empty message, and
        /// closeFlag starts the delayed close.
        /// </summary>
        protected void OnMessageComplete(bool closeFlag, string Message)
        {
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      ClearProgress();
                                                      BtnContent.Height = 0;
                                                      FileDescription.Text = ("");
                                                      if( !string.IsNullOrEmpty(Message) )
                                                      {
                                                          ProgressDescribe.Text = (Message);
                                                          if(Tag != null && Tag is bool && (bool) Tag )
                                                          {
                                                              Close();
                                                          }
                                                      }
                                                  if (closeFlag)
                                                      {
                                                          tm.Tick += OnTick;
                                                          tm.Interval = TimeSpan.FromMilliseconds(_closeTime);
                                                          tm.Start();
                                                      }
                                                  }), new object[] { });
        }

        /// <summary>
        /// The timer is stopped before Close so the close happens once per start rather than on
        /// every interval.
        /// </summary>
        void OnTick(object sender, EventArgs e)
        {
            tm.Stop();
            Close();
        }

        /// <summary>
        /// "Information" opens a modal Information dialog for the given device, and the progress
        /// event waits inside Dispatcher.Invoke until the user closes it; "Upgrade" and any other
        /// value do nothing.
        /// </summary>
        protected void OnProductLimitShowEvent(CIPod cipod,string shareDialog)
        {
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      switch (shareDialog)
                                                          {
                                                              case "Information":
                                                                  var information = new Information(cipod);
                                                                  information.ShowDialog();
                                                                  break;
                                                              case "Upgrade":                                            
                                                                  break;
                                                          }
                                                  }), new object[] { });
        }

        /// <summary>
        /// Called on the worker's side: the thread is stored first so the buttons can resume it,
        /// then one of three button layouts is chosen, and reverseFlag is kept in BtnOk.Tag for the
        /// OK handler to read; each Invoke blocks until the UI thread has applied it.
        /// </summary>
        protected void OnConfirmMessage(string Message, ConfirmButtonType ButtonType, bool reverseFlag, Thread thread)
        {
            ThreadHandle = thread;
            if (ButtonType == ConfirmButtonType.NONE)
            {
                this.Dispatcher.Invoke(new Action(delegate
                                                      {
                                                          BtnOk.Width = 0;
                                                          BtnCancel.Width = 0;
                                                          BtnOk.Height = 0;
                                                          BtnCancel.Height = 0;
                                                          BtnOk.Tag = reverseFlag;
                                                      }), new object[] { });
            }
            else if (ButtonType == ConfirmButtonType.OKONLY)
            {
                this.Dispatcher.Invoke(new Action(delegate
                                                      {
                                                          BtnOk.Width = 67;
                                                          BtnOk.Height = 23;
                                                          BtnCancel.Width = 0;
                                                          BtnCancel.Height = 0;
                                                          BtnOk.Tag = reverseFlag;
                                                      }), new object[] { });
            }
            else if (ButtonType == ConfirmButtonType.OKCANCEL)
            {
                this.Dispatcher.Invoke(new Action(delegate
                                                      {
                                                          BtnOk.Width = 67;
                                                          BtnOk.Height = 23;
                                                          BtnCancel.Width = 67;
                                                          BtnCancel.Height = 23;
                                                          BtnOk.Tag = reverseFlag;
                                                      }), new object[] { });
            }          
            // The bar is removed before the question is shown, and the file line is collapsed to
            // zero height while the button row is opened to 32 so the chosen buttons become
            // visible.
            ClearProgress();
            this.Dispatcher.Invoke(new Action(delegate
                                                  {
                                                      ProgressDescribe.Text = (Message);
                                                      FileDescription.Text = (""); //清空上次消息
                                                      FileDescription.Height = 0;
                                                      BtnContent.Height = 32;

                                                  }), new object[] { });
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Object obj = e.OriginalSource;
            if (obj.GetType().Name == "WrapPanel")//屏蔽Button鼠标拖动
            {
                WrapPanel btn = (WrapPanel) obj;
                if (btn.Name == "WinTop")
                {
                    this.DragMove();
                }
            }
        }

        /// <summary>
        /// Closing raises Window_Closing, which ends the progress work.
        /// </summary>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every height handler sums the status line, bar, file line and button row plus 10 of
        /// padding, taking the changed element's height from the event args and the others from
        /// ActualHeight; e.g. 20 + 25 + 18 + 32 + 10 gives 105, and ResizeWindow then makes the
        /// window 105 + 30 + 20 = 155 high.
        /// </summary>
        private void ProgressDescribe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContentHeigth = e.NewSize.Height + MainProgress.ActualHeight + FileDescription.ActualHeight +
                            BtnContent.ActualHeight + 10;
            TipsPanel.Height = e.NewSize.Height + MainProgress.ActualHeight + FileDescription.ActualHeight + 10;
            ResizeWindow(ContentHeigth);
        }

        private void MainProgress_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContentHeigth = ProgressDescribe.ActualHeight + e.NewSize.Height + FileDescription.ActualHeight +
                            BtnContent.ActualHeight + 10;
            TipsPanel.Height = ProgressDescribe.ActualHeight + e.NewSize.Height + FileDescription.ActualHeight + 10;
            ResizeWindow(ContentHeigth);
        }

        private void FileDescription_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContentHeigth = ProgressDescribe.ActualHeight + MainProgress.ActualHeight + e.NewSize.Height +
                            BtnContent.ActualHeight + 10;
            TipsPanel.Height = ProgressDescribe.ActualHeight + MainProgress.ActualHeight + e.NewSize.Height + 10;
            ResizeWindow(ContentHeigth);
        }

        /// <summary>
        /// Uses a fixed 32 for the button row whatever its actual height, and leaves TipsPanel's
        /// height as it is.
        /// </summary>
        private void BtnContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContentHeigth = ProgressDescribe.ActualHeight + MainProgress.ActualHeight + FileDescription.ActualHeight
                            + 32 + 10;
            ResizeWindow(ContentHeigth);
        }

        /// <summary>
        /// Window and outer border heights are the content plus the title bar plus 20; Top is set
        /// to 256 on every resize, which replaces the vertical position CenterScreen gave at
        /// startup.
        /// </summary>
        private void ResizeWindow(double ContentHeight)
        {
            this.ContentPanel.Height = ContentHeight;
            MainBorder.Height = TopBorder.ActualHeight + ContentHeight + 20;
            this.Height = ContentHeight + TopBorder.ActualHeight + 20;
            Top = 256;
        }

        /// <summary>
        /// _closing is set before the progress object is told to end, so events it raises while
        /// stopping skip the page updates.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _closing = true;
            if (_progress != null)
            {
                _progress.WindowCloseToEndSync();
            }
        }

        /// <summary>
        /// A Tag of false lets the work go on (ThreadBreak false) and true stops it; the worker is
        /// then resumed only if it is suspended at that moment.
        /// </summary>
        private void ImgUpdate_MouseLeftButtonOk(object sender, MouseButtonEventArgs e)
        {
            if ((bool) BtnOk.Tag == false)
            {
                _progress.ThreadBreak = false;
            }
            else
            {
                _progress.ThreadBreak = true;
            }
            if ((ThreadHandle.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
            {
                ThreadHandle.Resume();
            }
        }

        /// <summary>
        /// Cancel always asks the work to stop and then wakes the worker if it is suspended, so it
        /// can notice ThreadBreak.
        /// </summary>
        private void MyBorder_MouseLeftButtonCancel(object sender, MouseButtonEventArgs e)
        {
            _progress.ThreadBreak = true;
            if ((ThreadHandle.ThreadState & ThreadState.Suspended) == ThreadState.Suspended)
                {
                    ThreadHandle.Resume();
                }
        }

        /// <summary>
        /// Gives BtnOk a vertical two-colour gradient for each mouse state and a solid border
        /// colour, and sets IsDefaultStyle to false; BtnCancel keeps whatever style MyBorder has by
        /// default.
        /// </summary>
        private void SetButtonStyle()
        {
            Control.BorderStyle style = new Control.BorderStyle(true);
            style.BorderDown = new LinearGradientBrush(Color.FromRgb(43, 93, 181), Color.FromRgb(83, 180, 245),
                                                       new Point(0.5, 0),
                                                       new Point(0.5, 1));
            style.BorderMove = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213),
                                                       new Point(0.5, 0),
                                                       new Point(0.5, 1));
            style.BorderUp = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213),
                                                     new Point(0.5, 0),
                                                     new Point(0.5, 1));
            style.BorderLeave = new LinearGradientBrush(Color.FromRgb(83, 180, 245), Color.FromRgb(43, 93, 181),
                                                        new Point(0.5, 0),
                                                        new Point(0.5, 1));
            style.BorderBrushStyle = new SolidColorBrush(Color.FromRgb(47, 103, 189));
            this.BtnOk._borderStyle = style;
            this.BtnOk.IsDefaultStyle = false;
        }

        /// <summary>
        /// Lets the user drag the borderless window by its title bar; DragMove needs the left
        /// button held down, which is true inside this handler.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
