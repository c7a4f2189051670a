/*
 * Shows an SMS backup view: a contact list on the left and, on the right, the messages of the
 * selected contact, drawn by the BackupMessageViewModel into panels this control hands it when it
 * loads. Selection in the contact list is copied into each contact's IsSelected flag. The first
 * newly selected contact has its messages requested from the view model. A header checkbox both
 * sets every contact at once and is recomputed to show whether all contacts are selected. Size
 * handlers split the width so the message area takes whatever the contact list and left border
 * leave.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.ViewControl.Backup
{
	/// <summary>
	/// BackupMessageControl.xaml 的交互逻辑
	/// </summary>
	public partial class BackupMessageControl : UserControl
	{
        private int _selectIndex = -1;

        public BackupMessageControl()
        {
            this.InitializeComponent(); 
        }

        private CheckBox _checkbox = null;

        /// <summary>
        /// Keeps the header checkbox for later syncing, then selects the first contact so its
        /// messages load without a click.
        /// </summary>
        private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            _checkbox = sender as CheckBox;
            if(contactView.SelectedIndex != 0)
            contactView.SelectedIndex = 0;
        }

        private bool _allChecked = false;

        /// <summary>
        /// Applies the header checkbox state to every contact's IsSelected.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // While this is true, contactView_SelectionChanged returns at once, so selection
            // events raised during the loop neither request message data nor recompute the header
            // checkbox.
            _allChecked = true;

            if (contactView.Items != null && contactView.Items.Count > 0)
            {

                foreach (var item in contactView.Items)
                {
                    var one = item as SMSContactViewModel;
                    // IsChecked is a nullable bool, so an indeterminate (null) state counts as
                    // unchecked here.
                    one.IsSelected = ((CheckBox)sender).IsChecked == true;
                }
            }
            _allChecked = false;
        }

        /// <summary>
        /// Mirrors the list's selection into IsSelected, loads messages for the first newly
        /// selected contact, then updates the header checkbox.
        /// </summary>
        private void contactView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(_allChecked)
            {
                return;
            }

            var vm = this.DataContext as BackupMessageViewModel;
            if (vm == null)
            {
                return;
            }

            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (var item in e.AddedItems)
                {
                    var one = item as SMSContactViewModel;
                    one.IsSelected = true;
                }

                // Only the first added item's messages are loaded; if three contacts are added at
                // once, only AddedItems[0] is passed to GetContactMessageData.
                var selectOne = e.AddedItems[0] as SMSContactViewModel;
                selectOne.IsSelected = true;

                if (vm != null)
                {
                    vm.GetContactMessageData(selectOne);
                }

            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (var item in e.RemovedItems)
                {
                    var one = item as SMSContactViewModel;
                    one.IsSelected = false;
                }
            }

            // The header checkbox is checked only when no contact has IsSelected false: three
            // contacts all selected gives true, one unselected gives false. With an empty
            // ContactList it is left as it was.
            if (_checkbox != null)
            {
                if (vm.ContactList.Count > 0)
                {
                    var one = vm.ContactList.ToList().Find(n => n.IsSelected == false);
                    if (one == null)
                    {
                        this._checkbox.IsChecked = true;
                    }
                    else
                    {
                        this._checkbox.IsChecked = false;
                    }
                }                
            }
        }

        /// <summary>
        /// Gives the view model the panel and borders it draws into and clears old content. If data
        /// is not loaded yet, it subscribes and starts loading; otherwise it calls the completion
        /// handler directly.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var messageVM = this.DataContext as BackupMessageViewModel;
            messageVM.MsgPanel = msgPanel;
            messageVM.TempLBorder = borderLeftData;
            messageVM.TempRBorder = borderRightData;
            messageVM.MsgPanel.Children.Clear();
            if (!messageVM.IsLoaded)
            {
                messageVM.LoadedCompleteEvent += new BackupMessageViewModel.LoadedCompleteHanderl(messageVM_LoadedCompleteEvent);
                messageVM.MessageWindowLoaded();
            }
            else
            {
                messageVM_LoadedCompleteEvent();
            }

        }

        /// <summary>
        /// Runs on the UI thread through the dispatcher and only detaches itself, so each
        /// subscription is handled once.
        /// </summary>
        void messageVM_LoadedCompleteEvent()
        {
            App.Current.Dispatcher.Invoke(new Action(() =>
           {
               var messageVM = this.DataContext as BackupMessageViewModel;
               messageVM.LoadedCompleteEvent -= new BackupMessageViewModel.LoadedCompleteHanderl(messageVM_LoadedCompleteEvent);
           }));
        }

        /// <summary>
        /// The contact list takes the full height and the message area the remaining width, e.g.
        /// 800 wide with a 250-wide list leaves 550.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var aero = e.NewSize.Width;
            var height = e.NewSize.Height;
            this.contactView.Height = height;
            messageControl.Width = aero - contactView.ActualWidth;
            messageControl.Height = contactView.Height;
        }

        /// <summary>
        /// The menu item's Tag picks the action: "1" refreshes, "2" exports, any other tag does
        /// nothing.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                var vm = this.DataContext as BackupViewModelBase;
                if (vm != null)
                {
                    if (mi.Tag.ToString() == "1")
                    {
                        vm.Refresh();
                    }
                    else if (mi.Tag.ToString() == "2")
                    {
                        vm.Export();
                    }
                }
            }
        }

        /// <summary>
        /// Sizes the detail, message and panel areas to the control's width minus the border's new
        /// width.
        /// </summary>
        private void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            detailPanel.Width = this.ActualWidth - e.NewSize.Width ;
            messageControl.Width = detailPanel.Width;
            msgPanel.Width= detailPanel.Width;
        }

    }

}
