/*
 * Borderless progress dialog whose header can be dragged to move it and whose minimise button
 * minimises the owner. Its top is recomputed whenever its size changes, so it stays vertically
 * centred on the primary screen. The drop shadow is stronger while the window is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;


namespace TransferUI.View.Dialog
{
    /// <summary>
    /// ProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressView : Window
    {
        public ProgressView()
        {         
            InitializeComponent();
            String windowTitle = ToolsHelperView.GetWindowTitle();
            this.lblTitle.Content = windowTitle;
            this.Title = windowTitle;
        }

        #region 窗体事件

        /// <summary>
        /// 当不是处于一个活动窗口时,改变效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 5;
            // Zero shadow depth spreads the blur evenly around the panel, using 5 here against 8
            // when active.
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        /// <summary>
        /// 当处于一个活动窗口时,改变效果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        #endregion

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimising the owner rather than this window takes the dialog down with it, because
            // owned windows follow their owner. Owner must be set before this button is used.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //重新垂直居中
            double displayHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            MainWindow mainWin = TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
            if (mainWin != null)
            {
                // Uses the new size from the event, so a 1040-high working area and a 200-high
                // window give a Top of 420. This runs only when the main window object exists.
                this.Top = (displayHeight / 2) - (e.NewSize.Height / 2);
            }
        }
    }
}
