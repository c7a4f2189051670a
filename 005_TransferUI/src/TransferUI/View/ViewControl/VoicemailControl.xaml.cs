/*
 * Shows a voicemail list under a header, with a header checkbox that sets every item's selection.
 * A radio button (leafRadioBtn) is made to toggle like a checkbox; clicking the grid unchecks it
 * and tells the view model so. On load, the view model initialises its data and receives a
 * reference to that radio button.
 */
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.View.ViewControl
{
	/// <summary>
	/// VoicemailControl.xaml 的交互逻辑
	/// </summary>
	public partial class VoicemailControl : UserControl
	{
		private CheckBox checkbox = null;
		/// <summary>
		/// Last known checked state of leafRadioBtn, used to let a second click uncheck it.
		/// </summary>
		private bool _isMenuArrowChecked = false;

		public VoicemailControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// The list fills the width and the height left below the header, e.g. 600 high with a
		/// 40-high header gives 560.
		/// </summary>
		private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			var aero = e.NewSize.Width;
			var aero2 = e.NewSize.Height;
			VoicemailListView.Width = aero;
			VoicemailListView.Height = aero2 - HeadBorder.ActualHeight;
		}

		/// <summary>
		/// Clicking the grid closes the leaf menu: it tells the view model "false" and resets the
		/// button and its tracked state.
		/// </summary>
		private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
            var vm = this.DataContext as VoicemailViewModel;

            if (null != vm)
            {
                vm.LeafContentMenuItemSwitchMethod("false");
                leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
		}

        private void SwitchButton_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            VoicemailViewModel vm = this.DataContext as VoicemailViewModel;
            vm.BackToDeviceManageViewMethod();
            // Unchecked after navigating back so the same button can be clicked again next time.
            btn.IsChecked = false;
        }

		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			var senderButton = sender as CheckBox;
			VoicemailViewModel vm = this.DataContext as VoicemailViewModel;
			if (vm.VoiceMailList == null)
			{
				return;
			}
			// Every voicemail takes the header checkbox's state.
			foreach (var item in vm.VoiceMailList)
			{
				item.IsSelected = senderButton.IsChecked.Value;
			}
		}
		private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			checkbox = sender as CheckBox;
		}

		/// <summary>
		/// A RadioButton stays checked when clicked again. Comparing with the tracked state makes
		/// it toggle: first click goes false to true, differs, and is recorded; second click leaves
		/// it true, equal to the record, so it is forced back to false.
		/// </summary>
		private void leafRadioBtn_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			bool isMenuArrowChecked = (bool)leafRadioBtn.IsChecked;
			if (isMenuArrowChecked == _isMenuArrowChecked)
			{
				leafRadioBtn.IsChecked = !isMenuArrowChecked;
				_isMenuArrowChecked = false;
			}
			else
			{
				_isMenuArrowChecked = isMenuArrowChecked;
			}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			VoicemailViewModel voicemailVM = this.DataContext as VoicemailViewModel;
            if (null != voicemailVM)
            {
                voicemailVM.InitVoicemailData();
                voicemailVM.switchButton = this.leafRadioBtn;
            }
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
		}

	}
}
