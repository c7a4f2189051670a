/*
 * Asks the user for one text value, such as a new name, and hands it back through AddValue after
 * the window closes. The constructors set the title and an optional starting text. Window_Loaded
 * then focuses the box with the caret at the end. Every edit passes through txtValue_TextChanged,
 * which strips characters a file name cannot hold and shows a hint listing them. OK or Return go
 * through EnterText, which closes the window only on non-empty text, while Cancel and the close
 * image simply close it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralviTo.Control;
using System.Windows.Media;
using ToolsHelper;
using ToolsHelper.Tool;
using ralviTo.Classes;
using ToolsHelper.AppLoadImg;
using ralviTo.Classes.ResManager;

namespace ralviTo.Dialog
{
    public partial class TextAddFrm : Window
    {
        /// <summary>
        /// Set only by EnterText. After Cancel or the close image it stays null, unless an earlier
        /// empty submit left it as an empty string, so callers should test it with
        /// string.IsNullOrEmpty.
        /// </summary>
        public string AddValue { get; set; }

        public TextAddFrm()
        {
            this.InitializeComponent();
            SetButtonStyle();
        }

        public TextAddFrm(string WindowTitle)
        {
            this.InitializeComponent();
            this.txtTitle.Text = WindowTitle;
            SetButtonStyle();
        }

        public TextAddFrm(string WindowTitle, string RenameValue)
        {
            // InitializeComponent must run first because txtTitle and txtValue are null until the
            // markup is loaded.
            this.InitializeComponent();
            this.txtTitle.Text = WindowTitle;
            this.txtValue.Text = RenameValue;
            SetButtonStyle();
        }

        #region 设置按钮样式
        private void SetButtonStyle()
        {
            BorderStyle CopyStype = new BorderStyle(true);

            // Each brush runs top to bottom, from (0.5, 0) to (0.5, 1). The pressed and leave
            // states swap the same two blues, and hover and release share one gradient.
            CopyStype.BorderDown = new LinearGradientBrush(
                   Color.FromRgb(43, 93, 181),
                   Color.FromRgb(83, 180, 245),
                   new Point(0.5, 0),
                   new Point(0.5, 1));
            CopyStype.BorderMove = new LinearGradientBrush(
                   Color.FromRgb(151, 209, 248),
                   Color.FromRgb(62, 131, 213),
                   new Point(0.5, 0),
                   new Point(0.5, 1));
            CopyStype.BorderUp = new LinearGradientBrush(
                   Color.FromRgb(151, 209, 248),
                   Color.FromRgb(62, 131, 213),
                   new Point(0.5, 0),
                   new Point(0.5, 1));
            CopyStype.BorderLeave = new LinearGradientBrush(
                   Color.FromRgb(83, 180, 245),
                   Color.FromRgb(43, 93, 181),
                   new Point(0.5, 0),
                   new Point(0.5, 1));
            CopyStype.BorderBrushStyle = new SolidColorBrush(Color.FromRgb(47, 103, 189));
            BtnOk._borderStyle = CopyStype;
            BtnOk.IsDefaultStyle = false;
        }
        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtValue.Focus();

            // Selecting zero characters at Length puts the caret after the prefilled text; for
            // example "Song" gives Select(4, 0), so typing adds to the end instead of replacing
            // the text.
            if (!string.IsNullOrEmpty(txtValue.Text))
            {
                int Count = txtValue.Text.Length;
                txtValue.Select(Count, 0);
            }

            SetButtonImage();
        }

        private void SetButtonImage()
        {
            ImgClose.ShowDown = "../Resource/FrameImg/close_active.png";
            ImgClose.ShowUp = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowMove = "../Resource/FrameImg/close_hover.png";
            ImgClose.ShowLeave = "../Resource/FrameImg/close.png";
        }

        private void BtnOk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnterText();
        }

        private void EnterText()
        {
            AddValue = txtValue.Text;

            // An empty value keeps the dialog open with the ITIP032 message, and AddValue has
            // already been overwritten with the empty text.
            if (string.IsNullOrEmpty(AddValue))
            {
                txtTips.Text = ResourceHelper.getInstence().GetMessage("ITIP032");
            }
            else
            {

                this.Close();
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Bound to KeyDown in the markup, so Return submits the same way as the OK button.
            if (e.Key == Key.Return)
            {
                EnterText();
            }
        }

        private void BtnCancel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void txtValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            ToolsHelper.Tool.FileValidate fileV = FileValidate.getInstence();

            // Only text that contains a forbidden character is rewritten, so ordinary typing
            // passes through untouched.
            if (fileV.CheckSpecialChar(txtValue.Text))
            {
                string strTips = ResourceHelper.getInstence().GetMessage("ITIP031") + @"(\ / : * ? "" < > |)";
                txtTips.Text = strTips;
                txtTips.Height = 15;
                // Assigning Text raises TextChanged again, so this handler runs a second time on
                // the replaced text.
                int caret = txtValue.CaretIndex;
                int oldLength = txtValue.Text.Length;
                txtValue.Text = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(txtValue.Text);
                int newCaret = caret - (oldLength - txtValue.Text.Length);
                txtValue.CaretIndex = newCaret < 0 ? 0 : newCaret;
            }
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
