/*
 * Registration window that blocks closing until a countdown ends. A one-second circular progress
 * animation repeats, and each completion lowers the counter shown in CountNumberTextBlock. At
 * zero, AllowCloseRegister hides the counter and sets the view model's IsCloseEnabled, which
 * Window_Closing checks before it lets the window close. A toggle button slides the license input
 * border between heights 0 and 60, and a flag ignores clicks while a slide is still running. A
 * successful registration shows a confirmation and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.View.Windows.TransferControl;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Windows.Media.Effects;
using System.ComponentModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// RegisterWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RegisterWindow : Window
    {
        /// <summary>
        /// 限制点击次数
        /// </summary>
        public int LimitCount
        {
            get { return _limitCount; }
            // Setting this to 0 unlocks closing at once. The countdown handler changes the field
            // directly and does its own unlock check instead of going through this setter.
            set
            {
                _limitCount = value;
                if (_limitCount == 0)
                {
                    AllowCloseRegister();
                }
            }
        }
        /// <summary>
        /// True when no license slide animation is running. Each slide's Completed handler sets it
        /// back to true.
        /// </summary>
        private bool _canExecuteAnimation = true;

        private DoubleAnimation _expandLicenseAnimation = new DoubleAnimation();
        private DoubleAnimation _collapsedLicenseAnimation = new DoubleAnimation();
        private DoubleAnimation _circleRoundAnimation = new DoubleAnimation();

        /// <summary>
        /// Number of one-second rounds, so the default of 10 makes closing possible after about ten
        /// seconds.
        /// </summary>
        private int _limitCount = 10;

        public RegisterWindow()
        {
            InitializeComponent();
            CountNumberTextBlock.Text = _limitCount.ToString();
            CreateAnimation();
        }

        private void CreateAnimation()
        {
            //展开
            _expandLicenseAnimation.From = 0;
            // 60 must match the height that InputLicenseBtn_Click compares against to choose
            // collapse.
            _expandLicenseAnimation.To = 60;
            _expandLicenseAnimation.Duration = TimeSpan.FromSeconds(0.2); //0.2S
            _expandLicenseAnimation.Completed += new EventHandler(_expandLicenseAnimation_Completed);
            //收缩
            _collapsedLicenseAnimation.From = 60;
            _collapsedLicenseAnimation.To = 0;
            _collapsedLicenseAnimation.Duration = TimeSpan.FromSeconds(0.2); //0.2S
            _collapsedLicenseAnimation.Completed += new EventHandler(_collapsedLicenseAnimation_Completed);

            _circleRoundAnimation.From = 0;
            _circleRoundAnimation.To = 100;
            _circleRoundAnimation.Duration = TimeSpan.FromSeconds(1);
            // Stop lets Percentage fall back after each round, so every restart fills the circle
            // again from 0.
            _circleRoundAnimation.FillBehavior = FillBehavior.Stop;
            _circleRoundAnimation.Completed += new EventHandler(_circleRoundAnimation_Completed);
        }

        void _circleRoundAnimation_Completed(object sender, EventArgs e)
        {
            // Each finished round lowers the count, for example from 10 to 9 after the first
            // second. The animation restarts until the count reaches 0.
            _limitCount--;
            CountNumberTextBlock.Text = _limitCount.ToString();
            if (_limitCount > 0)
            {
                CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
            }
            else
            {
                AllowCloseRegister();
            }
        }

        private void AllowCloseRegister()
        {
            TimeCounterGrid.Visibility = System.Windows.Visibility.Hidden;
            RegisterWindowViewModel regVM = this.DataContext as RegisterWindowViewModel;
            if (regVM != null)
            {
                regVM.IsCloseEnabled = true;
            }
            LimitTipStackPanel.Width = 620;
        }

        /// <summary>
        /// 收起license输入框动画事件
        /// </summary>
        void _collapsedLicenseAnimation_Completed(object sender, EventArgs e)
        {
            _canExecuteAnimation = true;
        }

        /// <summary>
        /// license输入框展开动画
        /// </summary>
        void _expandLicenseAnimation_Completed(object sender, EventArgs e)
        {
            _canExecuteAnimation = true;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        /// <summary>
        /// 展开和收缩button事件
        /// </summary>
        private void InputLicenseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Height holds the animated end value. The exact checks for 0 and 60 mean that clicks
            // made while the height is in between do nothing.
            if (LicenseBorder.Height == 0)
            {
                if (_canExecuteAnimation) //保证动画没执行完前用户只点击一次
                {
                    _canExecuteAnimation = false;
                    // HeightProperty is inherited from FrameworkElement, so this animates the
                    // border's own height.
                    LicenseBorder.BeginAnimation(Button.HeightProperty, _expandLicenseAnimation);
                }
            }
            else if (LicenseBorder.Height == 60)
            {
                if (_canExecuteAnimation)
                {
                    _canExecuteAnimation = false;
                    LicenseBorder.BeginAnimation(Button.HeightProperty, _collapsedLicenseAnimation);
                }
            }
        }

        /// <summary>
        /// 关闭注册窗口
        /// </summary>
        private void RegisterClose_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which cancels it while closing is still locked.
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the first countdown round. Later rounds are started from the Completed
            // handler.
            CircleCounter.BeginAnimation(CircularProgressBar.PercentageProperty, _circleRoundAnimation);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            RegisterWindowViewModel regVM = this.DataContext as RegisterWindowViewModel;
            // Closing is blocked only when the data context is a RegisterWindowViewModel that has
            // not yet enabled closing.
            if (regVM != null && !regVM.IsCloseEnabled) //不能关闭
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// 保存注册信息
        /// </summary>
        private void RegisterProduct_Click(object sender, RoutedEventArgs e)
        {
            RegisterWindowViewModel regVM = this.DataContext as RegisterWindowViewModel;
            if (regVM != null)
            {
                // When registration fails, the window stays open with no message from this
                // handler.
                bool isRegSucc = regVM.RegisterProduct();
                if (isRegSucc)
                {
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("RegisterWindow_tip_1"), ButtonType.Ok);
                    // This close also passes through Window_Closing, so it takes effect only if
                    // IsCloseEnabled is true by then.
                    this.Close();
                }
            }
        }

        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {

        }
    }
}
