/*
 * A modal progress window that drives one AbstractProgress job and mirrors its events on screen.
 * Window_Loaded subscribes to every event and starts the job, then runs a one-second timer for
 * elapsed time. Worker callbacks reach the controls through Dispatcher.Invoke, so each worker
 * waits until its UI update is done. Three flags are shared between the timer and the callbacks:
 * the timer allows one remaining-time update per tick, the first progress callback ends the
 * "Analyzing" animation, and completion stops the timer. Cancelling suspends the job's thread
 * while it is cancelled, and _isClose records whether completion should end the dialog.
 */
using ralviTo.Classes;
using ralviTo.Classes.ResManager;
using ralviTo.Control;
using ralviTo.Share;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ralviTo.Dialog
{
    public partial class ProgressInfoFrm : Window
    {
        /// <summary>
        /// Job whose events drive this window; only the constructor that takes a progress object
        /// sets it.
        /// </summary>
        private Classes.ProgressMessage.AbstractProgress _progress;
        private System.Threading.Thread ThreadHandle;
        /// <summary>
        /// Set once the user confirms cancel, so a later completion marks the window for closing.
        /// </summary>
        private bool isCancel;
        /// <summary>
        /// Set by every timer tick and cleared after a progress callback writes the remaining time,
        /// so that label changes at most once per second even when callbacks arrive faster.
        /// </summary>
        bool _isupdateTime = false;
        /// <summary>
        /// Set by the first progress callback; after that the timer stops writing the "Analyzing"
        /// animation.
        /// </summary>
        bool _isSurplusTimeTxt = false;
        /// <summary>
        /// Set by OnMessageComplete; Window_Loaded checks it so the timer is not left running after
        /// a job that finished during startProgress.
        /// </summary>
        bool _isComplate = false;
        /// <summary>
        /// Public result: true when completion carries closeFlag, follows a confirmed cancel, or
        /// has a message while Tag is true.
        /// </summary>
        public bool _isClose = false;

        public ProgressInfoFrm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only stores the job; events are not subscribed until the window has loaded and its
        /// controls exist.
        /// </summary>
        public ProgressInfoFrm(Classes.ProgressMessage.AbstractProgress Progress)
        {
            _progress = Progress;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetButtonImage();
            //ShareText文本
            string message = ResourceHelper.getInstence().GetMessage("STTIP006");
            // The share text is formatted with the product name only when the resource lookup
            // returned text, so an empty lookup leaves the label empty.
            if (!String.IsNullOrEmpty(message))
            {
                message = string.Format(message, ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName);
            }
            ShareText.Text = message;

            if (_progress != null)
            {
                // All handlers are attached before startProgress, so events raised while the job
                // starts are not lost.
                _progress.ProgressMessageEvent += new Classes.ProgressMessage.AbstractProgress.ProgressEventHandler(OnMessage);
                _progress.FileProgressMessageEvent += new Classes.ProgressMessage.AbstractProgress.FileProgressMessageHandler(OnFileDescription);
                _progress.FileProgressEvent += new Classes.ProgressMessage.AbstractProgress.FileProgressEventHandler(OnFileProgressEvent);
                _progress.ProgressErrorEvent += new Classes.ProgressMessage.AbstractProgress.ProgressErrorHandler(OnProgressError);
                _progress.ProductLimitShowEvent += new Classes.ProgressMessage.AbstractProgress.ProductLimitShowHandle(OnProductLimitShowEvent);
                _progress.ProgressPopupEvent += new Classes.ProgressMessage.AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
                _progress.Completed += new Classes.ProgressMessage.AbstractProgress.ProgressCompleteHandle(OnMessageComplete);
                _progress.ProgressTextBoxEvent += new Classes.ProgressMessage.AbstractProgress.FileMessageTextBoxHandler(OnFileMessageToTextBox);

                // Dispatcher.Invoke from the UI thread runs at once, so a job that completes
                // inside startProgress has already set _isComplate when the next check runs.
                _progress.startProgress();
                if (!_isComplate)
                {
                    ShowCurrTime();
                    // Matching on the type name with a leading dot keeps ".FileImporter" from
                    // matching BookFileImporter or AirSyncFileImporter, because their names end in
                    // "FileImporter" without a dot before it.
                    if (_progress.GetType().ToString().EndsWith(".CopyFileBetweenDevices"))
                    {
                        if (((Classes.ProgressMessage.CopyFileBetweenDevices)_progress).DestinationPod.DeviceInfo.IsIosDevice)
                        {
                            this.Dispatcher.Invoke(delegate
                            {
                                CancelBtn.Visibility = Visibility.Hidden;
                            });
                        }
                    }
                    else if (_progress.GetType().ToString().EndsWith(".AirSyncFileImporter"))
                    {
                        if (((Classes.ProgressMessage.AirSyncFileImporter)_progress)._pod.DeviceInfo.IsIosDevice)
                        {
                            this.Dispatcher.Invoke(delegate
                            {
                                CancelBtn.Visibility = Visibility.Hidden;
                            });
                        }
                    }
                    else if (_progress.GetType().ToString().EndsWith(".BookFileImporter"))
                    {
                        if (((Classes.ProgressMessage.BookFileImporter)_progress)._pod.DeviceInfo.IsIosDevice)
                        {
                            this.Dispatcher.Invoke(delegate
                            {
                                CancelBtn.Visibility = Visibility.Hidden;
                            });
                        }
                    }
                    else if (_progress.GetType().ToString().EndsWith(".FileImporter"))
                    {
                        if (((Classes.ProgressMessage.FileImporter)_progress)._pod.DeviceInfo.IsIosDevice)
                        {
                            this.Dispatcher.Invoke(delegate
                            {
                                CancelBtn.Visibility = Visibility.Hidden;
                            });
                        }
                    }

                    // If completion has been recorded by this point, the timer started above is
                    // stopped again.
                    if (_isComplate)
                    {
                        CloseTime();
                    }
                }
            }
        }
        /// <summary>
        /// 设置窗口按钮图片
        /// </summary>
        private void SetButtonImage()
        {
            // Image paths for the pressed, released, hover and normal states of the close button.
            ImgClose.ShowDown = "../Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "../Resource/FrameImg/close.png";
        }
        /// <summary>
        /// 文件描述以文本形式显示在界面上
        /// </summary>
        /// <param name="message"></param>
        protected void OnFileMessageToTextBox(string message)
        {
            // Appends one line to the log. A newline goes in only when the box already has text:
            // an empty box plus "A" gives "A", and then "B" gives "A\r\nB".
            this.Dispatcher.Invoke(new Action(delegate
            {
                string line = "";
                if (!string.IsNullOrEmpty(AllInformation.Text))
                {
                    line = "\r\n" + message;
                }
                else
                {
                    line = message;
                }
                AllInformation.AppendText(line);
                AllInformation.ScrollToEnd();
            }
            ));
        }
        /// <summary>
        /// 显示文件描述
        /// </summary>
        /// <param name="message"></param>
        protected void OnFileDescription(string message)
        {
            // Same effect as OnMessage; both write the single status label, so the latest message
            // wins.
            this.Dispatcher.Invoke(new Action(delegate
            {
                Tips.Content = message;
            }
            ));
        }

        protected void OnMessage(string message)
        {

            this.Dispatcher.Invoke(new Action(delegate
            {
                Tips.Content = message;
            }
            ));
        }

        /// <summary>
        /// Remaining time is TotalTime minus TakeTime, raised to at least 1 so it never shows zero
        /// or a negative before completion. For example, 120 and 130 give -10, shown as 1. The bars
        /// take percentages of their 300-wide track, so 45 gives a width of 135, and negative
        /// values become 0.
        /// </summary>
        protected void OnFileProgressEvent(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                long surplusTime = TotalTime - TakeTime;
                if (surplusTime <= 0)
                {
                    surplusTime = 1;
                }
                _isSurplusTimeTxt = true;
                if (_isupdateTime)
                {
                    TxtSurplusTime.Content = Helpers.GetProgressTimeString(surplusTime);
                    _isupdateTime = false;
                }

                double fileBarWidth = singleProgressValue * MainProgress.Width / 100;
                FileProgress.Width = fileBarWidth < 0 ? 0 : fileBarWidth;
                double totalBarWidth = totalProgressValue * TotalProgress.Width / 100;
                TotalFileProgress.Width = totalBarWidth < 0 ? 0 : totalBarWidth;
            }
            ));
        }

        /// <summary>
        /// Errors go to the same log as file messages. When abrogation is true, both bars are
        /// filled to the full 300 width used in the layout.
        /// </summary>
        protected void OnProgressError(String message, bool abrogation)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                if (!string.IsNullOrEmpty(AllInformation.Text))
                {
                    message = "\r\n" + message;
                }
                AllInformation.AppendText(message);
                AllInformation.ScrollToEnd();

                if (abrogation)
                {
                    FileProgress.Width = 300;
                    TotalFileProgress.Width = 300;
                }
            }
            ));
        }

        /// <summary>
        /// Completion stops the timer, hides cancel and fills both bars. The log line and the zero
        /// remaining time are written only when a message comes with it.
        /// </summary>
        protected void OnMessageComplete(bool closeFlag, string message)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                _isComplate = true;
                CloseTime();
                CancelBtn.Visibility = Visibility.Hidden;
                Tips.Content = ResourceHelper.getInstence().GetMessage("ICOM009");
                FileProgress.Width = 300;
                TotalFileProgress.Width = 300;
                if (!string.IsNullOrEmpty(message))
                {
                    if (!string.IsNullOrEmpty(AllInformation.Text))
                    {
                        message = "\r\n" + message;
                    }
                    AllInformation.AppendText(message);
                    AllInformation.ScrollToEnd();

                    TxtSurplusTime.Content = Helpers.GetProgressTimeString(0);
                    // Tag only counts when it holds a boolean true; any other value leaves
                    // _isClose unchanged.
                    if (Tag != null && Tag is bool && (bool)Tag)
                    {
                        _isClose = true;
                    }
                }
                if (closeFlag)
                {
                    _isClose = true;
                }
                if (isCancel)
                {
                    _isClose = true;
                }
            }
            ));
        }

        /// <summary>
        /// Opens a modal dialog chosen by name; "Upgrade" and any other name show nothing. Because
        /// of Invoke, the raising thread waits until the dialog closes.
        /// </summary>
        protected void OnProductLimitShowEvent(CalrivioPodLib.CPod.CIPod ciPod, string shareWindow)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                switch (shareWindow)
                {
                    case "Information":
                        Information InformationFrm = new Information(ciPod);
                        InformationFrm.ShowDialog();
                        break;
                    case "InformationDuplicate":
                        InformationDuplicate InformationDupFrm = new InformationDuplicate();
                        InformationDupFrm.ShowDialog();
                        break;
                    case "Upgrade":
                        break;
                }
            }));
        }

        /// <summary>
        /// The popup is owned by this window and shown modally, so the job's thread waits until the
        /// user dismisses it.
        /// </summary>
        protected void OnProgressPopupEvent(string message)
        {
            this.Dispatcher.Invoke(new Action(delegate
            {
                ConfirmFrm pf = new ConfirmFrm(message, ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OK);
                StatisticsTool.SetWindowOwner(pf, this);
                pf.ShowDialog();
            }
            ));
        }


        /// <summary>
        /// Attaches the tick handler every time it runs, so it is only called once per window.
        /// </summary>
        private void ShowCurrTime()
        {
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += new EventHandler(dt_Tick);
            dt.Start();
        }
        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so dt_Tick can touch the controls directly.
        /// </summary>
        DispatcherTimer dt = new DispatcherTimer();
        double CurrTime = 0;
        public void dt_Tick(object sender, EventArgs e)
        {
            // Elapsed time adds up interval lengths rather than reading a clock, so it counts one
            // second per tick.
            CurrTime = CurrTime + dt.Interval.TotalSeconds;
            TxtCurrTime.Content = Helpers.GetProgressTimeString((long)CurrTime);
            // CurrTime modulo 4 cycles the dots: ticks 1, 2, 3 and 4 give 1, 2, 3 and 0 dots, from
            // "Analyzing." up to "Analyzing...", then back to plain "Analyzing".
            int charnum = Convert.ToInt32(CurrTime % 4);
            _isupdateTime = true;
            if (!_isSurplusTimeTxt)
            {
                TxtSurplusTime.Content = CreateStringChar(charnum);
            }
        }
        private string CreateStringChar(int Charnumber)
        {
            string CharStr = "Analyzing";
            if (Charnumber != 0)
            {
                for (int i = 0; i < Charnumber; i++)
                {
                    CharStr = CharStr + ".";
                }
            }
            return CharStr;
        }
        /// <summary>
        /// Called from both Loaded and completion; stopping a timer that has already stopped has no
        /// further effect.
        /// </summary>
        private void CloseTime()
        {
            if (dt != null)
            {
                dt.Stop();
            }
        }
        /// <summary>
        /// Opens the thanks dialog, owned by this window, when the share text is clicked.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Thanks thanksFrm = new Thanks();
            StatisticsTool.SetWindowOwner(thanksFrm, this);
            thanksFrm.ShowDialog();
        }

        /// <summary>
        /// DragMove needs the left button to be held down, which is why it is called only from
        /// button-down handlers.
        /// </summary>
        private void MainBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Picks the confirmation text from the job's short class name, taken after the last dot;
        /// for example, "X.Y.FileImporter" gives "FileImporter" and uses ITIP035.
        /// </summary>
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string progress = _progress.GetType().ToString();

            string message = "";
            string _strName = "";
            if (!string.IsNullOrEmpty(progress))
            {
                _strName = progress.Substring(progress.LastIndexOf('.') + 1);
            }
            if (_strName == "BooksExporter" || _strName == "RecordingExporter" || _strName == "StandardExporter")
            {
                message = ResourceHelper.getInstence().GetMessage("ITIP034");
            }
            else if (_strName == "AirSyncFileImporter" || _strName == "BookFileImporter" || _strName == "CopyFileBetweenDevices" || _strName == "FileImporter")
            {
                message = ResourceHelper.getInstence().GetMessage("ITIP035");
            }
            else
            {
                message = ResourceHelper.getInstence().GetMessage("ITIP036");
            }

            // The worker keeps running while the question is open and is suspended only after the
            // answer. Errors from Suspend or Resume, such as a thread that has already ended, are
            // ignored.
            ConfirmFrm firmFrm = new ConfirmFrm(message, ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.YesNo, ConfirmIcon.Question);
            firmFrm.ShowDialog();
            try
            {
                _progress.th.Suspend();
            }
            catch { }
            // If the user declines, the job resumes and nothing else changes.
            if (!firmFrm.FirmResult)
            {
                try
                {
                    _progress.th.Resume();
                }
                catch { }
                return;
            }
            // isCancel is set before SyncCancel, so a completion raised during cancelling still
            // sets _isClose.
            isCancel = true;
            _progress.SyncCancel();
            try
            {
                _progress.th.Resume();
            }
            catch { }
            // Every job type except iTunesLibExporter closes the window at once; that one stays
            // open and logs a notice after the existing text.
            if (_strName != "iTunesLibExporter")
            {
                this.Close();
            }
            else
            {
                string line = ResourceHelper.getInstence().GetMessage("ITIP037");
                if (!string.IsNullOrEmpty(AllInformation.Text))
                {
                    line = "\r\n" + line;
                }
                AllInformation.AppendText(line);
                AllInformation.ScrollToEnd();
            }
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The title-bar close stops the transfer and closes without asking for confirmation,
        /// unlike the cancel button.
        /// </summary>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _progress.StopTransfer();
            this.Close();
        }
    }
}
