/*
 * An abstract base view model for the transfer window; subclasses implement StartProgress and
 * StopProgress to run the actual work. It keeps the bindable display state for the window:
 * target-device icon, titles, elapsed time and progress values. Call order: construct it with an
 * OperatingType, which resets shared results, then assign targetPod, then call InitTransferWinodow
 * to choose the icon. During the run, a DispatcherTimer updates ProgressTime each second, and
 * ProgressAnimation animates AnimationBorder's Width towards ProgressValue. An integer type picks
 * one of three animation controls. When finished, call CloseTimer, CloseTransferWindow and
 * OnReleaseData to stop the timer, close windows and drop shared data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.Transfer.ResultData;
using CalrivioPodLib.Transfer;

using System.Windows.Media.Animation;
using System.Windows.Threading;
using ToolsHelper.Tool;

using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.Model;
using TransferUI.Transfer.PrepareData;
using TransferUI.Transfer;
using TransferUI.View;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.View.Windows.TransferControl;

namespace TransferUI.ViewModel.WindowViewModel
{
    public abstract class TransferViewModel : ViewModelBase
    {
        #region 声明变量

        /// <summary>
        /// The device the transfer targets. GetTargetImagePath reads its family to choose the icon,
        /// and CheckIsSyncDevice reads its iOS version. When it is null, the icon comes from the
        /// device selected in the main window.
        /// </summary>
        public IPod targetPod;
        public IPod sourcePod;
        public double TotalCount { get; set; }
        public double CurrCount { get; set; }
        public double TransCount { get; set; }
        public TransferWindow transferWindow = null;
        /// <summary>
        /// The category of the view that opened the transfer. ConvertViewEnum maps it to a library
        /// node, and StartTransferAnimation passes it to the transfer control.
        /// </summary>
        public MenuItemCategory menuItem = MenuItemCategory.Music; //哪个窗口打开
        private bool _isUserCloseWindow = true; //移除传输成功或失败页面按钮
        public bool IsCloneTransfer
        {
            get { return _isCloneTransfer; }
            set { _isCloneTransfer = value; }
        }
        public bool IsUserCloseWindow
        {
            get { return _isUserCloseWindow; }
            set { _isUserCloseWindow = value; }
        } // 用户是否关闭了窗体
        /// <summary>
        /// The element whose Width ProgressAnimation animates towards ProgressValue. While it is
        /// null, ProgressAnimation does nothing and ReInitProgress only resets the mini value.
        /// </summary>
        public Border AnimationBorder;
        /// <summary>
        /// The storyboard driving AnimationBorder. It becomes null once a run completes in the
        /// stopped state or ReInitProgress clears it.
        /// </summary>
        private Storyboard _progressSboard = null;
        public double ProgramWidth;
        public double MiniProgressWidth;
        private OperatingType _transferType;
        public OperatingType TransferType
        {
            set { _transferType = value; }
            get { return _transferType; }
        }
        private bool _isCloneTransfer = false;
        /// <summary>
        /// The selector shared by StartTransferAnimation and CloseTransferAnimation: 0 means the
        /// transfer control, 1 the analysis control, and any other value the convert control.
        /// </summary>
        private int _currAnimation = 0;
        private bool _transComplete = false;
        private bool _isRefreshData = false;
        /// <summary>
        /// Seconds counted by OnTick. StartTransferTimer does not reset it, so starting again on
        /// the same instance continues from the earlier count.
        /// </summary>
        private long _totalTick = 0;
        private System.Windows.Threading.DispatcherTimer _timer;
        private TransferControl _transferTemplete;
        private AnalysisControl _analysTemplete;
        private ConvertControl _convertTemplete;

        private string _secondStepText;//错误，警告时，显示错误信息
        private Visibility _percentVisible = Visibility.Collapsed;//进度条百分比 隐藏到最大
        private Visibility _copyPanelVisible; //整个拷贝窗体容器
        private Visibility _parsePanelVisible = Visibility.Collapsed;//解析容器
        private Visibility _convertVisible = Visibility.Collapsed;//转换UI视图
        private Visibility _msgVisible = Visibility.Collapsed;//错误
        private Visibility _progressVisible;//进度条大窗体
        private Visibility _progressStepTextVisible;//进度大容器
        private Visibility _switchButton = Visibility.Collapsed; //切换按钮
        private Visibility _isShowTransferDetail;
        private string _parseMessage = "";//解析状态文字
        private bool _isStopProgram = false;//是否停止或者关闭主程序

        private string _targetImage = "";//传输端图片
        /// <summary>
        /// 124 by 124 is the device-icon size. ControlTargetImage restores it after
        /// StartTransferAnimation switches to 40 by 48 for the conversion file icon.
        /// </summary>
        private double _imageHeight = 124;//图片显示高度
        private double _imageWidth = 124;//图片显示宽度

        private string _messageTitle = ""; //状态标题精简版
        private string _messageFullTitle = ""; //详细版
        private string _progressText = ""; //进度条文字
        private string _progressTime = "00:00";//进度条时间
        private string _progressItem = "";//进度文件标题
        private double _progressValue = 0;//进度条长度
        private double _progressMiniValue = 0;//进度条长度，显示最小化文件传输进度
        private string _progressValText = "";//进度条文本信息，显示多少百分比
        private string _hyperlinkText = "Detailed";//详细

        private TransferUI.View.Windows.CloneWindow transferWinObject = null;

        public TransferUI.View.Windows.CloneWindow TransferWinObject
        {
            get { return transferWinObject; }
            set { transferWinObject = value; }
        }
        #endregion

        #region 属性
        /// <summary>
        /// This property and IsRefreshData raise no PropertyChanged, unlike the display properties
        /// that follow.
        /// </summary>
        public bool TransComplete
        {
            get { return _transComplete; }
            set { _transComplete = value; }
        }
        public bool IsRefreshData
        {
            get { return _isRefreshData; }
            set { _isRefreshData = value; }
        }
        /// <summary>
        /// The three animation controls are recreated by StartTransferAnimation and set to null by
        /// OnReleaseData. The notification lets the bound view swap the hosted control.
        /// </summary>
        public TransferControl TransferTemplete
        {
            get { return _transferTemplete; }
            set { _transferTemplete = value; OnPropertyChanged("TransferTemplete"); }
        }
        public AnalysisControl AnalysTemplete
        {
            get { return _analysTemplete; }
            set { _analysTemplete = value; OnPropertyChanged("AnalysTemplete"); }
        }
        public ConvertControl ConvertTemplete
        {
            get { return _convertTemplete; }
            set { _convertTemplete = value; OnPropertyChanged("ConvertTemplete"); }
        }
        /// <summary>
        ///  第二排文字，记载发生错误时的信息
        /// </summary>
        public string SecondStepText
        {
            set { _secondStepText = value; OnPropertyChanged("SecondStepText"); }
            get { return _secondStepText; }
        }
        /// <summary>
        ///  进度条%，为了找出一个像样的界面
        /// </summary>
        public Visibility PercentVisible
        {
            set { _percentVisible = value; OnPropertyChanged("PercentVisible"); }
            get { return _percentVisible; }
        }
        /// <summary>
        /// 拷贝窗体或者转换时的窗体
        /// </summary>
        public Visibility CopyPanelVisible
        {
            set { _copyPanelVisible = value; OnPropertyChanged("CopyPanelVisible"); }
            get { return _copyPanelVisible; }
        }
        /// <summary>
        /// 文件分析，数据准备填充的容器
        /// </summary>
        public Visibility ParsePanelVisible
        {
            set { _parsePanelVisible = value; OnPropertyChanged("ParsePanelVisible"); }
            get { return _parsePanelVisible; }
        }
        /// <summary>
        /// 转换中
        /// </summary>
        public Visibility ConvertVisible
        {
            set { _convertVisible = value; OnPropertyChanged("ConvertVisible"); }
            get { return _convertVisible; }
        }
        /// <summary>
        /// 状态信息容器
        /// </summary>
        public Visibility MsgVisible
        {
            set { _msgVisible = value; OnPropertyChanged("MsgVisible"); }
            get { return _msgVisible; }
        }

        /// <summary>
        /// 进度条掩藏容器最下面的
        /// </summary>
        public Visibility ProgressVisible
        {
            set { _progressVisible = value; OnPropertyChanged("ProgressVisible"); }
            get { return _progressVisible; }
        }
        /// <summary>
        /// 进度大容器最下面的
        /// </summary>
        public Visibility ProgressStepTextVisible
        {
            set { _progressStepTextVisible = value; OnPropertyChanged("ProgressStepTextVisible"); }
            get { return _progressStepTextVisible; }
        }
        /// <summary>
        /// 按钮显示区域
        /// </summary>
        public Visibility SwitchButton
        {
            set { _switchButton = value; OnPropertyChanged("SwitchButton"); }
            get { return _switchButton; }
        }
        /// <summary>
        /// 是否大窗体显示
        /// </summary>
        public Visibility IsShowTransferDetail
        {
            set { _isShowTransferDetail = value; OnPropertyChanged("IsShowTransferDetail"); }
            get { return _isShowTransferDetail; }
        }
        /// <summary>
        /// 当前解析文件名称
        /// </summary>
        public string ParseMessage
        {
            set { _parseMessage = value; OnPropertyChanged("ParseMessage"); }
            get { return _parseMessage; }
        }
        /// <summary>
        /// 通知传输服务程序是否停止或者关闭主程序 true 代表关闭或停止
        /// </summary>
        public bool IsStopProgram
        {
            set { _isStopProgram = value; }
            get { return _isStopProgram; }
        }
        /// <summary>
        /// 目标盘,icon图片
        /// </summary>
        public string TargetImage
        {
            set { _targetImage = value; OnPropertyChanged("TargetImage"); }
            get { return _targetImage; }
        }
        /// <summary>
        /// 目标图片显示高度
        /// </summary>
        public double ImageHeight
        {
            set { _imageHeight = value; OnPropertyChanged("ImageHeight"); }
            get { return _imageHeight; }
        }
        /// <summary>
        /// 目标图片显示的宽度
        /// </summary>
        public double ImageWidth
        {
            set { _imageWidth = value; OnPropertyChanged("ImageWidth"); }
            get { return _imageWidth; }
        }
        /// <summary>
        /// 大标题，也就是提示语修改后的时候
        /// </summary>
        public string MessageTitle
        {
            set { _messageTitle = value; OnPropertyChanged("MessageTitle"); }
            get { return _messageTitle; }
        }
        /// <summary>
        /// 大标题，也就是提示语 修改后 当进度条全拉开后的时候
        /// </summary>
        public string MessageFullTitle
        {
            set { _messageFullTitle = value; OnPropertyChanged("MessageFullTitle"); }
            get { return _messageFullTitle; }
        }
        /// <summary>
        /// 进度条文本，也是提示语，没修改
        /// </summary>
        public string ProgressText
        {
            set { _progressText = value; OnPropertyChanged("ProgressText"); }
            get { return _progressText; }
        }
        /// <summary>
        /// 花费的时间
        /// </summary>
        public string ProgressTime
        {
            set { _progressTime = value; OnPropertyChanged("ProgressTime"); }
            get { return _progressTime; }
        }
        /// <summary>
        /// 当前传输项目的标题，例如歌曲名，视频标题
        /// </summary>
        public string ProgressItem
        {
            set { _progressItem = value; OnPropertyChanged("ProgressItem"); }
            get { return _progressItem; }
        }
        /// <summary>
        /// 进度条宽度
        /// </summary>
        public double ProgressValue
        {
            set { _progressValue = value; OnPropertyChanged("ProgressValue"); }
            get { return _progressValue; }
        }
        /// <summary>
        /// 进度条宽度，最小化显示的进度
        /// </summary>
        public double ProgressMiniValue
        {
            set { _progressMiniValue = value; OnPropertyChanged("ProgressMiniValue"); }
            get { return _progressMiniValue; }
        }
        /// <summary>
        /// 进度条上显示进度值
        /// </summary>
        public string ProgressValText
        {
            set { _progressValText = value; OnPropertyChanged("ProgressValText"); }
            get { return _progressValText; }
        }
        /// <summary>
        /// 超链接显示文字
        /// </summary>
        public string HyperlinkText
        {
            set { _hyperlinkText = value; OnPropertyChanged("HyperlinkText"); }
            get { return _hyperlinkText; }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// Leaves TransferType at its default value and the progress texts empty. Only the other
        /// constructor fills the wait text and releases earlier results.
        /// </summary>
        public TransferViewModel() : base()
        {

        }

        public TransferViewModel(OperatingType transferType)
        {
            this.TransferType = transferType;
            // The same localized wait text goes into both ProgressText and ProgressItem, so both
            // lines show something before the first item is reported. MessageTitle stays empty.
            string titleName = LanguageResManager.GetResourceValue("MSG_wait");
            MessageTitle = "";
            ProgressText = titleName;
            ProgressItem =titleName;

            TransComplete = false;//传输成功
            // Data left in the shared ResultDataManager instance is released before the new
            // transfer begins, so results from an earlier run are not mixed in.
            ResultDataManager resultDataManager = ResultDataManager.getInstence();
            resultDataManager.ReleaseResultData();
        }

        /// <summary>
        /// For Import, toDevice and Clone, the icon comes from targetPod. Assign targetPod first,
        /// or the icon falls back to the device selected in the main window.
        /// </summary>
        public void InitTransferWinodow()
        {
            ControlTargetImage(TransferType);
        }
        #endregion

        /// <summary>
        /// Subclasses supply the start and stop of the real transfer. This class only provides the
        /// shared display state, animations and cleanup.
        /// </summary>
        public abstract void StartProgress();

        public abstract void StopProgress();

        #region 外部调用方式

        /// <summary>
        /// 转换出 iPod CalrivioPodLib.CommonEnum.Nodes 节点
        /// </summary>
        /// <returns></returns>
        public Nodes ConvertViewEnum()
        {
            // The System view maps straight to all files. Every other category goes through the
            // name-based mapping.
            if (menuItem == MenuItemCategory.System)
            {
                return Nodes.AllFile;
            }
            return ToolsHelperView.ConvertNodesEnumByName(menuItem);
        }


        #region 进度条设置
        /// <summary>
        ///  传输时设置  目标端设备图片
        /// </summary>
        /// <param name="operateType"></param>
        public void ControlTargetImage(OperatingType operateType)
        {
            LogMessager.WriteInfo("Control OperatingType " + operateType.ToString());
            // The size is reset on every call because the conversion animation shrinks the icon to
            // 40 by 48.
            ImageWidth = 124;//图片显示宽度
            ImageHeight = 124;//图片显示高度
            switch (operateType)
            {
                case OperatingType.toiTunes:
                    TargetImage = @"/Resources/Image/TransferWindow/tfw_itunes.png";
                    break;
                case OperatingType.toPC:
                    TargetImage = @"/Resources/Image/TransferWindow/tfw_pc.png";
                    break;
                case OperatingType.Import:
                    TargetImage = GetTargetImagePath();
                    break;
                case OperatingType.toDevice:
                    TargetImage = GetTargetImagePath();
                    break;
                case OperatingType.Clone:
                    TargetImage = GetTargetImagePath();
                    break;
                // Export leaves TargetImage unchanged, so whatever icon was set before, or the
                // initial empty string, stays in place.
                case OperatingType.Export:
                    break;
            }
        }

        /// <summary>
        ///  设备 图标  icon
        /// </summary>
        /// <returns></returns>
        private string GetTargetImagePath()
        {
            string defaultImgPath = "";
            string family = "";
            try
            {
                // The target device is checked first. Otherwise the device currently selected in
                // the main window supplies the family name.
                if (targetPod != null && targetPod.DeviceInfo != null)
                {
                    family = targetPod.DeviceInfo.Family.ToString();//获取设备型号
                }
                else
                {
                    MainWindowViewModel _mainWindowVM = MainViewManager.getInstence().MainWindowVM;
                    if (_mainWindowVM != null && _mainWindowVM.CurrDeviceVM != null)
                    {
                        IPod _pod = _mainWindowVM.CurrDeviceVM.iPod;
                        if (_pod != null && _pod.DeviceInfo != null)
                        {
                            family = _pod.DeviceInfo.Family.ToString();//获取设备型号
                        }
                    }
                }
                // With no family name, the iPhone icon is used. Otherwise the name is lowercased
                // and matched by substring in order, and the first match wins. For example, a
                // family of IPod_Nano becomes ipod_nano and selects tfw_ipod2.png. Unmatched names
                // also get the iPhone icon.
                if (String.IsNullOrEmpty(family))
                {
                    family = "iphone";
                }
                else
                {
                    family = family.ToLower();
                }
                if (family.Contains("ipad"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipad.png";
                }
                else if (family.Contains("iphone"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_iphone.png";
                }
                else if (family.Contains("ipod_touch"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod.png";
                }
                else if (family.Contains("ipod_classic"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod2.png";
                }
                else if (family.Contains("ipod_nano"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod2.png";
                }
                else if (family.Contains("ipod_shuffle"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod2.png";
                }
                else if (family.Contains("ipod_mini"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod2.png";
                }
                else if (family.Contains("ipod_gen"))
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_ipod2.png";
                }
                else
                {
                    defaultImgPath = @"/Resources/Image/TransferWindow/tfw_iphone.png";
                }
            }
            catch (Exception exc)
            {
                // Any exception is logged and the method returns the empty path, which leaves
                // TargetImage blank.
                LogMessager.WriteInfo(string.Format("Stack:{0},Message:{1}", exc.StackTrace, exc.Message));
            }
            return defaultImgPath;
        }
        #endregion

        /// <summary>
        /// Returns true only for an iOS target whose major version is 5 or higher. For example,
        /// version 4.3.5 gives 4 and false, and 7.1 gives 7 and true. If the version cannot be read
        /// or parsed, the major version is taken as 8, so the result is true. A non-iOS target or a
        /// null targetPod gives false.
        /// </summary>
        public bool CheckIsSyncDevice()
        {
            if (targetPod == null)
                return false;
            if (targetPod.DeviceInfo.IsIosDevice == true)
            {
                int len = 8;
                try
                {
                    string ver = targetPod.DeviceInfo.Version;
                    string vh = ver.Split('.')[0];
                    len = Convert.ToInt32(vh);
                }
                catch (Exception exc)
                {
                    len = 8;
                    LogMessager.WriteInfo("target Pod Version Is Null. Exception:" + exc.Message);
                }
                if (len < 5)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
        #endregion


        #region 公共方法
        /// <summary>
        /// Looks up message as a resource key and falls back to the key itself when the lookup is
        /// empty. The key MSG_COM_Transfer_Result is redirected to MSG_Transfer_Success. With
        /// arguments, the text is used as a composite format string: a resource "{0} items copied"
        /// with parms 3 gives "3 items copied". With an empty argument list, nothing is formatted
        /// and braces stay as written.
        /// </summary>
        public string GetMessageText(string message, params object[] parms)
        {
            string text = "";
            if (parms != null && !String.IsNullOrEmpty(message))
            {
                if (message == "MSG_COM_Transfer_Result")
                {
                    text = LanguageResManager.GetResourceValue("MSG_Transfer_Success");
                }
                else
                { 
                    text = LanguageResManager.GetResourceValue(message); 
                }
                
                if (String.IsNullOrEmpty(text))
                {
                    text = message;
                }
                if (parms.Length > 0)
                {
                    text = string.Format(text, parms);
                }
            }
            else
            {
                // This branch is reached when parms is passed as an explicit null or message is
                // null or empty. The text is only looked up, never formatted.
                text = LanguageResManager.GetResourceValue(message);
                if (String.IsNullOrEmpty(text))
                {
                    text = message;
                }
            }
            return text;
        }

        public void SetIsShowTransferDetail(bool isShowDetail)
        {
            IsShowTransferDetail = isShowDetail ? Visibility.Visible : Visibility.Collapsed;
        }

        #region 控制文本，进度条显示

        /// <summary>
        /// 启动拷贝时间记录器，显示花费时间
        /// </summary>
        public void StartTransferTimer()
        {
            // A DispatcherTimer raises Tick on the UI thread, so OnTick can set the bound
            // ProgressTime directly. Each call creates a new timer, and CloseTimer stops only the
            // most recent one.
            _timer = new System.Windows.Threading.DispatcherTimer();
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(1);//传输意境计时
            _timer.Start();

        }

        // Called on a tick event of the timer
        void OnTick(object sender, EventArgs e)
        {
            // Each tick adds one second, and the library helper formats the total seconds,
            // replacing the initial 00:00 text.
            _totalTick++;
            this.ProgressTime = CalrivioPodLib.Parsers.Helpers.GetTimeString(_totalTick);
        }

        /// <summary>
        /// 2013-8-12 update 关闭计数器
        /// </summary>
        public void CloseTimer()
        {
            if (_timer != null)
            {
                // Stopping the timer ends the ticks. The timer field stays assigned, and a full
                // garbage collection is requested afterwards.
                _timer.Stop();
                GC.Collect();
            }
        }

        public void ReInitProgress()
        {
            // Runs on the UI thread because it touches AnimationBorder. Removing the storyboard
            // drops its animated Width, so the reset to 0 takes effect; the mini progress value is
            // then zeroed too.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (_progressSboard != null)
                {
                    _progressSboard.Remove(AnimationBorder);
                    _progressSboard = new Storyboard();
                    _progressSboard = null;
                }
                if (AnimationBorder != null)
                {
                    AnimationBorder.Width = 0;
                }
                ProgressMiniValue = 0;
            }));
        }

        /// <summary>
        /// 进度条动画
        /// </summary>
        public void ProgressAnimation()
        {
            if (AnimationBorder == null)
                return;

            // The border is registered under a name only while the storyboard starts, and the name
            // is unregistered right after Begin.
            AnimationBorder.RegisterName("progressAnimation", AnimationBorder);

            // Animates from the current Width to ProgressValue over 0.3 seconds. For example,
            // Width 80 and ProgressValue 120 widen the bar by 40 in 0.3 seconds. A call during a
            // running animation starts from whatever Width reads at that moment.
            DoubleAnimation progressAnimation = new DoubleAnimation(AnimationBorder.Width, ProgressValue, new System.Windows.Duration(TimeSpan.FromSeconds(0.3)));

            System.Windows.Media.Animation.Storyboard.SetTargetProperty(progressAnimation,
                                                new PropertyPath(System.Windows.FrameworkElement.WidthProperty));

            _progressSboard = new Storyboard();
            _progressSboard.Children.Add(progressAnimation);
            _progressSboard.Completed += new EventHandler(storyboard_Completed);
            // Starting with isControllable true is what lets the later Remove calls in
            // storyboard_Completed and ReInitProgress act on this storyboard.
            _progressSboard.Begin(AnimationBorder, true);

            AnimationBorder.UnregisterName("progressAnimation");
        }

        void storyboard_Completed(object sender, EventArgs e)
        {
            if (_progressSboard != null)
            {
                // Removing the storyboard takes away its animated value and returns Width to its
                // local value. So when the clock has stopped, the target is written as a local
                // value to keep the bar where the animation ended.
                _progressSboard.Remove(AnimationBorder);
                _progressSboard = new Storyboard();
                ClockGroup cg = sender as ClockGroup;
                if (cg.CurrentState == ClockState.Stopped)
                {
                    AnimationBorder.Width = ProgressValue;
                    _progressSboard = null;
                }
            }
        }

        /// <summary>
        /// 开始设备同步动画
        /// </summary>
        /// <param name="animationType"></param>
        public void StartTransferAnimation(int animationType)
        {
            // Each start creates a fresh control, which replaces any earlier one through its
            // notifying property, and starts its animation. Only type 0 receives the menu
            // category.
            _currAnimation = animationType;
            if (_currAnimation == 0)
            {
                TransferTemplete = new TransferControl();
                TransferTemplete.SetAnimationImage(menuItem);//设置传输动画
                TransferTemplete.PlayAnimation();
            }
            else if (_currAnimation == 1)
            {
                AnalysTemplete = new AnalysisControl();
                AnalysTemplete.PlayAnimation();
            }
            else
            {
                // The conversion view shows a file icon at 40 by 48. ControlTargetImage restores
                // 124 by 124 the next time it runs.
                ImageWidth = 40;
                ImageHeight = 48;
                TargetImage = @"/Resources/Image/TransferWindow/tfw_file.png";
                ConvertTemplete = new ConvertControl();
                ConvertTemplete.PlayAnimation();
            }
        }
        /// <summary>
        /// 关闭设备同步动画
        /// </summary>
        /// <param name="animationType"></param>
        public void CloseTransferAnimation(int animationType)
        {
            // Stops only the control of the given type. The control object stays assigned until
            // OnReleaseData clears it.
            _currAnimation = animationType;
            if (_currAnimation == 0)
            {
                if (TransferTemplete != null)
                {
                    TransferTemplete.StopAnimation();
                }
            }
            else if (_currAnimation == 1)
            {
                if (AnalysTemplete != null)
                {
                    AnalysTemplete.StopAnimation();
                }
            }
            else
            {
                if (ConvertTemplete != null) {
                    ConvertTemplete.StopAnimation();
                }
            }
        }


        public void ControlPercentVisible()
        {
            // The percent text appears once ProgressValue passes 20 and is never hidden again
            // here, so it stays visible for the rest of the transfer.
            if (this.ProgressValue > 20)
            {
                PercentVisible = Visibility.Visible;

            }


        }


        public void SetMainWindowTaskBar(double value)
        {
            // Marshalled onto the UI thread so workers on other threads can report progress. The
            // transfer window's taskbar entry is updated only while its mini progress is visible,
            // and the main window's whenever that window exists.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (transferWindow != null && transferWindow.miniProgress.Visibility == Visibility.Visible)
                {
                    transferWindow.SetTaskBarProgressValue(value);
                }
                MainViewManager _progressManager = MainViewManager.getInstence();
                MainWindow _mainWindow = _progressManager.MainWindowObject;
                if (_mainWindow != null)
                {
                    _mainWindow.SetTaskBarProgressValue(value);
                }
            }));
        }

        public void SetMainWindowTaskBarState(System.Windows.Shell.TaskbarItemProgressState progressState)
        {
            // Uses the same UI-thread marshalling, but the state is applied to the main window
            // only.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MainViewManager _progressManager = MainViewManager.getInstence();
                MainWindow _mainWindow = _progressManager.MainWindowObject;
                if (_mainWindow != null)
                {
                    _mainWindow.SetTaskBarProgressState(progressState);
                }
            }));
        }
        #endregion

        public void CloseTransferWindow()
        {
            // Without a current Application there is no dispatcher to invoke on, so the method
            // returns at once.
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (transferWindow == null)
                {
                    return;
                }
                // Owned windows are hidden and closed first, and any exception while doing so is
                // ignored. The UI thread then pauses 100 ms before a second dispatcher call closes
                // the transfer window itself.
                if (transferWindow.OwnedWindows != null && transferWindow.OwnedWindows.Count > 0)
                {
                    try
                    {
                        foreach (Window win in transferWindow.OwnedWindows)
                        {
                            win.Visibility = Visibility.Hidden;
                            win.Close();
                        }
                    }
                    catch { 
                                            
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }));
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Errors raised while closing the transfer window are ignored.
                    transferWindow.Close();
                }
                catch
                {
                }
            }));
        }

        /// <summary>
        /// 释放数据搜集的数据
        /// </summary>
        public void OnReleaseData()
        {
            // Disposes the shared PrepareImport data and clears the three animation controls so
            // bound views let go of them, then forces a garbage collection.
            PrepareImport _ImportCategory = PrepareImport.getInstence();
            _ImportCategory.OnDispose();
            TransferTemplete = null;
            AnalysTemplete = null;
            ConvertTemplete = null;
            GC.Collect();
        }
        #endregion

    }
}
