/*
 * Code-behind for a calendar view that lists calendar items, shows a detail panel for the selected
 * one, and slides an edit panel open and shut. Selection in datalistview is copied into each
 * item's IsSelected. A header checkbox selects or clears every item and is kept in step with the
 * list, and the selected item is pushed to the view model's DisplayItem and into the edit text
 * boxes. Edit, cancel and save each rebuild the two height animations and start one only while
 * _canExecuteAnimation is set; that animation's Completed handler sets the flag again and
 * collapses the panel it hid. Context menu entries and the Delete key forward to the view model's
 * delete command when something is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using TransferUI.ViewModel.ControlViewModel;
using System.Windows.Media.Animation;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// Interaction logic for CalendarControl.xaml
    /// </summary>
    public partial class CalendarControl : UserControl
    {
        /// <summary>
        /// Grows CalendarEditStackPanel from 0 to the detail panel's height; _saveNoteAnimation
        /// runs the same range in reverse. Both are rebuilt by CreateAnimation so their range
        /// follows the current ActualHeight.
        /// </summary>
        private DoubleAnimation _editNoteAnimation;
        private DoubleAnimation _saveNoteAnimation;

        /// <summary>
        /// Cleared when an edit/save animation starts and set again in its Completed handler, so a
        /// second click while one runs starts nothing new.
        /// </summary>
        private bool _canExecuteAnimation = true;

        

        private CheckBox _checkbox; //ch?kbox th?c s? c?a ph?n major checkbox
        private bool isAllChecked = false; //gán flag ngh?a là hi?n gi? dang check t?t c?
        /// <summary>
        /// Holds the leafRadioBtn state as of the last click, letting leafRadioBtn_Click treat a
        /// repeat click as unchecking.
        /// </summary>
        private bool _isMenuArrowChecked = false;
        public CalendarControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Passes the radio button to the view model so it can reach the button directly.
            CalendarViewModel calendarVM = this.DataContext as CalendarViewModel;
            if (calendarVM != null)
            {
                calendarVM.switchButton = leafRadioBtn;
            }

            // Built here because ActualHeight of CalendarDetailDockPanel is only known once layout
            // has run; the values are taken once and not tracked, so later resizes need a rebuild.
            CreateAnimation();
        }

        private void CreateAnimation()
        {
            _editNoteAnimation = new DoubleAnimation();
            _editNoteAnimation.From = 0;
            _editNoteAnimation.To = this.CalendarDetailDockPanel.ActualHeight;
            // Both animations last 0.5 s, and an AccelerationRatio of 0.7 means they speed up over
            // the first 70% of that time.
            _editNoteAnimation.AccelerationRatio = 0.7;
            _editNoteAnimation.Duration = TimeSpan.FromSeconds(0.5);
            _editNoteAnimation.Completed += new EventHandler(_editNoteAnimation_Completed);

            _saveNoteAnimation = new DoubleAnimation();
            _saveNoteAnimation.From = this.CalendarDetailDockPanel.ActualHeight;
            _saveNoteAnimation.To = 0;
            _saveNoteAnimation.AccelerationRatio = 0.7;
            _saveNoteAnimation.Duration = TimeSpan.FromSeconds(0.5);
            _saveNoteAnimation.Completed += new EventHandler(_saveNoteAnimation_Completed);
        }

        private void CancelAnimationEvents()
        {
            // Detaches the Completed handlers from the current instances before CreateAnimation
            // replaces them, so replaced instances no longer call back into this control.
            if (_editNoteAnimation != null && _saveNoteAnimation != null)
            {
                _editNoteAnimation.Completed -= new EventHandler(_editNoteAnimation_Completed);
                _saveNoteAnimation.Completed -= new EventHandler(_saveNoteAnimation_Completed);
            }
        }

        private void _saveNoteAnimation_Completed(object sender, EventArgs e)
        {
            // The edit panel is collapsed only after it has shrunk to 0, so the shrink stays
            // visible.
            this.CalendarEditStackPanel.Visibility = Visibility.Collapsed;
            _canExecuteAnimation = true;
        }

        private void _editNoteAnimation_Completed(object sender, EventArgs e)
        {
            _canExecuteAnimation = true;
            // The read-only panel is hidden only once the edit panel has fully grown over it.
            this.CalendarShowStackPanel.Visibility = Visibility.Collapsed;
        }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CalendarViewModel calendarVM = this.DataContext as CalendarViewModel;
            if (calendarVM != null)
            {                
                // Resets the menu state in the view model, then unchecks the button and clears
                // _isMenuArrowChecked so leafRadioBtn_Click keeps seeing matching states.
                calendarVM.LeafContentMenuItemSwitchMethod("false");
                this.leafRadioBtn.IsChecked = false;
                this._isMenuArrowChecked = false;
            }
        }

        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _checkbox = sender as CheckBox;
            // Selecting the first row raises SelectionChanged, which fills the detail area and can
            // set the header checkbox just stored.
            this.datalistview.SelectedIndex = 0;
        }

        private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CalendarViewModel calendarVM = this.DataContext as CalendarViewModel;
            if (calendarVM != null && calendarVM.DataItems != null && calendarVM.DataItems.Count > 0)
            {
                CheckBox cb = sender as CheckBox;
                // While this flag is set, datalistview_SelectionChanged returns early, so any
                // selection events raised by the loop below don't re-sync the header checkbox
                // partway through.
                isAllChecked = true;                
                foreach (var item in calendarVM.DataItems)
                {
                    // Copies the header checkbox state to every item, e.g. checked gives every
                    // item IsSelected = true.
                    item.IsSelected = cb.IsChecked.Value;
                }
            }

            // Reset outside the if so the flag is also cleared when there is no view model or no
            // items.
            isAllChecked = false;
        }

        private void datalistview_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (isAllChecked)
            {
                return;
            }
            
            CalendarViewModel calendarVM = this.DataContext as CalendarViewModel;
            // Mirrors the list's own selection change into the items: added rows become IsSelected
            // true, removed rows false.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    CalendarItemViewModel CalendarItem = item as CalendarItemViewModel;
                    CalendarItem.IsSelected = true;
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    CalendarItemViewModel CalendarItem = item as CalendarItemViewModel;
                    CalendarItem.IsSelected = false;
                }
            }

            if (calendarVM != null)
            {
                if (this._checkbox != null && calendarVM.DataItems.Count > 0)
                {
                    // Finds any item still unselected; with 3 items of which 2 are selected it
                    // finds the third, so the header box is unchecked, and it is checked only when
                    // none is found.
                    var list = calendarVM.DataItems.FirstOrDefault(book => book.IsSelected == false);
                    if (list == null)
                    {
                        _checkbox.IsChecked = true;
                    }
                    else
                    {
                        _checkbox.IsChecked = false;
                    }
                }

                // The detail panel is shown only while a row is selected, and that row becomes the
                // view model's DisplayItem.
                if (this.datalistview.SelectedItem != null)
                {
                    this.CalendarDetailDockPanel.Visibility = System.Windows.Visibility.Visible;
                    calendarVM.DisplayItem =  this.datalistview.SelectedItem as CalendarItemViewModel;
                }
                else
                {
                    this.CalendarDetailDockPanel.Visibility = System.Windows.Visibility.Collapsed;
                    calendarVM.DisplayItem = null;
                }

                SetDetailAndEditAreaValue(calendarVM.DisplayItem);
            }
            else
            {
                SetDetailAndEditAreaValue(null);
                this.CalendarDetailDockPanel.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Fills the edit boxes from the item and shows each read-only area only if its field is
        /// non-empty; the alarm area depends on Alarm1 alone.
        /// </summary>
        private void SetDetailAndEditAreaValue(CalendarItemViewModel displayItem)
        {
            if (displayItem != null)
            {
                this.editSummaryTb.Text = displayItem.Summary;

                this.editLocationTb.Text = displayItem.Location;

                this.editUrlTb.Text = displayItem.Url;

                this.editNotesTb.Text = displayItem.Description;

                if (!string.IsNullOrEmpty(displayItem.Description))
                {
                    this.NotesArea.Visibility = Visibility.Visible;
                }
                else
                {
                    this.NotesArea.Visibility = Visibility.Collapsed;
                }

                if (!string.IsNullOrEmpty(displayItem.Url))
                {
                    this.UrlArea.Visibility = Visibility.Visible;
                }
                else
                {
                    this.UrlArea.Visibility = Visibility.Collapsed;
                }

                if (!string.IsNullOrEmpty(displayItem.Alarm1))
                {
                    this.AlarmArea.Visibility = Visibility.Visible;
                }
                else
                {
                    this.AlarmArea.Visibility = Visibility.Collapsed;
                }

                if (!string.IsNullOrEmpty(displayItem.Location))
                {
                    this.LoacationArea.Visibility = Visibility.Visible;
                }
                else
                {
                    this.LoacationArea.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // With no item, only the edit boxes are cleared; area visibilities keep their last
                // values.
                this.editSummaryTb.Text = "";

                this.editLocationTb.Text = "";

                this.editUrlTb.Text = "";

                this.editNotesTb.Text = "";
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = e.NewSize.Height;
            double width = e.NewSize.Width;
            // The detail grid takes the height left under the header and the width left beside the
            // list, e.g. an 800×600 control with a 50-high header and a 300-wide list gives a
            // 550×500 grid; the list matches the grid's height.
            this.detailGrid.Height = height - this.HeadBorder.ActualHeight;
            this.datalistview.Height = this.detailGrid.Height;
            this.detailGrid.Width = width - this.datalistview.ActualWidth;

            // The animations are rebuilt so their From/To follow the new CalendarDetailDockPanel
            // height.
            CancelAnimationEvents();
            CreateAnimation();
        }
        #region name note_modify

        private void EditCalendar_click(object sender, RoutedEventArgs e)
        {
            CancelAnimationEvents();                //取消上一次的动画执行
            CreateAnimation();                      //创建动画      
            if (_canExecuteAnimation)            //动画的控制流标识
            {
                var vm = this.DataContext as CalendarViewModel;
                if (vm!=null)
                {
                    // Reloads the edit boxes from DisplayItem so edits left over from a cancelled
                    // session are dropped.
                    this.SetDetailAndEditAreaValue(vm.DisplayItem);
                }

                _canExecuteAnimation = false;
                this.CalendarEditStackPanel.Height = 0;                     //已隐藏编辑区域（修改按钮与删除界面）
                this.CalendarEditStackPanel.Visibility = Visibility.Visible;            //准备显示编辑区域（修改按钮与删除界面）

                this.CalendarEditStackPanel.BeginAnimation(StackPanel.HeightProperty, _editNoteAnimation);
            }

            // IsFocus is set false whether or not the animation started; cancel and save set it
            // back to true.
            var mainWindowVM = Utilities.MainViewManager.getInstence().MainWindowVM;
            if (mainWindowVM != null)
            {
                mainWindowVM.IsFocus = false;
            }
        }

        private void QuitModify_click(object sender, RoutedEventArgs e)
        {
            CancelAnimationEvents();
            CreateAnimation();

            if (_canExecuteAnimation)
            {
                _canExecuteAnimation = false;
                // The read-only panel is made visible first, so it is already there when the edit
                // panel shrinks away.
                this.CalendarShowStackPanel.Visibility = System.Windows.Visibility.Visible;

                this.CalendarEditStackPanel.BeginAnimation(StackPanel.HeightProperty, _saveNoteAnimation);
            }

            var mainWindowVM = Utilities.MainViewManager.getInstence().MainWindowVM;
            if (mainWindowVM != null)
            {
                mainWindowVM.IsFocus = true;
            }
        }

        private void SaveCalendar_click(object sender, RoutedEventArgs e)
        {
            CancelAnimationEvents();
            CreateAnimation();

            // An empty summary shows a resource message and leaves the edit panel open without
            // saving.
            if (string.IsNullOrEmpty(this.editSummaryTb.Text))
            {
                Utilities.ToolsHelperView.OpenMessageWindow(Utilities.LanguageResManager.GetResourceValue("Calendar_id_8"));
            }
            else if (_canExecuteAnimation)
            {
                CalendarViewModel calendarViewMModel = this.DataContext as CalendarViewModel;
                if (calendarViewMModel != null)
                {
                    _canExecuteAnimation = false;
                    this.CalendarShowStackPanel.Visibility = Visibility.Visible;
                    // Arguments go in the order summary, url, location, notes, taken straight from
                    // the edit boxes.
                    calendarViewMModel.ModifyData(this.editSummaryTb.Text, this.editUrlTb.Text,
                                                 this.editLocationTb.Text, this.editNotesTb.Text);
                     
                    this.CalendarEditStackPanel.BeginAnimation(StackPanel.HeightProperty, _saveNoteAnimation);
                }
            }

            var mainWindowVM = Utilities.MainViewManager.getInstence().MainWindowVM;
            if (mainWindowVM != null)
            {
                mainWindowVM.IsFocus = true;
            }
        }
        #endregion

        private void Url_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The URL text itself is the address that is opened; an empty text does nothing.
            TextBlock tb = sender as TextBlock;
            if (tb != null && !string.IsNullOrEmpty(tb.Text))
            {
                Utilities.ToolsHelperView.OpenWebPage(tb.Text);
            }
        }

        private void leafRadioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A radio button stays checked when clicked again, so a click that leaves the state
            // equal to the last one is treated as a second click. From unchecked, the first click
            // gives true ≠ false and records true; the next gives true == true, so the button is
            // unchecked and the flag cleared.
            bool isChecked = this.leafRadioBtn.IsChecked.Value;
            if (isChecked == _isMenuArrowChecked)
            {
                this.leafRadioBtn.IsChecked = !isChecked;
                _isMenuArrowChecked = false;
                return;
            }
            _isMenuArrowChecked = isChecked;
        }

        private void ContextMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            CalendarViewModel viewModel = this.DataContext as CalendarViewModel;
            // The menu item's Tag selects the action: 1 opens the editor, 2 deletes, and other
            // values do nothing.
            int tag = Convert.ToInt32(item.Tag);
            if (viewModel != null)
            {
                if (tag == 1)
                {
                    List<CalendarItemViewModel> list = viewModel.GetSelectedItems();
                    if (list != null && list.Count > 0)
                    {
                        // Called with null sender and args, which EditCalendar_click never reads.
                        EditCalendar_click(null, null);
                    }
                }
                else if (tag == 2)
                {
                    List<CalendarItemViewModel> list = viewModel.GetSelectedItems();
                    if (list != null && list.Count > 0)
                    {
                        viewModel.DeleteCommand.Execute(null);
                    }
                }
            }
        }

        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            CalendarViewModel viewmodel = this.DataContext as CalendarViewModel;
            // Delete runs the view model's delete command only when at least one item is selected.
            if (viewmodel != null && e.Key == System.Windows.Input.Key.Delete)
            {
                if (viewmodel.HasSelectedItem())
                {
                    viewmodel.DeleteCommand.Execute(null);
                }
            }
        }
        
    }
}
