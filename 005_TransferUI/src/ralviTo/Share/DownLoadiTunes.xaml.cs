/*
 * Shows a prompt that the media player is missing, with a button that opens its download page in
 * the browser. An optional message passed to the constructor is kept in TipsText and copied into
 * the tip text when the window loads; the title always comes from a resource. The window height
 * follows the wrapped tip text: each time its size changes, the border and the window are resized
 * to fit it.
 */
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ralviTo.Dialog;
using ralviTo.Classes.ResManager;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ralviTo.Share
{
    /// <summary>
    /// Interaction logic for DownLoadiTunes.xaml
    /// </summary>
    public partial class DownLoadiTunes : Window
    {
        /// <summary>
        /// Null or empty leaves the tip text block as declared in the markup.
        /// </summary>
        public string TipsText { get; set; }

        public DownLoadiTunes()
        {
            this.InitializeComponent();
            // The button images are set in the constructor right after InitializeComponent,
            // because the button exists only after that call.
            this.SetButtonImage();
        }
        public DownLoadiTunes(string Message)
        {
            this.InitializeComponent();
            this.TipsText = Message;
            this.SetButtonImage();
        }

        /// <summary>
        /// 设置按钮图片
        /// </summary>
        private void SetButtonImage()
        {
            this.ImgDownLoad.ShowDown = @"../Resource/ShareImg/DownLoadiTunes/download_itunes_active.png";
            this.ImgDownLoad.ShowUp = @"../Resource/ShareImg/DownLoadiTunes/download_itunes_hover.png";
            this.ImgDownLoad.ShowMove = @"../Resource/ShareImg/DownLoadiTunes/download_itunes_hover.png";
            this.ImgDownLoad.ShowLeave = @"../Resource/ShareImg/DownLoadiTunes/download_itunes.png";
        }

        private void ImgUpdate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            string downUrl = ProductURLEntity.getInstence().ITunesDownLoadUrl;
            //打开iTunes下载链接
            if (!string.IsNullOrEmpty(downUrl))
            {
                // Opens the page with no owner window; an empty or missing URL makes the click do
                // nothing.
                StatisticsTool.OpenExplorer(null, downUrl);
            }
        }

        /// <summary>
        /// 窗口加载时初始化界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string Tempmsg = ResourceHelper.getInstence().GetMessage("S_DownloadiTune_TIP001");
            this.txtTitle.Text = Tempmsg;
            if (!String.IsNullOrEmpty(this.TipsText))
            {
                this.txtTips.Text = this.TipsText;
            }

            StatisticsTool.SetWindowClose(this.ImgClose);
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void txtTips_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds the parts stacked in the window: the new text height, the tips panel's top
            // margin, the button height and bottom margin, the title panel height, and 6 more; for
            // example 40 + 10 + 30 + 8 + 28 + 6 = 122.
            MainBorder.Height = e.NewSize.Height + PanelTips.Margin.Top + ImgDownLoad.ActualHeight + ImgDownLoad.Margin.Bottom + PanelTitleBorder.ActualHeight + 6;
            // The window is given the same height as the border so there is no empty space around
            // it.
            this.Height = MainBorder.Height;
        }
    }
}
