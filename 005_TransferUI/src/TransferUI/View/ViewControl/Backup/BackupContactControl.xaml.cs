/*
 * Code-behind for the backed-up contact list. It shows one of two lists: a regular list bound
 * directly to the view model's contacts, or, above 2000 contacts, a second list fed in pages
 * through an asynchronous virtualizing collection. Each row's selection state is copied into that
 * contact's IsSelected flag. The active list's header select-all checkbox is set from those flags,
 * and the selected row drives the detail panel. Loading runs when the control loads and again
 * whenever the view model raises LoadContactsEvent.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TransferUI.HugeDataVirtualLization;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.View.ViewControl.Backup
{
	public partial class BackupContactControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
	{
		/// <summary>
		/// Created only once, the first time the list holds more than 2000 contacts. Later loads
		/// leave the paged list as it is.
		/// </summary>
		private ContactsProvider contactsProvider;
		/// <summary>
		/// True while the select-all click rewrites every IsSelected flag. While it is set, both
		/// selection handlers return at once.
		/// </summary>
		private bool isAllChecked;
		/// <summary>
		/// Holds 1 when the regular list is in use and 0 when the paged list is. It chooses which
		/// header checkbox the selection handlers update, and it starts at 0.
		/// </summary>
		private int value;
		/// <summary>
		/// These are captured from the header checkboxes' Loaded events and stay null until the
		/// header template has loaded.
		/// </summary>
		private System.Windows.Controls.CheckBox check;
		private System.Windows.Controls.CheckBox hugeCheck;
		
		public BackupContactControl()
		{
			this.InitializeComponent();
			this.Unloaded += (s, e) =>
			{
				var vm = this.DataContext as BackupContactViewModel;
				if (vm != null)
				{
					vm.LoadContactsEvent -= new BackupContactViewModel.LoadContactsHandler(this.contactVM_LoadContactsEvent);
				}
			};
		}
		
		/// <summary>
		/// Copies added and removed rows into each contact's IsSelected flag. The header checkbox
		/// is ticked only if no contact in vm.Contacts is left unselected: 3 of 3 selected ticks
		/// it, 2 of 3 clears it. The first selected item becomes the detail contact and the panel
		/// is shown; with no selection the panel is hidden.
		/// </summary>
		private void ContactListView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.isAllChecked)
			{
				return;
			}
			if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
			{
				foreach (var item in e.AddedItems)
				{
					var contact = item as ContactItemViewModel;
					contact.IsSelected = true;
				}
			}
			
			if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0))
			{
				foreach (var item in e.RemovedItems)
				{
					var contact = item as ContactItemViewModel;
					contact.IsSelected = false;
				}
			}
			
			var vm = this.DataContext as BackupContactViewModel;
			if (vm != null)
			{
				var selectedItem = this.ContactListView.SelectedItem as ContactItemViewModel;
				var currentCheckbox = this.value == 1 ? this.check : this.hugeCheck;
				if ((currentCheckbox != null) && (vm.Contacts.Count > 0))
				{
					var noCheckContact = vm.Contacts.FirstOrDefault((ContactItemViewModel contact) =>
					{
						return !contact.IsSelected;
					});
					
					if (noCheckContact == null)
					{
						currentCheckbox.IsChecked = true;
					}
					else
					{
						currentCheckbox.IsChecked = false;
					}
				}
				
				if (selectedItem != null)
				{
					this.ContactDetailStackPanel.Visibility = Visibility.Visible;
					
					vm.SelectedContact = selectedItem;
				}
				else
				{
					vm.SelectedContact = null;
					
					this.ContactDetailStackPanel.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				this.ContactDetailStackPanel.Visibility = Visibility.Hidden;
			}
		}
		
		/// <summary>
		/// Follows the same steps as the regular list's handler but reads the selected item from
		/// the paged list. The header state is still computed over all of vm.Contacts.
		/// </summary>
		private void ContactLightView_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			if (this.isAllChecked)
			{
				return;
			}
			if ((e.AddedItems != null) && (e.AddedItems.Count > 0))
			{
				foreach (var item in e.AddedItems)
				{
					var contact = item as ContactItemViewModel;
					contact.IsSelected = true;
				}
			}
			
			if ((e.RemovedItems != null) && (e.RemovedItems.Count > 0))
			{
				foreach (var item in e.RemovedItems)
				{
					var contact = item as ContactItemViewModel;
					contact.IsSelected = false;
				}
			}
			
			var vm = this.DataContext as BackupContactViewModel;
			if (vm != null)
			{
				var selectedItem = this.ContactLightView.SelectedItem as ContactItemViewModel;
				var currentCheckbox = this.value == 1 ? this.check : this.hugeCheck;
				if ((currentCheckbox != null) && (vm.Contacts.Count > 0))
				{
					var noCheckContact = vm.Contacts.FirstOrDefault((ContactItemViewModel contact) =>
					{
						return !contact.IsSelected;
					});
					
					if (noCheckContact == null)
					{
						currentCheckbox.IsChecked = true;
					}
					else
					{
						currentCheckbox.IsChecked = false;
					}
				}
				
				if (selectedItem != null)
				{
					this.ContactDetailStackPanel.Visibility = Visibility.Visible;
					
					vm.SelectedContact = selectedItem;
				}
				else
				{
					vm.SelectedContact = null;
					
					this.ContactDetailStackPanel.Visibility = Visibility.Hidden;
				}
			}
			else
			{
				this.ContactDetailStackPanel.Visibility = Visibility.Hidden;
			}
		}

		private void ContactListView_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
		{
			var vm = this.DataContext as BackupContactViewModel;
			if (vm != null)
			{
				var count = vm.Contacts != null ? vm.Contacts.Count : 0;
				// With fewer than 18 contacts the plain background shows and rows are not
				// alternated. With 18 or more, rows alternate between two styles.
				if (count < 18)
				{
					this.listBg.Visibility = Visibility.Visible;
					this.ContactListView.AlternationCount = 0;
				}
				else
				{
					this.listBg.Visibility = Visibility.Collapsed;
					this.ContactListView.AlternationCount = 2;
				}
			}
		}
		
		private void CheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var vm = this.DataContext as BackupContactViewModel;
			if (vm != null)
			{
				var cb = sender as System.Windows.Controls.CheckBox;
				
				// Keeps the selection handlers from recomputing the header and detail panel once
				// for every item the loop flips.
				this.isAllChecked = true;
				foreach (var item in vm.Contacts)
				{
					item.IsSelected = cb.IsChecked.Value;
				}
			}
			// Reset outside the if, so the flag is also cleared when there is no view model.
			this.isAllChecked = false;
		}

		private void contactVM_LoadContactsEvent()
		{
			var vm = this.DataContext as BackupContactViewModel;
			if (vm != null)
			{
				// Above 2000 contacts the paged list replaces the regular one. For example, 2500
				// contacts are served through ContactsProvider with a page size of 500.
				if (vm.Contacts.Count > 2000)
				{
					if (this.contactsProvider == null)
					{
						this.value = 0;
						this.listBg.Visibility = Visibility.Visible;
						this.ContactLightView.Visibility = Visibility.Visible;
						this.ContactListView.Visibility = Visibility.Collapsed;
						
						// ToList copies the contacts at this moment, so contacts added later do
						// not reach the paged list.
						this.contactsProvider = new ContactsProvider(vm.Contacts.Count, 500, vm.Contacts.ToList());
						var asyncItemsCollection = new AsyncVirtualizingCollection<ContactItemViewModel>(contactsProvider, 100, 30000);
						
						this.ContactLightView.DataContext = asyncItemsCollection;
					}
				}
				else
				{
					// The list is bound only once, and later load events skip rebinding.
					if (this.ContactListView.ItemsSource == null)
					{
						this.value = 1;
						this.ContactLightView.Visibility = Visibility.Collapsed;
						this.ContactListView.Visibility = Visibility.Visible;
						
						this.ContactListView.ItemsSource = vm.Contacts;
						
						ICollectionView view = CollectionViewSource.GetDefaultView(this.ContactListView.ItemsSource);
						// The default view is shared for each source, so this check keeps the sort
						// and group descriptions from being added twice.
						if (view.SortDescriptions.Count == 0)
						{
							view.SortDescriptions.Add(new SortDescription("SortCategory", ListSortDirection.Ascending));
							view.SortDescriptions.Add(new SortDescription("SortName", ListSortDirection.Ascending));
							view.GroupDescriptions.Add(new PropertyGroupDescription("SortCategory")); ;
						}
					}
				}
				
				// Uses the same switch and threshold as the size handler.
				if (vm.Contacts.Count < 18)
				{
					this.listBg.Visibility = Visibility.Visible;
					this.ContactListView.AlternationCount = 0;
				}
				else
				{
					this.listBg.Visibility = Visibility.Collapsed;
					this.ContactListView.AlternationCount = 2;
				}
			}
		}

		private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			var vm = this.DataContext as BackupContactViewModel;
			// Shows contacts that were already present before the control loaded. Contacts that
			// arrive later come through the event subscribed below.
			if (vm != null && vm.Contacts.Count > 0)
			{
				this.contactVM_LoadContactsEvent();
			}
			
			if (vm != null)
			{
				vm.LoadContactsEvent -= new BackupContactViewModel.LoadContactsHandler(this.contactVM_LoadContactsEvent);
				vm.LoadContactsEvent += new BackupContactViewModel.LoadContactsHandler(this.contactVM_LoadContactsEvent);
			}
		}
		
		private void MenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			var item = sender as System.Windows.Controls.MenuItem;
			if (item != null)
			{
				var vm = this.DataContext as BackupViewModelBase;
				if (vm != null)
				{
					// Tag "1" refreshes and tag "2" exports, matching the two context menu items.
					// Any other tag does nothing.
					if (item.Tag.ToString() == "1")
					{
						vm.Refresh();
					}
					else if (item.Tag.ToString() == "2")
					{
						vm.Export();
					}
				}
			}
		}
		
		private void CheckBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			this.check = sender as System.Windows.Controls.CheckBox;
			
			// Selecting the first row raises SelectionChanged, which sets the header state and
			// fills the detail panel.
			if (this.ContactListView.SelectedIndex != 0)
			{
				this.ContactListView.SelectedIndex = 0;
			}
		}
		
		private void hugeCheckbox_Load(object sender, System.Windows.RoutedEventArgs e)
		{
			this.hugeCheck = sender as System.Windows.Controls.CheckBox;
			
			if (this.ContactLightView.SelectedIndex != 0)
			{
				this.ContactLightView.SelectedIndex = 0;
			}
		}
	}
}
