/*
 * Builds a borderless upgrade prompt whose text, column headers and feature rows all come from the
 * resource manager, and which can open the upgrade web page for the running app. The constructor
 * styles the license button, and the Loaded handler sets the icon and then fills the content
 * through GetResourceMessage. GetResourceMessage sends the intro text through AttentionText and
 * CreateTextRun, and sends each feature row through CreateListContent, which uses CreateBorder and
 * IsCheckImg. Because runs and rows are appended, calling Loaded twice would duplicate the
 * content.
 */
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ralviTo.Classes.ResManager;
using ralviTo.Control;
using ToolsHelper.AppLoadImg;
using ToolsHelper.RegisterInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ralviTo.Share
{
    /// <summary>
    ///UpgradeProduct.xaml 的交互逻辑
    /// </summary>
    public partial class UpgradeProduct : Window
    {
        /// <summary>
        /// Kept so the upgrade page is opened with this dialog's owner passed to
        /// StatisticsTool.OpenExplorer.
        /// </summary>
        Window _parentWindow = null;
        public UpgradeProduct(Window OwnerWindow)
        {
            InitializeComponent();
            _parentWindow = OwnerWindow;
            // Runs after InitializeComponent because LicenseCode only exists once the XAML has
            // been loaded.
            SetButtonStyle();
        }

        #region private function

        /// <summary>
        /// Fills the headers, the intro text and up to seven comparison rows, reading each one by
        /// resource key.
        /// </summary>
        private void GetResourceMessage()
        {
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            ResourceHelper resManager = ResourceHelper.getInstence();
            string AttentionText_Key = "SU_PhonePod_TIP001";
            string HeadName1_Key = "SU_PhonePod_TIP002";
            string HeadName2_Key = "SU_PhonePod_TIP003";
            string HeadName3_Key = "SU_PhonePod_TIP004";
            string AttentionTextStr = resManager.GetMessage(AttentionText_Key);
            string HeadName1 = resManager.GetMessage(HeadName1_Key);
            string HeadName2 = resManager.GetMessage(HeadName2_Key);
            string HeadName3 = resManager.GetMessage(HeadName3_Key);
            txtHead1.Text = HeadName1;
            txtHead2.Text = HeadName2;
            txtHead3.Text = HeadName3;
            // The intro text may contain a {0} placeholder, which string.Format replaces with the
            // product name; an empty message skips the intro entirely.
            if (!string.IsNullOrEmpty(AttentionTextStr))
            {
                AttentionTextStr = string.Format(AttentionTextStr, softwareInfo.ProductName);
                AttentionText(AttentionTextStr);
            }
            // For any app name other than the two checked below, the prefix stays empty, so the
            // keys looked up are just the digits 1 to 7.
            string Resource = "";
            if (softwareInfo.ProgramBaseInfo.AppName == AppNameEnum.iPodTrans)
            {
                Resource = "SU_Pod_TIP00";
            }
            else if (softwareInfo.ProgramBaseInfo.AppName == AppNameEnum.iPhoneTrans)
            {
                Resource = "SU_Phone_TIP00";
            }
            // Keys are the prefix plus 1 through 7, and missing or empty entries add no row. For
            // example, "SU_Pod_TIP00" + 3 gives "SU_Pod_TIP003".
            for (int i = 1; i < 8; i++)
            {
                string Str = resManager.GetMessage(Resource + i);
                if (!string.IsNullOrEmpty(Str))
                {
                    // A row string has the form "feature text|flag,flag". For example, "Transfer
                    // music|true,false" gives the label "Transfer music", a check in the second
                    // column and an empty third column.
                    string[] content = Str.Split('|');
                    bool Check_Bool = false;
                    bool Check_Bool1 = false;
                    if (content != null && content.Count() > 1)
                    {
                        string[] Str_Bool = content[1].Split(',');
                        // With no "|" part, or fewer than two comma parts, both flags stay false
                        // and the row shows only its label.
                        if (Str_Bool != null && Str_Bool.Count() > 1)
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any case; any other
                            // text throws FormatException, which is not caught here.
                            Check_Bool = Convert.ToBoolean(Str_Bool[0].Trim());
                            Check_Bool1 = Convert.ToBoolean(Str_Bool[1].Trim());
                        }
                    }
                    Color GbColor;
                    // Even-numbered keys get the tinted background and odd ones get white. Rows
                    // are striped by key number, not by how many rows were added, so a skipped key
                    // can put two rows of the same colour next to each other.
                    if (i % 2 == 0)
                    {
                        GbColor = Color.FromRgb(239, 244, 251);
                    }
                    else
                    {
                        GbColor = Color.FromRgb(255, 255, 255);
                    }
                    CreateListContent(content[0], Check_Bool, Check_Bool1, GbColor);
                }
            }
            txtTitle.Text = "Upgrade";
        }

        /// <summary>
        /// Sets the gradient brushes for each mouse state and the border brush on the LicenseCode
        /// button, and turns off its default style so these brushes are used.
        /// </summary>
        private void SetButtonStyle()
        {
            BorderStyle MainBorderStyle = new BorderStyle(true);
            MainBorderStyle.BorderDown = new LinearGradientBrush(Color.FromRgb(43, 93, 181), Color.FromRgb(83, 180, 245), new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
            MainBorderStyle.BorderMove = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213), new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
            MainBorderStyle.BorderUp = new LinearGradientBrush(Color.FromRgb(151, 209, 248), Color.FromRgb(62, 131, 213), new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
            MainBorderStyle.BorderLeave = new LinearGradientBrush(Color.FromRgb(83, 180, 245), Color.FromRgb(43, 93, 181), new System.Windows.Point(0.5, 0), new System.Windows.Point(0.5, 1));
            MainBorderStyle.BorderBrushStyle = new SolidColorBrush(Color.FromRgb(47, 103, 189));
            LicenseCode._borderStyle = MainBorderStyle;
            LicenseCode.IsDefaultStyle = false;
        }

        #endregion

        /// <summary>
        /// Sets the window icon from the image path that StartImg returns, and only then loads the
        /// text content and wires up the close button.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartImg StartImg_Support = StartImg.getInstence();
            string StartImg_32 = StartImg_Support.GetLoadImg(LoadImg.Override);
            Uri uri = new Uri(StartImg_32, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(uri);
            GetResourceMessage();
            StatisticsTool.SetWindowClose(ImgClose);
        }

        /// <summary>
        /// Splits the text on "|" and makes each piece a run; pieces that start with "#" lose the
        /// "#" and are highlighted. For example, "Get |#Pro| now" gives "Get ", a bold red "Pro"
        /// and " now".
        /// </summary>
        private void AttentionText(string ResourceText)
        {
            if (!string.IsNullOrEmpty(ResourceText))
            {
                string[] Content = ResourceText.Split('|');
                if (Content != null && Content.Count() > 0)
                {
                    foreach (string item in Content)
                    {
                        if (item.StartsWith("#"))
                        {
                            string value = item.Remove(0, 1);
                            CreateTextRun(true, value);
                        }
                        else
                        {
                            CreateTextRun(false, item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends to txtMegStr, so the runs appear in the order they are created.
        /// </summary>
        private void CreateTextRun(bool IsAttention, string Text)
        {
            Run InfoRun = new Run(Text);
            if (IsAttention)
            {
                InfoRun.FontWeight = FontWeights.Bold;
                InfoRun.Foreground = new SolidColorBrush(Colors.Red);
            } 
            else
            {
                InfoRun.Foreground = new SolidColorBrush(Colors.Black);
            }
            txtMegStr.Inlines.Add(InfoRun);
        }

        /// <summary>
        /// Adds one row with three cells whose widths, 250, 118 and 127, match the header
        /// TextBlocks so the columns line up. The last cell has no right border.
        /// </summary>
        private void CreateListContent(string UpgradeText, bool IsCheck, bool IsCheck1, Color GbColor)
        {
            Border Border1 = CreateBorder(new Thickness(0, 0, 1, 0), 250, GbColor);
            TextBlock txtContont = new TextBlock();
            txtContont.Text = UpgradeText;
            txtContont.VerticalAlignment = VerticalAlignment.Center;
            txtContont.Margin = new Thickness(12, 0, 0, 0);
            FontFamily fontFamily = new FontFamily("Verdana");
            TextBlock.SetFontFamily(txtContont, fontFamily);
            Border1.Child = txtContont;

            Border Border2 = CreateBorder(new Thickness(0, 0, 1, 0), 118, GbColor);
            if (IsCheck)
            {
                Border2.Child = IsCheckImg();
            }
            Border Border3 = CreateBorder(new Thickness(0, 0, 0, 0), 127, GbColor);
            if (IsCheck1)
            {
                Border3.Child = IsCheckImg();
            }
            WrapPanel wpl = new WrapPanel();
            wpl.Children.Add(Border1);
            wpl.Children.Add(Border2);
            wpl.Children.Add(Border3);
            this.ListContent.Children.Add(wpl);
        }

        /// <summary>
        /// Every cell has a fixed height of 28, a right-hand divider as set by the thickness passed
        /// in, and the row's stripe colour.
        /// </summary>
        private Border CreateBorder(Thickness Thickness, double width, Color GbColor)
        {
            Border Border = new Border();
            Border.BorderThickness = Thickness;
            Color ColorBorder = Color.FromRgb(178, 198, 227);
            Border.BorderBrush = new SolidColorBrush(ColorBorder);
            Border.Width = width; Border.Height = 28;
            Color Color2 = GbColor;
            Border.Background = new SolidColorBrush(Color2);
            return Border;
        }

        /// <summary>
        /// Builds a new Image on each call, because one WPF element cannot be the child of two
        /// borders.
        /// </summary>
        private Image IsCheckImg()
        {
            Image ImgCheck = new Image();
            ImgCheck.Width = 22;
            ImgCheck.Height = 22;
            ImgCheck.Source = new BitmapImage(new Uri("../Resource/ShareImg/Upgrade/upgrade_right.png", UriKind.Relative));
            RenderOptions.SetBitmapScalingMode(ImgCheck, BitmapScalingMode.NearestNeighbor);
            return ImgCheck;
        }

        private void RegisterLater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Looks up the upgrade URL by app name and then by the Upgrade entry. A missing key throws
        /// KeyNotFoundException, which is swallowed, so the click then does nothing.
        /// </summary>
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                SoftwareInfo _softwareInfo = SoftwareInfo.getInstence();
                Dictionary<string, Dictionary<string, string>> URL_Value = URL.GetURL();
                if (URL_Value != null)
                {
                    Dictionary<string, string> value = URL_Value[_softwareInfo.ProgramBaseInfo.AppName.ToString()];
                    string value1 = value[URLNameEnum.Upgrade.ToString()];
                    if (!string.IsNullOrEmpty(value1))
                    {
                        StatisticsTool.OpenExplorer(_parentWindow, value1);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// The window has no title bar (WindowStyle None), so dragging the header panel is what
        /// moves it.
        /// </summary>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
