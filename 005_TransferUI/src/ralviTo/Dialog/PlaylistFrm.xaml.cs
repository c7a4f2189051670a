/*
 * Collects a playlist name for a connected device and keeps the window open until that name is
 * accepted. The OK button and the Return key both go through EnterText, which trims the text and
 * passes it to CheckEnterText. The window closes only when that method sets CompleteResult and
 * CreateName. An empty name or a missing device shows a tip instead. A taken name is replaced in
 * the text box by the first free numbered variant, so the user must confirm a second time.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ipod=CalrivioPodLib;
using ResHelper=ralviTo.Classes.ResManager.ResourceHelper;

namespace ralviTo.Dialog
{
    /// <summary>
    /// PlaylistFrm.xaml 的交互逻辑
    /// </summary>
    public partial class PlaylistFrm : Window
    {
        /// <summary>
        /// Holds the accepted, trimmed name; it stays empty unless CompleteResult becomes true, and
        /// the caller reads both after the window closes.
        /// </summary>
        public string CreateName = "";
        private CalrivioPodLib.CPod.CIPod _ipod = null;
        public bool CompleteResult = false;
        private bool _instantCheck = false;

        /// <summary>
        /// Leaves _ipod null, so every name check in this form reports no device and a non-empty
        /// name is never accepted.
        /// </summary>
        public PlaylistFrm()
        {
            InitializeComponent();

            SetButtonStyle();

            SetButtonImage();
        }

        public PlaylistFrm(string WindowTitle, CalrivioPodLib.CPod.CIPod iPod)
        {
            InitializeComponent();
            txtTitle.Text = WindowTitle;
            _ipod = iPod;

            SetButtonStyle();

            SetButtonImage();
        }

        /// <summary>
        /// EditValues is trimmed at once, so it must not be null; the pre-filled text is then
        /// checked like any typed name.
        /// </summary>
        public PlaylistFrm(string WindowTitle, CalrivioPodLib.CPod.CIPod iPod,string EditValues)
        {
            InitializeComponent();
            txtTitle.Text = WindowTitle;
            txtValue.Text = EditValues.Trim();
            _ipod = iPod;

            SetButtonStyle();

            SetButtonImage();
        }

        private void SetButtonImage()
        {
            ImgClose.ShowDown = "../Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "../Resource/FrameImg/close.png";
        }

        private void SetButtonStyle()
        {
            // Only BtnOk gets this gradient style here; BtnCancel is not restyled.
            Control.BorderStyle temOkSty = new Control.BorderStyle(true);
            temOkSty.BorderDown = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(43, 93, 181), System.Windows.Media.Color.FromRgb(83, 180, 245), new Point(0.5, 0), new Point(0.5, 1));
            temOkSty.BorderMove = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(151, 209, 248), System.Windows.Media.Color.FromRgb(62, 131, 213), new Point(0.5, 0), new Point(0.5, 1));
            temOkSty.BorderUp = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(151, 209, 248), System.Windows.Media.Color.FromRgb(62, 131, 213), new Point(0.5, 0), new Point(0.5, 1));
            temOkSty.BorderLeave = new System.Windows.Media.LinearGradientBrush(System.Windows.Media.Color.FromRgb(83, 180, 245), System.Windows.Media.Color.FromRgb(43, 93, 181), new Point(0.5, 0), new Point(0.5, 1));
            temOkSty.BorderBrushStyle = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(47,103,189));

            this.BtnOk._borderStyle = temOkSty;
            this.BtnOk.IsDefaultStyle = false;
        }

        private void BtnOk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnterText();
        }

        private void EnterText()
        {
            // Trimming here means leading or trailing spaces never affect the empty or duplicate
            // checks.
            string playlistValue = this.txtValue.Text.Trim();
            CheckEnterText(playlistValue);
            if (CompleteResult)
            {
                this.Close();
            }
        }

        private void CheckEnterText(string playlistValue)
        {
            if (string.IsNullOrEmpty(playlistValue))
            {
                txtTips.Text = ResHelper.getInstence().GetMessage("ITIP055");
                SetTipsHeight(true);
                _instantCheck = false;
                return;
            }
            // For example, when "Mix" and "Mix(1)" both exist, the loop tries Mix(1), which is
            // taken, then Mix(2), which is free. It puts Mix(2) in the box and leaves
            // CompleteResult false, so the next confirmation checks Mix(2) again.
            int result = CheckPlayListExist(playlistValue);
            if (result == 1)
            {
                //如果存在，则以"名称(1)"格式创建新播放列表，如果还存在，则以"名称(2)"格式创建
                int bracketNum = 1;
                string newPlaylistName = "";
                // The loop runs while result is 1; a -1 from a device that is no longer present
                // also ends it, and the last tried name stays in the box.
                while (result > 0)
                {
                    newPlaylistName = playlistValue + "(" + bracketNum + ")";
                    result = CheckPlayListExist(newPlaylistName);
                    bracketNum++;
                }
                string tempString = ResHelper.getInstence().GetMessage("ITIP045");
                this.txtValue.Text = newPlaylistName;
                this.txtTips.Text = string.Format(tempString, playlistValue);
                playlistValue = newPlaylistName;
                SetTipsHeight(true);
                _instantCheck = true;
            }
            else if (result == -1)
            {
                string tempTip = ResHelper.getInstence().GetMessage("ESYS001");
                this.txtTips.Text = tempTip;
                SetTipsHeight(true);
                _instantCheck = false;
            }
            else
            {
                // Clears and collapses the tip, then takes the name from the text box, which
                // equals the trimmed input on this path.
                SetTipsHeight(false);
                CompleteResult = true;
                CreateName = this.txtValue.Text.Trim();
            }
        }

        private void SetTipsHeight(bool SwitchOpenClose)
        {
            // Opening sets the height to 20 only when the tip is collapsed at 0, so any other
            // height is kept; closing also clears the tip text.
            if (SwitchOpenClose)
            {
                if (txtTips.Height == 0)
                {
                    this.txtTips.Height = 20;
                }
            }
            else
            {
                this.txtTips.Text = "";
                this.txtTips.Height = 0;
            }
        }

        private int CheckPlayListExist(string playlistname)
        {
            //0--不存在;-1--设备没连接;1--存在
            int result = 0;
            if (_ipod != null)
            {
                // Uses exact, case-sensitive equality on Name, so "mix" and "Mix" count as
                // different playlists.
                var playlistTemp = _ipod.Playlists.BindingList.Find(p => p.Name == playlistname);
                if (playlistTemp !=null)
                    result = 1;
            }
            else
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Turns the number in a match's first group into the next number in square brackets: "3"
        /// gives "[4]", and an empty group gives "[0]".
        /// </summary>
        private string myEvaluator(Match m)
        {
            int nextNumber = 0;
            string tByte = m.Groups[1].Value;
            if (!System.String.IsNullOrEmpty(tByte))
            {
                nextNumber = Convert.ToInt32(tByte) + 1;
            }
            return "[" + nextNumber + "]";
        }

        /// <summary>
        /// 取消按钮事件
        /// </summary>
        private void BtnCancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return runs the same check as the OK button, so the name can be confirmed without
            // leaving the text box.
            if (e.Key == Key.Return)
            {
                EnterText();
            }
        }
        
    }
}
