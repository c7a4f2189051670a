/*
 * Code-behind for a Safari history list that reacts to clicks on rows, URLs, a select-all check
 * box, a refresh link and a menu radio button. The view model is taken from DataContext in each
 * handler, and most handlers do nothing when it is missing. Refresh slides a tips border down out
 * of view and asks the view model to refresh. When the view model's RefreshCompletedEvent fires,
 * the tip text shows the completion time and the border slides back up. The handler is attached on
 * Loaded and detached on Unloaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// SafariHistoryControl.xaml 的交互逻辑
    /// </summary>
    public partial class SafariHistoryControl : UserControl
    {
        /// <summary>
        /// The running margin animation; the completion handler reads it back, so only one
        /// animation is tracked at a time.
        /// </summary>
        private Storyboard _storyboard;
        /// <summary>
        /// Target margin shared by StartAnimation and storyboard_Completed: zero shows the tips
        /// border, a bottom of -50 hides it.
        /// </summary>
        private Thickness _toThickness = new Thickness(0);

        /// <summary>
        /// Tracks whether the menu radio button was already checked before the current click, so a
        /// second click can uncheck it.
        /// </summary>
        private bool _isMenuArrowChecked = false;
      
        public SafariHistoryControl()
        {
            InitializeComponent();
            this.Unloaded += UserControl_Unloaded;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SafariHistoryViewModel viewModel = this.DataContext as SafariHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.RefreshCompletedEvent -= new SafariHistoryViewModel.RefreshCompletedHandle(RefreshCompleted);
            }
        }

        /// <summary>
        /// A click on the grid closes the menu: the view model is told "false", the radio button is
        /// cleared and the tracked state reset.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SafariHistoryViewModel viewModel = this.DataContext as SafariHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.LeafContentMenuItemSwitchMethod("false");
            }

            leafRadioBtn.IsChecked = false;

            _isMenuArrowChecked = false;
        }

        private void Url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textblock = sender as TextBlock;
            if (textblock != null && !string.IsNullOrEmpty(textblock.Text))
            {
                ToolsHelperView.OpenWebPage(textblock.Text);
            }
        }

        /// <summary>
        /// Select all: every item takes the check box's state; IsChecked.Value would throw if the
        /// box were three-state and indeterminate.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SafariHistoryViewModel viewModel = this.DataContext as SafariHistoryViewModel;
            if (viewModel != null && viewModel.DataItems != null && viewModel.DataItems.Count > 0)
            {
                CheckBox checkbox = sender as CheckBox;
                foreach (var item in viewModel.DataItems)
                {
                    item.IsSelected = checkbox.IsChecked.Value;
                } 
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SafariHistoryViewModel viewModel = this.DataContext as SafariHistoryViewModel;

            if (viewModel != null)
            {
                // Gives the view model a reference to the menu radio button so it can work the
                // menu from there.
                viewModel.switchButton = leafRadioBtn;
                // Removing before adding keeps a single subscription when Loaded fires again after
                // the control is reloaded.
                viewModel.RefreshCompletedEvent -= new SafariHistoryViewModel.RefreshCompletedHandle(RefreshCompleted);
                viewModel.RefreshCompletedEvent += new SafariHistoryViewModel.RefreshCompletedHandle(RefreshCompleted);
            }
        }

        void RefreshCompleted(DateTime dt)
        {
            // Invoke marshals onto the UI thread, so txtTips and the animation can be touched
            // whichever thread raises the event.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.txtTips.Text = string.Format(LanguageResManager.GetResourceValue("SafariHistory_id_1"), dt.ToString());

                // Only a hidden border (negative bottom margin, e.g. -50 after Refresh) is slid
                // back to zero.
                if (tipsBorder.Margin.Bottom < 0)
                {
                    this._toThickness = new Thickness(0);
                    StartAnimation();
                }
                
            }));
        }

        private void refreshLink_Click(object sender, RoutedEventArgs e)
        {
            // Skips the hide animation when the border is already at -50.
            if (tipsBorder.Margin.Bottom != -50)
            {
                this._toThickness = new Thickness(0, 0, 0, -50);
                StartAnimation();
            }

            SafariHistoryViewModel viewModel = this.DataContext as SafariHistoryViewModel;
            if (viewModel != null)
            {
                viewModel.Refresh();
            }
            
        }

        /// <summary>
        /// Builds a new storyboard each call that animates tipsBorder's margin from its current
        /// value to _toThickness over 0.2 seconds.
        /// </summary>
        private void StartAnimation()
        {
            _storyboard = new Storyboard();
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.From = tipsBorder.Margin;
            animation.To = _toThickness;
            animation.Duration = TimeSpan.FromSeconds(0.2);
            Storyboard.SetTarget(animation, tipsBorder);
            Storyboard.SetTargetProperty(animation, new PropertyPath(StackPanel.MarginProperty));
            _storyboard.Children.Add(animation);
            _storyboard.Completed += new EventHandler(storyboard_Completed);
            tipsBorder.BeginStoryboard(_storyboard);
        }

        void storyboard_Completed(object sender, EventArgs e)
        {
            // Removing the storyboard drops the animated value, so the margin falls back to its
            // local value.
            _storyboard.Remove(tipsBorder);

            _storyboard = new Storyboard();

            ClockGroup clockGroup = sender as ClockGroup;

            // Once the clock has stopped, the target is written as the local margin so the border
            // stays where the animation left it.
            if (clockGroup.CurrentState == ClockState.Stopped)
            {
                this.tipsBorder.Margin = _toThickness;
                GC.Collect();
            }

        }

        /// <summary>
        /// A radio button stays checked on every click. The first click finds the flag false and
        /// sets it true. The second click finds IsChecked true equal to the flag, so it unchecks
        /// the button and clears the flag, making the button toggle.
        /// </summary>
        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool isSelected = leafRadioBtn.IsChecked.Value;

            if (isSelected == _isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !isSelected;

                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = isSelected;
            }
        }

    }
}
