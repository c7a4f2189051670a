namespace ralviTo.Dialog
{
    using IPhoneConnector;
    using ralviTo.Classes;
    using ralviTo.Classes.ProcedureCtrl;
    using ralviTo.Classes.ResManager;
    using ralviTo.Control;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using ToolsHelper.AppLoadImg;

    public class MessageFrm : Window, IComponentConnector
    {
        private string _messageText;
        private bool _isShowProgress;
        private bool _isclose;
        private bool _isButton;
        internal Border MainBorder;
        internal Border TipsBorder;
        internal StackPanel WinTitle;
        internal TextBlock txtTitle;
        internal MyButton ImgClose;
        internal TextBlock ProDescribe;
        internal MyBorder BtnOk;
        private bool _contentLoaded;
        private DispatcherTimer tm = new DispatcherTimer();
        private double _closeTime = 1000.0;

        public event CompleteFsSuccessHandle CompleteFsSuccessEvent;

        public event CompleteSuccessHandle CompleteSuccessEvent;

        public MessageFrm()
        {
            this.InitializeComponent();
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        private void BtnOk_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        private void InitEvent()
        {
            this.Procedure.InitProcedureEvent += new AbstractProcedure.InitProcedureHandler(this.OnInitProcedureEvent);
            this.Procedure.DoProcedureEvent += new AbstractProcedure.DoProcedureHandler(this.OnDoProcedureEvent);
            this.Procedure.ErrorEvent += new AbstractProcedure.ErrorHandler(this.OnErrorEvent);
            this.Procedure.CompeleteProcedureEvent += new AbstractProcedure.CompeleteProcedureHandler(this.OnCompeleteProcedureEvent);
            this.Procedure.CompeleteFileSystemEvent += new AbstractProcedure.CompeleteFileSystemHandler(this.Procedure_CompeleteFileSystemEvent);
            this.Procedure.StartProcedure();
        }

        private void OnCompeleteProcedureEvent(string message)
        {
            if (!string.IsNullOrEmpty(message))
            {
                this.Dispatcher.Invoke(new Action(() => this.ProDescribe.Text = message), new object[0]);
                Thread.Sleep(700);
            }
            this.UnInitEvent();
            if (this.CompleteSuccessEvent != null)
            {
                this.CompleteSuccessEvent();
            }
        }

        private void OnDoProcedureEvent(string message)
        {
            this.Dispatcher.Invoke(new Action(() => this.ProDescribe.Text = message), new object[0]);
        }

        private void OnErrorEvent(string message)
        {
            this.Dispatcher.Invoke(new Action(() => this.ProDescribe.Text = message), new object[0]);
        }

        private void OnInitProcedureEvent(string message)
        {
            this.Dispatcher.Invoke(new Action(() => this.ProDescribe.Text = message), new object[0]);
        }

        private void OnTick(object sender, EventArgs e)
        {
            this.tm.Stop();
            base.Close();
        }

        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.DragMove();
        }

        private void Procedure_CompeleteFileSystemEvent(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder)
        {
            this.UnInitEvent();
            this.Dispatcher.Invoke(new Action(() => this.ProDescribe.Text = ResourceHelper.getInstence().GetMessage("BMTIP015")), new object[0]);
            if (this.CompleteFsSuccessEvent != null)
            {
                this.CompleteFsSuccessEvent(UpdateDate, DeleteObject, DeleteFolder);
            }
        }

        private void ProDescribe_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this._isButton)
            {
                this.MainBorder.Height = ((this.TipsBorder.ActualHeight + e.NewSize.Height) + this.BtnOk.ActualHeight) + 40.0;
            }
            else
            {
                this.MainBorder.Height = (this.TipsBorder.ActualHeight + e.NewSize.Height) + 20.0;
            }
        }

        private void SetButtonImage()
        {
            this.ImgClose.ShowDown = "../Resource/FrameImg/close_active.png";
            this.ImgClose.ShowUp = "../Resource/FrameImg/close_hover.png";
            this.ImgClose.ShowMove = "../Resource/FrameImg/close_hover.png";
            this.ImgClose.ShowLeave = "../Resource/FrameImg/close.png";
            this.SetButtonStyle();
        }

        private void SetButtonStyle()
        {
            BorderStyle style = new BorderStyle(true) {
                BorderDown = new LinearGradientBrush(Color.FromRgb(0x2b, 0x5d, 0xb5), Color.FromRgb(0x53, 180, 0xf5), new Point(0.5, 0.0), new Point(0.5, 1.0)),
                BorderMove = new LinearGradientBrush(Color.FromRgb(0x97, 0xd1, 0xf8), Color.FromRgb(0x3e, 0x83, 0xd5), new Point(0.5, 0.0), new Point(0.5, 1.0)),
                BorderUp = new LinearGradientBrush(Color.FromRgb(0x97, 0xd1, 0xf8), Color.FromRgb(0x3e, 0x83, 0xd5), new Point(0.5, 0.0), new Point(0.5, 1.0)),
                BorderLeave = new LinearGradientBrush(Color.FromRgb(0x53, 180, 0xf5), Color.FromRgb(0x2b, 0x5d, 0xb5), new Point(0.5, 0.0), new Point(0.5, 1.0)),
                BorderBrushStyle = new SolidColorBrush(Color.FromRgb(0x2f, 0x67, 0xbd))
            };
            this.BtnOk._borderStyle = style;
            this.BtnOk.IsDefaultStyle = false;
        }

        private void ShowMessage(string MessageInfo)
        {
            this.ProDescribe.Text = MessageInfo;
        }

        private void UnInitEvent()
        {
            this.Procedure.InitProcedureEvent -= new AbstractProcedure.InitProcedureHandler(this.OnInitProcedureEvent);
            this.Procedure.DoProcedureEvent -= new AbstractProcedure.DoProcedureHandler(this.OnDoProcedureEvent);
            this.Procedure.ErrorEvent -= new AbstractProcedure.ErrorHandler(this.OnErrorEvent);
            this.Procedure.CompeleteProcedureEvent -= new AbstractProcedure.CompeleteProcedureHandler(this.OnCompeleteProcedureEvent);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (this._isButton)
            {
                this.SetButtonImage();
            }
            this.Icon = BitmapFrame.Create(new Uri(StartImg.getInstence().GetLoadImg(LoadImg.symeVex), UriKind.RelativeOrAbsolute));
            if (this._isclose)
            {
                this.tm.Tick += new EventHandler(this.OnTick);
                this.tm.Interval = TimeSpan.FromMilliseconds(this._closeTime);
                this.tm.Start();
            }
            if (this.Procedure != null)
            {
                this.InitEvent();
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
                case 1:
                    ((MessageFrm) target).Loaded += new RoutedEventHandler(this.Window_Loaded);
                    return;

                case 2:
                    this.MainBorder = (Border) target;
                    return;

                case 3:
                    this.TipsBorder = (Border) target;
                    return;

                case 4:
                    this.WinTitle = (StackPanel) target;
                    this.WinTitle.MouseLeftButtonDown += new MouseButtonEventHandler(this.Panel_MouseLeftButtonDown);
                    return;

                case 5:
                    this.txtTitle = (TextBlock) target;
                    return;

                case 6:
                    this.ImgClose = (MyButton) target;
                    this.ImgClose.MouseLeftButtonUp += new MouseButtonEventHandler(this.ImgClose_MouseLeftButtonUp);
                    return;

                case 7:
                    this.ProDescribe = (TextBlock) target;
                    this.ProDescribe.SizeChanged += new SizeChangedEventHandler(this.ProDescribe_SizeChanged);
                    return;

                case 8:
                    this.BtnOk = (MyBorder) target;
                    this.BtnOk.MouseLeftButtonUp += new MouseButtonEventHandler(this.BtnOk_MouseLeftButtonUp);
                    return;
            }
            this._contentLoaded = true;
        }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (!this._contentLoaded)
            {
                this._contentLoaded = true;
                Application.LoadComponent(this, new Uri("/ralviTo;component/dialog/messagefrm.xaml", UriKind.Relative));
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never), GeneratedCode("PresentationBuildTasks", "4.0.0.0"), DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        private AbstractProcedure Procedure { get; set; }

        public MessageFrm(string MessageInfo, bool IsClose)
        {
            this._messageText = MessageInfo;
            this.InitializeComponent();
            this._isclose = IsClose;
            this.ShowMessage(this._messageText);
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(ralviTo.Classes.ProcedureCtrl.AbstractProcedure procedure)
        {
            this.Procedure = procedure;
            this.InitializeComponent();
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(string MessageInfo, bool IsClose, double CloseTime)
        {
            this._messageText = MessageInfo;
            this.InitializeComponent();
            this._isclose = IsClose;
            this._closeTime = CloseTime;
            this.ShowMessage(this._messageText);
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(string MessageInfo, bool IsClose, bool IsButton)
        {
            this._messageText = MessageInfo;
            this.InitializeComponent();
            this._isclose = IsClose;
            this._isButton = IsButton;
            this.ShowMessage(this._messageText);
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(ralviTo.Classes.ProcedureCtrl.AbstractProcedure procedure, bool IsClose)
        {
            this.Procedure = procedure;
            this.InitializeComponent();
            this._isclose = IsClose;
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(string MessageInfo, bool IsClose, bool IsButton, double CloseTime)
        {
            this._messageText = MessageInfo;
            this.InitializeComponent();
            this._isclose = IsClose;
            this._isButton = IsButton;
            this._closeTime = CloseTime;
            this.ShowMessage(this._messageText);
            this.txtTitle.Text = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName;
        }

        public MessageFrm(string MessageInfo, string MessageTitle, bool Messages)
        {
            this.InitializeComponent();
            this._messageText = MessageInfo;
            this.txtTitle.Text = MessageTitle;
            this._isShowProgress = Messages;
            this.ShowMessage(this._messageText);
        }

        public delegate void CompleteFsSuccessHandle(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder);

        public delegate void CompleteSuccessHandle();
    }
}
