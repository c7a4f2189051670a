/*
 * Code-behind for a contact-and-message view that works through the MessageViewModel found in
 * DataContext. On load it hands the view model its named borders, its panel and its arrow button,
 * and starts the data load if the model has not loaded yet. When loading completes it shows or
 * hides a sliding tip strip with backup-date text. Selection changes in the contact list are
 * copied into each contact's IsSelected flag, the first added contact's messages are requested,
 * and the select-all checkbox is kept in step. The _isAllCheck flag makes the selection handler do
 * nothing while the select-all click rewrites every flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// MessageControl.xaml 的交互逻辑
    /// </summary>
    public partial class MessageControl : UserControl
    {
        /// <summary>
        /// True only inside CheckBox_Click; while it is set, contactView_SelectionChanged returns
        /// without touching any flags or the select-all box.
        /// </summary>
        bool _isAllCheck = false;
        /// <summary>
        /// The select-all checkbox, captured when it loads; until then it is null and the selection
        /// handler skips the select-all sync.
        /// </summary>
        CheckBox isAllChecked;
        /// <summary>
        /// Target margin for the next tip animation: zero shows the tip strip, and a bottom of -50
        /// slides it out of view.
        /// </summary>
        Thickness _toThickness = new Thickness(0);
        Storyboard _storyboard;
        /// <summary>
        /// Checked state of the arrow button after the last click, which lets leafRadioBtn_Click
        /// recognise a click on a button that is already checked.
        /// </summary>
        private bool _isMenuArrowChecked = false;
        public MessageControl()
        {
            InitializeComponent();
        }
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            isAllChecked = sender as CheckBox;
            // Selecting the first contact raises SelectionChanged, which marks it selected and
            // asks the view model for its messages.
            if (contactView.SelectedIndex != 0)
                contactView.SelectedIndex = 0;
        }

        private void listCheckBox_Click(object sender, RoutedEventArgs e)
        {
        }
        private void contactView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!_isAllCheck)
            {
                MessageViewModel messageVM = this.DataContext as MessageViewModel;

                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    foreach (object item in e.AddedItems)
                    {
                        // Items are cast directly, so the list must hold only SMSContactViewModel
                        // items or this throws InvalidCastException.
                        SMSContactViewModel contactVM = (SMSContactViewModel)item;
                        contactVM.IsSelected = true;
                    }
                    // When several contacts are added at once, only the first one's messages are
                    // loaded; adding A and B loads A.
                    SMSContactViewModel newContactVM = (SMSContactViewModel)e.AddedItems[0];
                    newContactVM.IsSelected = true;
                    if (messageVM != null)
                        messageVM.GetContactMessageData((SMSContactViewModel)newContactVM);
                }
                if (e.RemovedItems != null && e.RemovedItems.Count > 0)
                {
                    foreach (object item in e.RemovedItems)
                    {
                        SMSContactViewModel contactVM = (SMSContactViewModel)item;
                        contactVM.IsSelected = false;
                    }
                }
                if (isAllChecked != null && messageVM != null && messageVM.ContactList != null && messageVM.ContactList.Count > 0)
                {
                    // Find returns the first unselected contact; none means all are selected, so
                    // the box is checked. With 3 contacts and 2 selected, one is found and the box
                    // is cleared.
                    SMSContactViewModel contactVM = (SMSContactViewModel)messageVM.ContactList.ToList().Find(n => n.IsSelected == false);
                    if (contactVM == null)
                        isAllChecked.IsChecked = true;
                    else
                        isAllChecked.IsChecked = false;
                }
            }

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            MessageViewModel messageVM = this.DataContext as MessageViewModel;
            if (messageVM != null)
            {
                // The view model keeps these element references and draws into msgPanel itself;
                // clearing it first removes anything drawn on an earlier visit.
                messageVM.TempLBorder = this.borderLeftData;
                messageVM.TempRBorder = this.borderRightData;
                messageVM.MsgPanel = msgPanel;
                messageVM.MsgPanel.Children.Clear();

                // First visit subscribes and loads; later visits reuse the loaded data and show
                // the tip at once.
                if (!messageVM.IsLoaded)
                {
                    messageVM.switchButton = this.leafRadioBtn;
                    // The handler is attached before LoadMessageData is called, so a completion
                    // raised during that call is not missed.
                    messageVM.LoadedCompleteEvent += new MessageViewModel.LoadedCompleteHanderl(messageVM_LoadedCompleteEvent);
                    messageVM.IsRefresh = false;
                    messageVM.LoadMessageData();
                }
                else
                    messageVM_LoadedCompleteEvent();
            }
        }
        void messageVM_LoadedCompleteEvent()
        {

            // Invoke runs the tip update on the application dispatcher thread, which owns txtTips
            // and tipsBorder, whatever thread raised the event.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {

                    MessageViewModel messageVM = this.DataContext as MessageViewModel;
                   
                    ShowMessageTips(messageVM);

                    // Removing here makes each subscription one-shot. A new delegate to the same
                    // method and target compares equal, so it removes the earlier one.
                    // refreshLink_Click subscribes again before each refresh.
                    messageVM.LoadedCompleteEvent -= new MessageViewModel.LoadedCompleteHanderl(messageVM_LoadedCompleteEvent);
                }));

        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = e.NewSize.Width;
            double height = e.NewSize.Height;

            // Example: 800x600 with a 250-wide contact list gives a list 560 high and a message
            // area 550 by 560; ActualWidth comes from the last layout pass.
            this.contactView.Height = height - 40;
            this.messageControl.Width = width - contactView.ActualWidth;
            this.messageControl.Height = contactView.Height;
        }

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton radiobtn = sender as RadioButton;
            MessageViewModel messageVM = this.DataContext as MessageViewModel;
            messageVM.BackToDeviceManageViewMethod();
            // Unchecking right after navigating makes the radio button act as a plain button.
            radiobtn.IsChecked = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MessageViewModel messageVM = this.DataContext as MessageViewModel;
            if (messageVM != null)
            {
                // Clicking the grid closes the leaf menu through the view model and resets both
                // the arrow button and its tracked state.
                messageVM.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        private void refreshLink_Click(object sender, RoutedEventArgs e)
        {
            MessageViewModel messageVM = this.DataContext as MessageViewModel;
            if (messageVM != null)
            {
                messageVM.LoadedCompleteEvent += new MessageViewModel.LoadedCompleteHanderl(messageVM_LoadedCompleteEvent);
                messageVM.RefreshCommandMethod();
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _isAllCheck = true;
            CheckBox checkbox = sender as CheckBox;
            MessageViewModel messageVM = this.DataContext as MessageViewModel;
            if (messageVM != null)
            {
                // Every contact gets the checkbox's new state, with _isAllCheck set around the
                // loop.
                for (int i = 0; i < messageVM.ContactList.Count; i++)
                {
                    messageVM.ContactList[i].IsSelected = checkbox.IsChecked.Value;
                }
            }
            _isAllCheck = false;
        }

        //显示备份日期信息
        private void ShowMessageTips(MessageViewModel messageVM)
        {
            // A tip is written only when ReadType is "Backup" and IsToday is false. It is the
            // resource format string filled with the stored DateTime; any other case leaves the
            // text empty.
            Dictionary<string, object> dic = messageVM.ReadBackupMessage();
            if (dic != null)
            {
                this.txtTips.Text = "";
                if (dic.ContainsKey("ReadType"))
                {
                    string type = dic["ReadType"].ToString();
                    bool isToday = dic["IsToday"] != null ? Convert.ToBoolean(dic["IsToday"]) : false;
                    if (!String.IsNullOrEmpty(type) && type == "Backup" && type == "Backup" && !isToday)
                    {

                        if (dic.ContainsKey("DateTime") && dic["DateTime"] != null)
                            this.txtTips.Text = String.Format(LanguageResManager.GetResourceValue("NoticeMessage_id_2"), dic["DateTime"].ToString());
                    }
                }
            }
            if (!String.IsNullOrEmpty(this.txtTips.Text))
            {
                // A strip with a negative bottom margin is off-screen, so it slides in; one
                // already at zero is left alone. Empty text always slides the strip to -50.
                if (this.tipsBorder.Margin.Bottom < 0)
                {
                    _toThickness = new Thickness(0);
                    this.StartAnimation();
                }

            }
            else
            {
                _toThickness = new Thickness(0, 0, 0, -50);
                this.StartAnimation();
            }

        }

        private void StartAnimation()
        {
            // Each call builds a new 0.2 s storyboard starting from the current margin, so a
            // reversal mid-slide starts where the strip is.
            _storyboard = new Storyboard();
            ThicknessAnimation animation = new ThicknessAnimation();
            animation.From = this.tipsBorder.Margin;
            animation.To = _toThickness;
            animation.Duration = TimeSpan.FromSeconds(0.2);
            Storyboard.SetTarget(animation, this.tipsBorder);
            Storyboard.SetTargetProperty(animation, new PropertyPath(FrameworkElement.MarginProperty));
            _storyboard.Children.Add(animation);
            _storyboard.Completed += new EventHandler(storyboard_Completed);
            this.tipsBorder.BeginStoryboard(_storyboard);
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // Removing the storyboard drops the animated value. Margin would return to its
            // pre-animation value unless _toThickness is written back below.
            _storyboard.Remove(this.tipsBorder);
            _storyboard = new Storyboard();

            ClockGroup clockGroup = sender as ClockGroup;
            // The sender is the storyboard's clock group; the final margin is stored only once it
            // reports Stopped.
            if (clockGroup.CurrentState == ClockState.Stopped)
            {
                this.tipsBorder.Margin = _toThickness;
                GC.Collect();
            }

        }

        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            bool ischecked = leafRadioBtn.IsChecked.Value;

            // A RadioButton stays checked when clicked again. Equal states mean it was already
            // checked, so it is unchecked. First click: false to true and remembered true; second
            // click: stays true, equals memory, so it is set false.
            if (ischecked == this._isMenuArrowChecked)
            {
                leafRadioBtn.IsChecked = !ischecked;
                _isMenuArrowChecked = false;
            }
            else
            {
                _isMenuArrowChecked = ischecked;
            }
        }
    }
}
