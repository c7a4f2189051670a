/*
 * Shows a message box with a chosen set of buttons and reports which one was pressed. The
 * constructors only store the message, title, button set, optional worker thread and a
 * ConfirmStyle. Nothing is drawn until Window_Loaded, which sets the icon and fills in the text
 * and buttons through DecideWindowStyle. Once the text and button panel are laid out, their
 * SizeChanged handlers grow MainBorder to fit them. An answer flows through EnterMethod, which
 * closes the window, raises GetResultEvent and resumes the stored thread if it is suspended, while
 * FirmResult holds true for OK and false for Cancel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ralviTo.Control;
using System.Windows.Media;
using ToolsHelper;
using System.Threading;
using ralviTo.Classes;
using ToolsHelper.AppLoadImg;
using ralviTo.Classes.ResManager;

namespace ralviTo.Dialog
{
    public partial class ConfirmFrm : Window
    {
        /// <summary>
        /// Raised from EnterMethod after the window has closed, with OnOk or OnCancel.
        /// </summary>
        public delegate void GetResultHandle(CustomDialogResult cdr);
        public event GetResultHandle GetResultEvent;

        private string _tipsMessage, _tipsTitle;
        private ConfirmButton _cfbutton;
        /// <summary>
        /// Set only by the constructor that takes a Thread. If that thread is suspended when the
        /// user answers, EnterMethod resumes it.
        /// </summary>
        private Thread ThreadHandle;
        /// <summary>
        /// Read by DecideWindowStyle. Only TipsTitleAndButton and StyleAll apply _cfbutton; every
        /// other style leaves the buttons as the markup defines them.
        /// </summary>
        private ConfirmStyle _firmstyle;
        /// <summary>
        /// True after OK or Return and false after Cancel. Closing with the close image leaves it
        /// unchanged.
        /// </summary>
        public bool FirmResult
        {
            get;
            set;
        }

        public ConfirmFrm()
        {
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage)
        {
            // These fields are read only in Window_Loaded, so they may be stored before
            // InitializeComponent.
            this._tipsMessage = TipsMessage;
            this._firmstyle = ConfirmStyle.Tips;
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage, string TipsTitle)
        {
            this._tipsMessage = TipsMessage;
            this._tipsTitle = TipsTitle;
            this._firmstyle = ConfirmStyle.TipsAndTitle;
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage, string TipsTitle, ConfirmButton frimButton)
        {
            this._tipsMessage = TipsMessage;
            this._tipsTitle = TipsTitle;
            this._cfbutton = frimButton;
            this._firmstyle = ConfirmStyle.TipsTitleAndButton;
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage, string TipsTitle, Thread thread, ConfirmButton frimButton)
        {
            this._tipsMessage = TipsMessage;
            this._tipsTitle = TipsTitle;
            this.ThreadHandle = thread;
            this._cfbutton = frimButton;
            this._firmstyle = ConfirmStyle.TipsTitleAndButton;
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage, string TipsTitle, ConfirmButton frimButton, ConfirmIcon Icon)
        {
            this._tipsMessage = TipsMessage;
            this._tipsTitle = TipsTitle;
            this._cfbutton = frimButton;
            this._firmstyle = ConfirmStyle.StyleAll;
            this.InitializeComponent();
        }

        public ConfirmFrm(string TipsMessage, string TipsTitle, ConfirmIcon Icon)
        {
            this._tipsMessage = TipsMessage;
            this._tipsTitle = TipsTitle;
            this._firmstyle = ConfirmStyle.NoButton;
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The window icon comes from the path StartImg returns for ButtonIcon. Text and
            // buttons are filled only here, once the markup exists.
            StartImg StartInfo = StartImg.getInstence();
            string ICONPath = StartInfo.GetLoadImg(LoadImg.ButtonIcon);
            Uri u = new Uri(ICONPath, UriKind.RelativeOrAbsolute);
            this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(u);
            DecideWindowStyle();
            SetButtonImage();
            ralviTo.Classes.StatisticsTool.SetWindowClose(ImgClose);
        }

        private void DecideWindowStyle()
        {
            // The shown title is always the product name, which replaces any title passed to a
            // constructor.
            _tipsTitle = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
            switch (_firmstyle)
            {
                case ConfirmStyle.Tips:
                    {
                        this.TipsTitle.Text = _tipsTitle;
                        this.ProDescribe.Text = _tipsMessage;
                        break;
                    }
                case ConfirmStyle.TipsAndTitle:
                    {
                        this.TipsTitle.Text = _tipsTitle;
                        this.ProDescribe.Text = _tipsMessage;
                        break;
                    }
                case ConfirmStyle.TipsTitleAndButton:
                    {
                        this.TipsTitle.Text = _tipsTitle;
                        this.ProDescribe.Text = _tipsMessage;
                        DecideButtonStyle(_cfbutton);
                        break;
                    }
                case ConfirmStyle.StyleAll:
                    {
                        this.TipsTitle.Text = _tipsTitle;
                        this.ProDescribe.Text = _tipsMessage;
                        DecideButtonStyle(_cfbutton);
                        break;
                    }
                case ConfirmStyle.NoButton:
                    {
                        this.TipsTitle.Text = _tipsTitle;
                        this.ProDescribe.Text = _tipsMessage;
                        break;
                    }
            }
        }

        /// <summary>
        /// Labels and sizes the two buttons for the given set. A value that matches none of the
        /// four cases leaves SetSizeFlag false and both buttons as the markup defines them.
        /// </summary>
        private void DecideButtonStyle(ConfirmButton firmButton)
        {
            bool SetSizeFlag = false;
            string BtnOkText = "";
            string BtnCloseText = "";
            // The Ok test is followed by a plain if rather than else if, but none of the later
            // tests match Ok, so its texts survive.
            if (firmButton == ConfirmButton.OK)
            {
                BtnOkText = "Ok";
                BtnCloseText = "";
                SetSizeFlag = true;
            }
            if (firmButton == ConfirmButton.OKCancel)
            {
                BtnOkText = "Ok";
                BtnCloseText = "Cancel";
                SetSizeFlag = true;
            }
            else if (firmButton == ConfirmButton.YesNo)
            {
                BtnOkText = "Yes";
                BtnCloseText = "No";
                SetSizeFlag = true;
            }
            else if (firmButton == ConfirmButton.RetryCancel)
            {
                BtnOkText = "Retry";
                BtnCloseText = "Cancel";
                SetSizeFlag = true;
            }
            if (SetSizeFlag)
            {
                this.BtnBtnOk.Text = BtnOkText;
                this.BtnBtnNO.Text = BtnCloseText;
                this.BtnOk.Width = 76;
                this.BtnOk.Height = 26;
                // With Ok only, BtnClose gets an empty label and no size here, so only BtnOk is
                // set to 76 by 26.
                if (firmButton != ConfirmButton.OK)
                {
                    this.BtnClose.Width = 76;
                    this.BtnClose.Height = 26;
                }
            }
        }

        private ImageSource ReturnIconPath(string IconName)
        {
            string ImgPath = string.Format(@"/Resource/ConfirmIcon/{0}", IconName);
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(ImgPath, UriKind.Relative));
        }

        /// <summary>
        /// Answers Cancel through EnterMethod, so OnCancel is raised and a suspended thread is resumed.
        /// </summary>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EnterMethod(CustomDialogResult.OnCancel);
            return;
        }

        private void DragMovePanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void WinTop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            object obj = e.OriginalSource;
            if (obj.GetType().Name == "TextBlock")
            {
                TextBlock Tblock = (TextBlock)obj;
                if (Tblock.Name == "TipsTitle")
                {
                    DragMove();
                }
            }
        }

        private void ProDescribe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fits the outer border to its parts. For example, text 40, button panel 30, margins
            // 10 and 10 and a title bar of 30 give 40 + 30 + 10 + 10 + 30 + 10 = 130.
            MainBorder.Height = e.NewSize.Height + PanelButton.ActualHeight + PanelButton.Margin.Top + PanelButton.Margin.Bottom + TipsBorder.ActualHeight + 10;
        }

        private void PanelButton_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Uses the same sum as ProDescribe_SizeChanged, but takes the panel's new height from
            // the event and the text's height from ActualHeight, since either one may be laid out
            // last.
            MainBorder.Height = ProDescribe.ActualHeight + e.NewSize.Height + PanelButton.Margin.Top + PanelButton.Margin.Bottom + TipsBorder.ActualHeight + 10;
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void SetButtonImage()
        {
            BorderStyle CopyStype = new BorderStyle(true);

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

        private void BtnOk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FirmResult = true;
            EnterMethod(CustomDialogResult.OnOk);
        }

        private void EnterMethod(CustomDialogResult DialogResult)
        {
            // The window closes before the result is reported, so GetResultEvent handlers run with
            // the dialog already gone.
            this.Close();
            if (GetResultEvent != null)
            {
                GetResultEvent(DialogResult);
            }
            // ThreadState is a set of flags, so the Suspended bit is masked out. Calling Resume on
            // a thread that is not suspended would throw ThreadStateException.
            if ((ThreadHandle != null) && ((ThreadHandle.ThreadState & ThreadState.Suspended) == ThreadState.Suspended))
            {
                ThreadHandle.Resume();
            }
        }

        private void BtnClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FirmResult = false;
            EnterMethod(CustomDialogResult.OnCancel);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Return counts as OK whatever button set is shown, including YesNo and RetryCancel.
            if (e.Key == Key.Return)
            {
                FirmResult = true;
                EnterMethod(CustomDialogResult.OnOk);
            }
        }
    }
}
