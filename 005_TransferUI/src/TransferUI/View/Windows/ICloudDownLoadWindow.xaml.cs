/*
 * Download window that shows a tip message and moves an arrow image down on a repeating loop. When
 * it loads, it starts the animation and raises DownloadingEvent so that the caller can begin its
 * work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// ICloudDownLoadWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ICloudDownLoadWindow : Window
    {
        public event DownloadingDataHandler DownloadingEvent;

        public ICloudDownLoadWindow(string tipMessage)
        {
            InitializeComponent();

            // Canvas.Top runs from -66 to 96 every 1.2 seconds and repeats forever.
            _arrowDownAnimation.From = -66;
            _arrowDownAnimation.To = 96;
            _arrowDownAnimation.RepeatBehavior = RepeatBehavior.Forever;
            _arrowDownAnimation.Duration = TimeSpan.FromSeconds(1.2);

            TipTextBlock.Text = tipMessage;

        }

        private DoubleAnimation _arrowDownAnimation = new DoubleAnimation();
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DropDownArrowImage.BeginAnimation(Canvas.TopProperty, _arrowDownAnimation);

            // The handler runs on the UI thread during Loaded, so blocking work inside it stalls
            // the window.
            if (DownloadingEvent != null)
            {
                DownloadingEvent();
            }
        }

        public delegate void DownloadingDataHandler();
    }
}
