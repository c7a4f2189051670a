/*
 * Code-behind for a borderless transfer progress window whose state lives in a TransferViewModel
 * taken from DataContext. On load it hands the view model its sizes and the progress border,
 * starts progress, and starts a looping slide animation. The user can shrink it to a small
 * progress strip in the screen's top-right area, which hides the owner window, and restore it
 * again by button or double-click. Closing during a transfer asks for confirmation, then stops the
 * export, resets taskbar state, and closes itself after a 60-second timer. The view model drives
 * the taskbar progress through SetTaskBarProgressValue.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TransferUI.Utilities;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Windows.Interop;
using System.Drawing.Imaging;
using System.Xml.Linq;
using System.Windows.Forms;

namespace TransferUI.View.Windows
{
    public partial class TransferWindow : Window
    {
        /// <summary>
        /// Size of the screen's working area, which excludes the taskbar, read once in the
        /// constructor through Windows Forms SystemInformation.
        /// </summary>
        private double workingHeight;
        private double workingWidth;
        /// <summary>
        /// Window position saved by btnMin_Click just before it moves the window, so
        /// RescureTransferWindow can put it back.
        /// </summary>
        private double sourceLeft;
        private double sourceTop;

        /// <summary>
        /// Message list scroller, captured when it loads; it stays null until then, and
        /// TextBlock_Loaded checks for that.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private bool _needCloseWindow = false;

        public delegate void StopExportHandler();
        /// <summary>
        /// Raised from Window_Closing only after the user confirms stopping an unfinished transfer.
        /// </summary>
        public event StopExportHandler StopExportEvent;

        private Storyboard _storyboard = new Storyboard();

        /// <summary>
        /// True while the pointer is over the message list; TextBlock_Loaded skips auto-scrolling
        /// while it is set.
        /// </summary>
        private bool IsEnterMsgList = false;
        public TransferWindow()
        {
            InitializeComponent();

            workingHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            workingWidth = System.Windows.Forms.SystemInformation.WorkingArea.Width;

            string sWindowTitle = ToolsHelperView.GetWindowTitle();

            window_Title.Text = sWindowTitle;
            this.Title = sWindowTitle;
        }

        #region Button

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Confirm
        /// <summary>
        /// Shows a modal ConfirmWindow centred on this window and returns its Result.
        /// Dispatcher.Invoke runs synchronously, so result is already set when the method returns,
        /// even when called off the UI thread.
        /// </summary>
        private bool confirmWindow(ButtonType buttonType, string message)
        {
            bool result = false;

            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager mainViewManager = MainViewManager.getInstence();
                ConfirmWindow confirmWin = new ConfirmWindow(buttonType, message);
                confirmWin.Owner = this;

                confirmWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                confirmWin.ShowDialog();

                result = confirmWin.Result;
            }));

            return result;
        }

        #endregion

        #region event

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
        /// <summary>
        /// DataContext must hold the view model before Loaded fires, or the progress never starts;
        /// the animation starts either way. The view model gets this window, the mini progress
        /// width, the full background width and the border it animates.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TransferUI.ViewModel.WindowViewModel.TransferViewModel model = this.DataContext as TransferUI.ViewModel.WindowViewModel.TransferViewModel;
            if (model != null)
            {
                model.transferWindow = this;
                model.MiniProgressWidth = progressViewer.Width;
                model.ProgramWidth = BgBorder.ActualWidth;
                model.AnimationBorder = progressBorder;
                model.StartProgress();
            }

            StartAnimation();
        }

        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            _scrollViewer = sender as ScrollViewer;
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }
        private void repareView_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsEnterMsgList = true;
        }
        private void repareView_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            IsEnterMsgList = false;
        }
        /// <summary>
        /// Runs as each message TextBlock loads, keeping the newest message visible; while the
        /// pointer is over the list, the scroll position is left alone.
        /// </summary>
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            if (_scrollViewer != null && !IsEnterMsgList)
            {
                _scrollViewer.ScrollToBottom();
            }
        }

        /// <summary>
        /// The drop shadow changes with activation: the true effect while focused, the false one
        /// otherwise.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }


        /// <summary>
        /// Only a close the view model marks as user-initiated is examined. If the transfer is
        /// unfinished, a Yes still cancels this close; it stops the work and leaves the real close
        /// to the timer in WaitCloseTransferWindow. A No also cancels. Every path that lets the
        /// close proceed first restores the window from mini mode, so the owner is shown again.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            TransferUI.ViewModel.WindowViewModel.TransferViewModel model
                        = this.DataContext as TransferUI.ViewModel.WindowViewModel.TransferViewModel;

            if (model == null)
            {
                return;
            }
            if (model.IsUserCloseWindow == false)
            {
                return;
            }

                if (!model.TransComplete)
                {
                    if (!_needCloseWindow)
                    {
                        string msg = LanguageResManager.GetResourceValue("TransferWindow_id_9");
                        bool isYes = confirmWindow(ButtonType.YesNO, msg);

                        if (isYes)
                        {
                            // Cancelled even on Yes, so the window stays up until export shutdown
                            // and data release have run and the delayed close fires.
                            e.Cancel = true;

                            model.IsStopProgram = true;

                            if (this.miniProgress.Visibility == Visibility.Visible)
                            {
                                RescureTransferWindow();
                            }
                            if (StopExportEvent != null)
                            {
                                this.StopExportEvent();
                            }
                            model.StopProgress();
                            // Setting DialogResult on a dialog normally closes it too, on top of
                            // the close scheduled below.
                            this.DialogResult = false;
                            model.SetMainWindowTaskBarState(System.Windows.Shell.TaskbarItemProgressState.None);
                            model.OnReleaseData();
                            model.ProgressText = LanguageResManager.GetResourceValue("Common_id_22");

                            WaitCloseTransferWindow();
                        }
                        else
                        {
                            e.Cancel = true;
                        }
                    }
                    else
                    {
                        if (this.miniProgress.Visibility == Visibility.Visible)
                        {
                            RescureTransferWindow();
                        }
                    }
                }
                else
                {
                    if (this.miniProgress.Visibility == Visibility.Visible)
                    {
                        RescureTransferWindow();
                    }
                }
        }

        /// <summary>
        /// One-shot delayed close: the timer fires once after 60 seconds, and OnAnimationTick stops
        /// it, then closes.
        /// </summary>
        private void WaitCloseTransferWindow()
        {
            DispatcherTimer animationTimer = new DispatcherTimer();
            animationTimer.Tick += new EventHandler(OnAnimationTick);
            animationTimer.Interval = TimeSpan.FromSeconds(60);
            animationTimer.Start();
        }

        /// <summary>
        /// Setting TransComplete before Close makes Window_Closing take its completed branch
        /// instead of asking again.
        /// </summary>
        private void OnAnimationTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            TransferUI.ViewModel.WindowViewModel.TransferViewModel model
                        = this.DataContext as TransferUI.ViewModel.WindowViewModel.TransferViewModel;
            model.TransComplete = true;
            Close();
        }

        /// <summary>
        /// Switches to mini mode: the owner is hidden, the current spot is saved, and the window
        /// moves to Top 55 and Left of working width minus 376. On a 1920-wide working area that is
        /// Left 1544. A taskbar entry appears so the window stays reachable while the owner is
        /// hidden.
        /// </summary>
        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            Window parentWindow = this.Owner;
            if (parentWindow != null)
            {
                parentWindow.Hide();
            }
            sourceLeft = this.Left;
            sourceTop = this.Top;
            this.Top = 55;
            this.Left = workingWidth - 376;
            this.ShowInTaskbar = true;
            mainBorder.Visibility = Visibility.Collapsed;
            miniProgress.Visibility = Visibility.Visible;
        }

        private void miniRescureBtn_Click(object sender, RoutedEventArgs e)
        {
            RescureTransferWindow();
        }

        /// <summary>
        /// Reverses btnMin_Click. The saved position is restored only when an owner exists; with no
        /// owner the window stays where it is, though the full view comes back.
        /// </summary>
        private void RescureTransferWindow()
        {
            Window parentWindow = this.Owner;
            if (parentWindow != null)
            {
                parentWindow.Show();
                this.Left = this.sourceLeft;
                this.Top = this.sourceTop;
            }
            this.ShowInTaskbar = false;
            mainBorder.Visibility = Visibility.Visible;
            miniProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// In mini mode a double-click restores the full window and a single press drags it. The
        /// return stops the second click from starting a drag.
        /// </summary>
        private void miniProgress_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                RescureTransferWindow();
                return;
            }
            if (e.ClickCount == 1)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Shows the detailed message view in place of the progress view. The detail and return
        /// buttons swap, so only one is visible at a time.
        /// </summary>
        private void SwitchDetail_Click(object sender, RoutedEventArgs e)
        {
            TransferUI.ViewModel.WindowViewModel.TransferViewModel model
                        = this.DataContext as TransferUI.ViewModel.WindowViewModel.TransferViewModel;

            this.transDetaiInfoBtn.Visibility = Visibility.Collapsed;
            this.returnSampleBtn.Visibility = Visibility.Visible;

            if (model != null)
            {
                model.ProgressVisible = System.Windows.Visibility.Collapsed;
                model.MsgVisible = System.Windows.Visibility.Visible;
            }
        }

        private void ReturnSampleSwitch_Click(object sender, RoutedEventArgs e)
        {
            TransferUI.ViewModel.WindowViewModel.TransferViewModel model
                        = this.DataContext as TransferUI.ViewModel.WindowViewModel.TransferViewModel;

            this.transDetaiInfoBtn.Visibility = Visibility.Visible;
            this.returnSampleBtn.Visibility = Visibility.Collapsed;

            if (model != null)
            {
                model.ProgressVisible = System.Windows.Visibility.Visible;
                model.MsgVisible = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Takes a percentage and shows it on the taskbar. For example 45 becomes 0.45, and 130 is
        /// capped at 1.0. Any other progress state, such as None set when stopping, is first
        /// switched to Normal with the value reset to 0. Marshalled to the UI thread, so callers on
        /// other threads can use it.
        /// </summary>
        public void SetTaskBarProgressValue(double progressVal)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.TaskbarItemInfo != null)
                {
                    if (this.TaskbarItemInfo.ProgressState != System.Windows.Shell.TaskbarItemProgressState.Normal)
                    {
                        this.TaskbarItemInfo.ProgressValue = 0;
                        this.TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
                    }

                    double val = progressVal / 100;

                    if (val > 1.0)
                    {
                        val = 1.0;
                    }

                    this.TaskbarItemInfo.ProgressValue = val;
                }
            }));
        }

        #endregion

        /// <summary>
        /// Slides panelProgress from a left margin of -480 to 0 over 7 seconds, restarting forever,
        /// which gives a moving strip across the progress area.
        /// </summary>
        private void StartAnimation()
        {
            ThicknessAnimation translateTransform = new ThicknessAnimation();
            translateTransform.From = new Thickness(-480, 0, 0, 0);
            translateTransform.To = new Thickness(0, 0, 0, 0);
            translateTransform.Duration = TimeSpan.FromSeconds(7);
            Storyboard.SetTarget(translateTransform, this.panelProgress);
            Storyboard.SetTargetProperty(translateTransform, new PropertyPath(Canvas.MarginProperty));

            _storyboard.Children.Add(translateTransform);
            _storyboard.RepeatBehavior = RepeatBehavior.Forever;
            this.panelProgress.BeginStoryboard(_storyboard);
        }
        /// <summary>
        /// Pauses and removes the storyboard from panelProgress, leaving _storyboard null so later
        /// calls do nothing. Any exception thrown while stopping is swallowed.
        /// </summary>
        public void StopAnimation()
        {
            if (_storyboard != null)
            {
                try
                {
                    _storyboard.Pause(panelProgress);
                    _storyboard.Remove(panelProgress);
                    _storyboard = new Storyboard();
                    _storyboard = null;
                }
                catch { }
            }
        }
    }
}
