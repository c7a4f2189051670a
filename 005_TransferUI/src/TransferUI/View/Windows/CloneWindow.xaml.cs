/*
 * Code-behind for a progress window shared by clone and merge operations; its DataContext is
 * either a CloneViewModel or a MergeViewModel. On load it hands the window, the measured width of
 * the progress background and the progress border to the view model, then starts an endless
 * sliding animation on panelProgress. The stop button asks the view model to stop its clone or
 * merge. A close request goes ahead only when that view model's ForciblyStop is set; otherwise the
 * close is refused and the animation is halted. Activation changes only swap the drop shadow.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// CloneWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloneWindow : Window
    {
        #region Variable

        /// <summary>
        /// Holds the looping progress animation. StopAnimation sets it to null, after which further
        /// StopAnimation calls do nothing.
        /// </summary>
        private Storyboard _storyboard = new Storyboard();

        #endregion


        #region Construction Method

        public CloneWindow()
        {
            InitializeComponent();
            //添加Title
            string title = ToolsHelperView.GetWindowTitle();
            // The same title goes both to the title bar text block and to Window.Title, which the
            // taskbar shows.
            window_Title.Text = title;
            Title = title;
        }

        #endregion


        #region Method

        /// <summary>
        /// 窗口获取焦点时的处理事件
        /// </summary>
        private void Window_Activated(object sender, EventArgs e)
        {
            // True is passed for an active window and false in Window_Deactivated, so the border's
            // shadow follows activation.
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        /// <summary>
        /// 窗口失去焦点时的处理事件
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }

        /// <summary>
        /// 窗口加载已完成时的处理事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            TransferViewModel transvm = null;
            // Both view model types are assigned to a TransferViewModel variable. If DataContext
            // is neither, the hand-off is skipped but the animation still starts.
            if (DataContext is CloneViewModel)
            {
                transvm = DataContext as CloneViewModel;
            }

            if (DataContext is MergeViewModel)
            {
                transvm = DataContext as MergeViewModel;
            }

            if (transvm != null)
            {
                transvm.TransferWinObject = this;
                // ActualWidth has a value only after layout has run, which is why this is done in
                // Loaded rather than in the constructor.
                transvm.ProgramWidth = BgBorder.ActualWidth;
                transvm.AnimationBorder = progressBorder;
            }

            StartAnimation();
        }

        /// <summary>
        /// 窗口将要关闭时的处理事件
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (DataContext is CloneViewModel)
            {
                CloneViewModel cloneVm = DataContext as CloneViewModel;
                if (cloneVm != null)
                {
                    // With ForciblyStop set, the close proceeds. Otherwise the animation is
                    // stopped and the close is cancelled, so the window stays open. If DataContext
                    // is of any other type, e.Cancel is left unchanged and the window closes.
                    if (cloneVm.ForciblyStop)
                    {
                        e.Cancel = false;
                        return;
                    }

                    StopAnimation();
                    e.Cancel = true;
                }
            }
            else if (DataContext is MergeViewModel)
            {
                MergeViewModel mergeVM = DataContext as MergeViewModel;
                if (mergeVM != null)
                {
                    if (mergeVM.ForciblyStop)
                    {
                        e.Cancel = false;
                        return;
                    }

                    StopAnimation();
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 移动窗体标题
        /// </summary>
        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which this handler's event ensures; it
            // lets the title area move the window.
            DragMove();
        }

        /// <summary>
        /// 按钮点击后,发生的事件
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is CloneViewModel)
            {
                CloneViewModel cloneVm = DataContext as CloneViewModel;
                if (cloneVm != null)
                {
                    // The button only asks the view model to stop; it does not close the window
                    // itself.
                    cloneVm.StopCloneData();
                }
            }
            else if (DataContext is MergeViewModel)
            {
                MergeViewModel mergeVM = DataContext as MergeViewModel;
                if (mergeVM != null)
                {
                    mergeVM.StopMergeData();
                }
            }
        }


        /// <summary>
        /// 开始进度条循环动画
        /// </summary>
        private void StartAnimation()
        {
            ThicknessAnimation animation = new ThicknessAnimation();

            // Moves the panel's left margin from -480 to 0 over 7 seconds. With
            // RepeatBehavior.Forever it jumps back to -480 and runs again, giving a continuously
            // moving bar.
            animation.From = new Thickness(-480, 0, 0, 0);
            animation.To = new Thickness(0, 0, 0, 0);
            animation.Duration = TimeSpan.FromSeconds(7);

            Storyboard.SetTarget(animation, panelProgress);
            Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.MarginProperty));
            _storyboard.Children.Add(animation);
            _storyboard.RepeatBehavior = RepeatBehavior.Forever;
            panelProgress.BeginStoryboard(_storyboard);
        }

        /// <summary>
        /// 暂停进度条循环动画
        /// </summary>
        public void StopAnimation()
        {
            if (_storyboard != null)
            {
                // Pause and Remove are given panelProgress because the storyboard was begun on
                // that element. Any exception they throw is caught and ignored.
                try
                {
                    //暂停动画 
                    _storyboard.Pause(panelProgress);

                    //移除动画效果
                    _storyboard.Remove(panelProgress);

                    //重新声明Storyboard实例
                    _storyboard = new Storyboard();

                    _storyboard = null;
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
