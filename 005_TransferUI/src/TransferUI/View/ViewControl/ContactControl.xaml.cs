/*
 * Code-behind for a contacts view that lists contacts, shows the selected one and lets the user
 * add, edit, save or cancel its phone, email, URL, related-name, date, instant-message and address
 * rows. On load it binds the view model's Contacts either to a virtualized list or to a sorted,
 * grouped ListView, and records which one in _initVal. Selection changes set SelectedContact and
 * the select-all box. The edit, save and quit buttons slide EditDataStackPanel open or shut with
 * two height animations, rebuilt before each use and guarded by _canExecuteAnimation.
 * BorderShowMenu_Click must run first, because it stores the Border that the label handlers then
 * edit.
 */
#region using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;

using CalrivioPodLib.Parsers.Information;
using TransferUI.HugeDataVirtualLization;
#endregion

namespace TransferUI.View.ViewControl
{
    /// <summary>
    /// ContactControl.xaml 的交互逻辑
    /// </summary>
    public partial class ContactControl : UserControl
    {
        /// <summary>
        /// Entity-name strings passed to the row view model constructors when AddSingleData_Click
        /// creates a new row of each kind.
        /// </summary>
        private const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";
        private const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";
        private const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";
        private const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";
        private const string IM_ENTITY_NAME = "com.apple.contacts.IM";
        private const string DATE_ENTITY_NAME = "com.apple.contacts.Date";
        private const string URL_ENTITY_NAME = "com.apple.contacts.Url";

        /// <summary>
        /// Header select-all check boxes, captured by CheckBox_Loaded and hugeCheckBox_Loaded;
        /// _initVal decides which one ContactListView_SelectionChanged updates, and either is null
        /// until its Loaded event has run.
        /// </summary>
        private CheckBox _isAllChecked;
        private CheckBox _isAllHugeChecked;

        /// <summary>
        /// 0 when UserControl_Loaded chose the virtualized HugeDataListView, 1 when it chose
        /// ContactListView.
        /// </summary>
        private int _initVal = 0;
        /// <summary>
        /// Maps resource ids to the fixed label text stored in a row's Type; every id looked up by
        /// MenuItem_Click (through a menu item's Name) and by AddSingleData_Click must be present,
        /// or the indexer throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, string> contactEditResourceBag = new Dictionary<string, string>();
        /// <summary>
        /// False while an edit panel height animation runs; only the two Completed handlers set it
        /// back to true, so edit, save and quit clicks during the 0.2 second slide skip their
        /// animation step.
        /// </summary>
        private bool _canExecuteAnimation = true;
        /// <summary>
        /// Value given to ContextMenu.IsOpen in BorderShowMenu_Click; AddCustomerLabel sets it
        /// false so the label menu stays shut while the custom label text box is in use, and
        /// txb_LostFocus sets it back to true.
        /// </summary>
        private bool _contextMenuVisibility = true;
        /// <summary>
        /// Border of the row whose label menu was opened last; its DataContext is the row view
        /// model that MenuItem_Click and txb_LostFocus change.
        /// </summary>
        private Border _contextMenuBorder;
        /// <summary>
        /// Border of the instant-message row whose service menu was opened last, read by
        /// IM_MenuItem_Click.
        /// </summary>
        private Border _IMMenuTextBox;
        /// <summary>
        /// True only while SelectAllCheckBox_Click loops over the contacts, so
        /// ContactListView_SelectionChanged returns at once during that loop.
        /// </summary>
        private bool isAllChecked = false;
        /// <summary>
        /// Grow and shrink animations for EditDataStackPanel's Height; CreateAnimation rebuilds
        /// both because their bounds come from ContactDetailStackPanel.ActualHeight at build time.
        /// </summary>
        private DoubleAnimation _editContactAnimation;
        private DoubleAnimation _saveContactAnimation;
        /// <summary>
        /// Data source for the virtualized list, created only in the branch of UserControl_Loaded
        /// that handles more than 2000 contacts.
        /// </summary>
        private ContactsProvider contactsProvider;
        /// <summary>
        /// Last checked state seen for leafRadioBtn, which leafRadioBtn_Click compares against so
        /// that a second click on the checked button unchecks it.
        /// </summary>
        private bool _isMenuArrowChecked;


        /// <summary>
        /// Fills contactEditResourceBag once per control instance; Dictionary.Add throws on a
        /// repeated key, so each id may appear only once in this list.
        /// </summary>
        public ContactControl()
        {
            InitializeComponent();
            this.contactEditResourceBag.Add("contact_id_4", "iPhone");
            this.contactEditResourceBag.Add("contact_id_5", "home");
            this.contactEditResourceBag.Add("contact_id_6", "work");
            this.contactEditResourceBag.Add("contact_id_7", "main");
            this.contactEditResourceBag.Add("contact_id_8", "other");
            this.contactEditResourceBag.Add("contact_id_9", "pager");
            this.contactEditResourceBag.Add("contact_id_10", "home fax");
            this.contactEditResourceBag.Add("contact_id_11", "work fax");
            this.contactEditResourceBag.Add("contact_id_12", "other fax");
            this.contactEditResourceBag.Add("contact_id_13", "Add Label");
            this.contactEditResourceBag.Add("contact_id_14", "Home page");
            this.contactEditResourceBag.Add("contact_id_15", "work place");
            this.contactEditResourceBag.Add("contact_id_16", "special");
            this.contactEditResourceBag.Add("contact_id_17", "mother");
            this.contactEditResourceBag.Add("contact_id_18", "father");
            this.contactEditResourceBag.Add("contact_id_19", "parent");
            this.contactEditResourceBag.Add("contact_id_20", "brother");
            this.contactEditResourceBag.Add("contact_id_21", "sister");
            this.contactEditResourceBag.Add("contact_id_22", "child");
            this.contactEditResourceBag.Add("contact_id_23", "friend");
            this.contactEditResourceBag.Add("contact_id_24", "spouse");
            this.contactEditResourceBag.Add("contact_id_25", "partner");
            this.contactEditResourceBag.Add("contact_id_26", "assistant");
            this.contactEditResourceBag.Add("contact_id_27", "manager");
            this.contactEditResourceBag.Add("contact_id_28", "AIM");
            this.contactEditResourceBag.Add("contact_id_29", "Goole Talk");
            this.contactEditResourceBag.Add("contact_id_30", "Yahoo");
            this.contactEditResourceBag.Add("contact_id_31", "MSN");
            this.contactEditResourceBag.Add("contact_id_32", "ICQ");
            this.contactEditResourceBag.Add("contact_id_33", "Jabber");
            this.contactEditResourceBag.Add("contact_id_34", "Skype");
            this.contactEditResourceBag.Add("contact_id_35", "QQ");
            this.contactEditResourceBag.Add("contact_id_36", "Facebook");
            this.contactEditResourceBag.Add("contact_id_37", "Gadu-Gadu");
            this.contactEditResourceBag.Add("contact_id_38", "anniversary");
            this.contactEditResourceBag.Add("contact_id_39", "birthdate");
            this.contactEditResourceBag.Add("contact_id_40", "mobile");
            this.contactEditResourceBag.Add("contact_id_41", "Phone");
            this.contactEditResourceBag.Add("contact_id_42", "Email");
            this.contactEditResourceBag.Add("contact_id_43", "Url");
            this.contactEditResourceBag.Add("contact_id_44", "Related Name");
            this.contactEditResourceBag.Add("contact_id_45", "Street Address");
            this.contactEditResourceBag.Add("contact_id_46", "Instant Message");
            this.contactEditResourceBag.Add("contact_id_47", "Date");
            this.contactEditResourceBag.Add("contact_id_48", "No Name");
            this.contactEditResourceBag.Add("contact_id_60", "iCloud");
        }

        /// <summary>
        /// Chooses between the virtualized list and the plain grouped list according to how many
        /// contacts the view model holds when the control loads, and tells the view model which
        /// list is in use.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Builds the animations first so the edit buttons have them; heights read now are
            // refreshed by later CreateAnimation calls.
            this.CreateAnimation();
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            if (contactViewModel != null)
            {
                // Stores the radio button in the view model's switchButton.
                contactViewModel.switchButton = this.leafRadioBtn;
                // More than 2000 contacts uses the virtualized list: 2500 contacts shows
                // HugeDataListView and collapses ContactListView, while exactly 2000 takes the
                // else branch.
                if (contactViewModel.Contacts.Count > 2000)
                {
                    listBg.Visibility = Visibility.Visible;
                    HugeDataListView.Visibility = Visibility.Visible;
                    ContactListView.Visibility = Visibility.Collapsed;
                    _initVal = 0;
                    // The list handed to the provider is the snapshot ToList makes at this moment,
                    // passed along with its count and 500.
                    contactsProvider = new ContactsProvider(contactViewModel.Contacts.Count, 500, contactViewModel.Contacts.ToList());

                    // The collection, not the view model, becomes HugeDataListView's DataContext,
                    // so bindings inside that list resolve against it.
                    var itemCollection = new AsyncVirtualizingCollection<ContactItemViewModel>(contactsProvider, 100, 30000);

                    // dataView tells the view model which of the two lists is showing.
                    contactViewModel.dataView = HugeDataListView;
                    this.HugeDataListView.DataContext = itemCollection;
                }
                else
                {
                    // 1 marks the plain list, so selection changes update _isAllChecked rather
                    // than _isAllHugeChecked.
                    _initVal = 1;
                    HugeDataListView.Visibility = Visibility.Collapsed;
                    ContactListView.Visibility = Visibility.Visible;

                    contactViewModel.dataView = ContactListView;
                    // The plain path binds Contacts itself rather than a copy.
                    ContactListView.ItemsSource = contactViewModel.Contacts;
                    // GetDefaultView returns the view WPF keeps for this source collection, the
                    // same view on every call with the same collection.
                    var view = CollectionViewSource.GetDefaultView(ContactListView.ItemsSource);

                    // Sort and group descriptions are added only when none exist, because Loaded
                    // can fire again when the control is re-shown and the view is shared, so
                    // adding them each time would stack duplicates.
                    if (view.SortDescriptions.Count == 0)
                    {
                        // Sorts by SortCategory then SortName and groups by SortCategory, so rows
                        // appear in name order inside each category group.
                        view.SortDescriptions.Add(new SortDescription("SortCategory", ListSortDirection.Ascending));
                        view.SortDescriptions.Add(new SortDescription("SortName", ListSortDirection.Ascending));
                        view.GroupDescriptions.Add(new PropertyGroupDescription("SortCategory"));
                    }
                    // Counts rows plus group headers: 10 contacts in 5 groups gives 15, under 19,
                    // so the background is shown and rows are not alternated; 15 contacts in 6
                    // groups gives 21, so listBg is collapsed and AlternationCount becomes 2.
                    if ((contactViewModel.Contacts.Count + view.Groups.Count) < 19)
                    {
                        listBg.Visibility = Visibility.Visible;
                        ContactListView.AlternationCount = 0;
                    }
                    else
                    {
                        listBg.Visibility = Visibility.Collapsed;
                        ContactListView.AlternationCount = 2;
                    }
                }
            }
        }


        /// <summary>
        /// Builds fresh grow and shrink animations from the current height of
        /// ContactDetailStackPanel; callers run CancelAnimationEvent first so the replaced
        /// instances lose their Completed handlers.
        /// </summary>
        private void CreateAnimation()
        {
            this._editContactAnimation = new DoubleAnimation();
            this._editContactAnimation.From = 0;
            // Height is read once here, so a later resize only takes effect after CreateAnimation
            // runs again, as UserControl_SizeChanged and each edit, save, quit and add handler
            // make it do.
            this._editContactAnimation.To = this.ContactDetailStackPanel.ActualHeight;
            this._editContactAnimation.Duration = TimeSpan.FromSeconds(0.2);
            // Completion re-enables animations and hides the read-only panel; without this handler
            // _canExecuteAnimation would stay false after the first slide.
            this._editContactAnimation.Completed += new EventHandler(_editContactAnimation_Completed);

            this._saveContactAnimation = new DoubleAnimation();
            this._saveContactAnimation.From = this.ContactDetailStackPanel.ActualHeight;
            this._saveContactAnimation.To = 0;
            this._saveContactAnimation.Duration = TimeSpan.FromSeconds(0.2);
            this._saveContactAnimation.Completed += new EventHandler(_saveContactAnimation_Completed);
        }
        /// <summary>
        /// Detaches the Completed handlers from the current animations before they are replaced;
        /// does nothing if either animation is still null.
        /// </summary>
        private void CancelAnimationEvent()
        {
            if (this._editContactAnimation != null && this._saveContactAnimation != null)
            {
                this._editContactAnimation.Completed -= _editContactAnimation_Completed;
                this._saveContactAnimation.Completed -= _saveContactAnimation_Completed;
            }
        }
        /// <summary>
        /// Runs when the edit panel has finished opening: allows the next animation and hides the
        /// read-only detail panel.
        /// </summary>
        private void _editContactAnimation_Completed(object sender, EventArgs e)
        {
            this._canExecuteAnimation = true;
            this.showContactDataPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs when the edit panel has finished shrinking to zero: collapses it and allows the
        /// next animation.
        /// </summary>
        private void _saveContactAnimation_Completed(object sender, EventArgs e)
        {
            this.EditDataStackPanel.Visibility = Visibility.Collapsed;
            this._canExecuteAnimation = true;
        }

        /// <summary>
        /// Keeps each item's IsSelected, the select-all box, SelectedContact and the visibility of
        /// the detail panels in step with the list's selection.
        /// </summary>
        private void ContactListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns at once while SelectAllCheckBox_Click is setting IsSelected on every
            // contact, so selection events raised during that loop are not handled one by one.
            if (isAllChecked) return;

            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            ListView contactListView = sender as ListView;
            // AddedItems and RemovedItems hold only the change, so items in neither list keep
            // their current IsSelected value.
            foreach (object item in e.AddedItems)
            {
                ContactItemViewModel contactItemViewModel = item as ContactItemViewModel;
                contactItemViewModel.IsSelected = true;
            }

            foreach (object items in e.RemovedItems)
            {
                ContactItemViewModel contactItemViewModel = items as ContactItemViewModel;
                contactItemViewModel.IsSelected = false;
            }

            // Picks the header box of whichever list UserControl_Loaded chose; nothing is updated
            // if that box has not loaded yet or there are no contacts.
            CheckBox box = _initVal == 0 ? _isAllHugeChecked : _isAllChecked;
            if (box != null && contactViewModel != null && contactViewModel.Contacts.Count != 0)
            {
                // Find returns the first contact not selected, or null when every contact is
                // selected: with 3 contacts of which 2 are selected it returns the third and the
                // box is unchecked.
                var isnot = contactViewModel.Contacts.ToList().Find(c => !c.IsSelected);
                if (isnot == null)
                {
                    box.IsChecked = true;
                }
                else
                {
                    box.IsChecked = false;
                }
            }

            if (contactViewModel != null)
            {

                // With several rows selected, SelectedItem is the first of them, so the detail
                // panel shows that contact.
                if (contactListView.SelectedItems != null && contactListView.SelectedItems.Count > 0)
                {
                    ContactDetailStackPanel.Visibility = System.Windows.Visibility.Visible;
                    ShowDataStackPanel.Visibility = System.Windows.Visibility.Visible;
                    contactViewModel.SelectedContact = contactListView.SelectedItem as ContactItemViewModel;
                }
                else
                {
                    // With nothing selected the detail content is hidden but keeps its layout
                    // space, since Hidden rather than Collapsed is used.
                    contactViewModel.SelectedContact = null;
                    ShowDataStackPanel.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                // Without a ContactViewModel as DataContext the whole detail area is hidden.
                ContactDetailStackPanel.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Opens a row's label menu under the clicked Border and stores that Border for the menu
        /// and label handlers that follow.
        /// </summary>
        private void BorderShowMenu_Click(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            _contextMenuBorder = border;
            border.ContextMenu.PlacementTarget = border;
            border.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            // While a custom label is being typed _contextMenuVisibility is false, so a click here
            // leaves the menu closed.
            border.ContextMenu.IsOpen = this._contextMenuVisibility;
        }

        /// <summary>
        /// Applies the label chosen from the menu to the row stored by BorderShowMenu_Click, or
        /// starts custom label entry.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            object contextMenuDataContext = this.DataContext;
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string tag = item.Tag as string;
                if (_contextMenuBorder != null)
                {
                    // Tag names the kind of row and the branch casts the stored Border's
                    // DataContext to that kind's view model; Header gives the label shown,
                    // item.Name picks the fixed text from contactEditResourceBag for Type, and
                    // Label is cleared because a preset label replaces any custom one.
                    if (tag == "PhoneNumber")
                    {
                        ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                        contactKeyValueViewModel.ShowType = item.Header.ToString();
                        contactKeyValueViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactKeyValueViewModel.Label = "";
                    }
                    if (tag == "EmailAddresses")
                    {
                        ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                        contactKeyValueViewModel.ShowType = item.Header.ToString();
                        contactKeyValueViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactKeyValueViewModel.Label = "";
                    }
                    if (tag == "Urls")
                    {
                        ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                        contactKeyValueViewModel.ShowType = item.Header.ToString();
                        contactKeyValueViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactKeyValueViewModel.Label = "";
                    }
                    if (tag == "RelatedNames")
                    {
                        ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                        contactKeyValueViewModel.ShowType = item.Header.ToString();
                        contactKeyValueViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactKeyValueViewModel.Label = "";
                    }
                    // Date rows use ContactDateViewModel, but the steps are the same as for the
                    // key-value rows above.
                    if (tag == "DateTime")
                    {
                        ContactDateViewModel contactDateViewModel = _contextMenuBorder.DataContext as ContactDateViewModel;
                        contactDateViewModel.ShowType = item.Header.ToString();
                        contactDateViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactDateViewModel.Label = "";
                    }
                    // Instant-message rows use ContactIMViewModel with the same three assignments.
                    if (tag == "InstantMessage")
                    {
                        ContactIMViewModel contactIMViewModel = _contextMenuBorder.DataContext as ContactIMViewModel;
                        contactIMViewModel.ShowType = item.Header.ToString();
                        contactIMViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactIMViewModel.Label = "";
                    }
                    // Address rows use ContactAddressViewModel with the same three assignments.
                    if (tag == "StreetAddress")
                    {
                        ContactAddressViewModel contactAddressViewModel = _contextMenuBorder.DataContext as ContactAddressViewModel;
                        contactAddressViewModel.ShowType = item.Header.ToString();
                        contactAddressViewModel.Type = this.contactEditResourceBag[item.Name];
                        contactAddressViewModel.Label = "";
                    }
                    // Swaps the row's label text block for an editable text box; the typed label
                    // is applied later by txb_LostFocus.
                    if (tag == "AddLabel")
                    {
                        this.AddCustomerLabel();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the row whose delete button was pressed from the matching list of
        /// SelectedContact; the button's DataContext is that row's view model and Tag names the
        /// list.
        /// </summary>
        private void DeleteDetailData_Click(object sender, RoutedEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            Button btn = sender as Button;
            if (btn != null)
            {
                string tag = btn.Tag as string;
                // Each branch removes only when the DataContext has the expected view model type;
                // otherwise the click does nothing.
                if (tag == "PhoneNumber")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = btn.DataContext as ContactKeyValueViewModel;
                    if (contactKeyValueViewModel != null)
                    {
                        contactViewModel.SelectedContact.PhoneNumbers.Remove(contactKeyValueViewModel);
                    }
                }
                if (tag == "EmailAddresses")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = btn.DataContext as ContactKeyValueViewModel;
                    if (contactKeyValueViewModel != null)
                    {
                        contactViewModel.SelectedContact.EmailAddresses.Remove(contactKeyValueViewModel);
                    }
                }
                if (tag == "Urls")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = btn.DataContext as ContactKeyValueViewModel;
                    if (contactKeyValueViewModel != null)
                    {
                        contactViewModel.SelectedContact.Urls.Remove(contactKeyValueViewModel);
                    }
                }
                if (tag == "RelatedNames")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = btn.DataContext as ContactKeyValueViewModel;
                    if (contactKeyValueViewModel != null)
                    {
                        contactViewModel.SelectedContact.RelatedNames.Remove(contactKeyValueViewModel);
                    }
                }
                if (tag == "DateTime")
                {
                    ContactDateViewModel contactDateViewModel = btn.DataContext as ContactDateViewModel;
                    if (contactDateViewModel != null)
                    {
                        contactViewModel.SelectedContact.Dates.Remove(contactDateViewModel);
                    }
                }
                if (tag == "InstantMessage")
                {
                    ContactIMViewModel contactIMViewModel = btn.DataContext as ContactIMViewModel;
                    if (contactIMViewModel != null)
                    {
                        contactViewModel.SelectedContact.IMS.Remove(contactIMViewModel);
                    }
                }
                if (tag == "StreetAddress")
                {
                    ContactAddressViewModel contactAddressViewModel = btn.DataContext as ContactAddressViewModel;
                    if (contactAddressViewModel != null)
                    {
                        contactViewModel.SelectedContact.Addresses.Remove(contactAddressViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Appends a blank row of the kind named by the button's Tag to SelectedContact, with a
        /// default label and the contact's Key as ContactKey.
        /// </summary>
        private void AddSingleData_Click(object sender, RoutedEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            Button btn = sender as Button;
            if (btn != null)
            {
                string tag = btn.Tag as string;
                if (tag == "PhoneNumber")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = new ContactKeyValueViewModel(PHONE_NUMBER_ENTITY_NAME);
                    // Key is the list's Count before the Add minus one: with 2 phone numbers
                    // already present the new row gets "1".
                    contactKeyValueViewModel.Key = Convert.ToString((contactViewModel.SelectedContact.PhoneNumbers.Count - 1));
                    contactKeyValueViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    // ShowType takes the text LanguageResManager returns for contact_id_40, while
                    // Type takes the bag's fixed text for the same id.
                    contactKeyValueViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_40");
                    contactKeyValueViewModel.Type = this.contactEditResourceBag["contact_id_40"];
                    contactKeyValueViewModel.Value = "";
                    contactViewModel.SelectedContact.PhoneNumbers.Add(contactKeyValueViewModel);
                }
                if (tag == "EmailAddresses")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = new ContactKeyValueViewModel(EMAIL_ADDRESS_ENTITY_NAME);
                    // Email rows follow the phone steps, with contact_id_5 as the default label.
                    contactKeyValueViewModel.Key = Convert.ToString((contactViewModel.SelectedContact.EmailAddresses.Count - 1));
                    contactKeyValueViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactKeyValueViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_5");
                    contactKeyValueViewModel.Type = this.contactEditResourceBag["contact_id_5"];
                    contactKeyValueViewModel.Value = "";
                    contactViewModel.SelectedContact.EmailAddresses.Add(contactKeyValueViewModel);
                }
                if (tag == "Urls")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = new ContactKeyValueViewModel(URL_ENTITY_NAME);
                    // URL rows also default to contact_id_5.
                    contactKeyValueViewModel.Key = Convert.ToString((contactViewModel.SelectedContact.Urls.Count - 1));
                    contactKeyValueViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactKeyValueViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_5");
                    contactKeyValueViewModel.Type = this.contactEditResourceBag["contact_id_5"];
                    contactKeyValueViewModel.Value = "";
                    contactViewModel.SelectedContact.Urls.Add(contactKeyValueViewModel);
                }
                if (tag == "RelatedNames")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = new ContactKeyValueViewModel(RELATED_NAME_ENTITY_NAME);
                    // Related-name rows default to contact_id_17.
                    contactKeyValueViewModel.Key = Convert.ToString((contactViewModel.SelectedContact.RelatedNames.Count - 1));
                    contactKeyValueViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactKeyValueViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_17");
                    contactKeyValueViewModel.Type = this.contactEditResourceBag["contact_id_17"];
                    contactKeyValueViewModel.Value = "";
                    contactViewModel.SelectedContact.RelatedNames.Add(contactKeyValueViewModel);
                }
                if (tag == "DateTime")
                {
                    ContactDateViewModel contactDateViewModel = new ContactDateViewModel(DATE_ENTITY_NAME);
                    // Key is set only when dates already exist; with none it keeps whatever
                    // ContactDateViewModel's constructor gave it. With 3 dates it becomes "2".
                    if (contactViewModel.SelectedContact.Dates.Count > 0)
                    {
                        contactDateViewModel.Key = Convert.ToString(contactViewModel.SelectedContact.Dates.Count - 1);
                    }
                    contactDateViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactDateViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_38");
                    contactDateViewModel.Type = this.contactEditResourceBag["contact_id_38"];
                    // A new date row starts with no value rather than an empty string.
                    contactDateViewModel.Value = null;
                    contactViewModel.SelectedContact.Dates.Add(contactDateViewModel);
                }
                if (tag == "InstantMessage")
                {
                    ContactIMViewModel contactIMViewModel = new ContactIMViewModel(IM_ENTITY_NAME);
                    // Instant-message rows take Count minus one when rows exist and "0" when the
                    // list is empty.
                    if (contactViewModel.SelectedContact.IMS.Count > 0)
                    {
                        contactIMViewModel.Key = Convert.ToString(contactViewModel.SelectedContact.IMS.Count - 1);
                    }
                    else
                    {
                        contactIMViewModel.Key = "0";
                    }
                    contactIMViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactIMViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_28");
                    contactIMViewModel.Type = this.contactEditResourceBag["contact_id_28"];
                    contactIMViewModel.User = "";
                    // Service starts with the same resource text as ShowType, which is what
                    // IM_MenuItem_Click later strips from or appends to User.
                    contactIMViewModel.Service = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_28");
                    contactViewModel.SelectedContact.IMS.Add(contactIMViewModel);
                }
                if (tag == "StreetAddress")
                {
                    // Address rows are built without an entity name; Key follows the same Count
                    // minus one or "0" rule as instant-message rows.
                    ContactAddressViewModel contactAddressViewModel = new ContactAddressViewModel();
                    if (contactViewModel.SelectedContact.Addresses.Count > 0)
                    {
                        contactAddressViewModel.Key = Convert.ToString(contactViewModel.SelectedContact.Addresses.Count - 1);
                    }
                    else
                    {
                        contactAddressViewModel.Key = "0";
                    }
                    contactAddressViewModel.ContactKey = contactViewModel.SelectedContact.Key;
                    contactAddressViewModel.ShowType = TransferUI.Utilities.LanguageResManager.GetResourceValue("contact_id_5");
                    contactAddressViewModel.Type = this.contactEditResourceBag["contact_id_5"];
                    contactAddressViewModel.Country = "";
                    contactAddressViewModel.City = "";
                    contactAddressViewModel.State = "";
                    contactAddressViewModel.Street = "";
                    contactAddressViewModel.PostalCode = "";
                    contactViewModel.SelectedContact.Addresses.Add(contactAddressViewModel);
                }
            }
        }

        /// <summary>
        /// Applies a typed custom label to the row stored in _contextMenuBorder, then restores the
        /// label text block and re-enables the label menu.
        /// </summary>
        private void txb_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            string tag = textBox.Tag as string;
            // An empty box leaves Type and Label unchanged, but the text box is still hidden and
            // the menu re-enabled below.
            if (!string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(textBox.Text))
            {
                // A custom label goes into both Type and Label, unlike a preset label, which
                // clears Label.
                if (tag == "PhoneNumber")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                    contactKeyValueViewModel.Type = textBox.Text;
                    contactKeyValueViewModel.Label = textBox.Text;
                }
                if (tag == "EmailAddresses")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                    contactKeyValueViewModel.Type = textBox.Text;
                    contactKeyValueViewModel.Label = textBox.Text;
                }
                if (tag == "Urls")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                    contactKeyValueViewModel.Type = textBox.Text;
                    contactKeyValueViewModel.Label = textBox.Text;
                }
                if (tag == "RelatedNames")
                {
                    ContactKeyValueViewModel contactKeyValueViewModel = _contextMenuBorder.DataContext as ContactKeyValueViewModel;
                    contactKeyValueViewModel.Type = textBox.Text;
                    contactKeyValueViewModel.Label = textBox.Text;
                }
                if (tag == "DateTime")
                {
                    ContactDateViewModel contactDateViewModel = _contextMenuBorder.DataContext as ContactDateViewModel;
                    contactDateViewModel.Type = textBox.Text;
                    contactDateViewModel.Label = textBox.Text;
                }
                if (tag == "InstantMessage")
                {
                    ContactIMViewModel contactIMViewModel = _contextMenuBorder.DataContext as ContactIMViewModel;
                    contactIMViewModel.Type = textBox.Text;
                    contactIMViewModel.Label = textBox.Text;
                }
                if (tag == "StreetAddress")
                {
                    ContactAddressViewModel contactAddressViewModel = _contextMenuBorder.DataContext as ContactAddressViewModel;
                    contactAddressViewModel.Type = textBox.Text;
                    contactAddressViewModel.Label = textBox.Text;
                }
            }
            // Relies on the row template: the Border's first visual child is a DockPanel whose
            // child 0 is the label TextBox and child 1 the label TextBlock, the same layout
            // AddCustomerLabel uses.
            DockPanel labelPanel = VisualTreeHelper.GetChild(_contextMenuBorder, 0) as DockPanel;
            TextBlock labelTextBlock = VisualTreeHelper.GetChild(labelPanel, 1) as TextBlock;
            textBox.Visibility = System.Windows.Visibility.Collapsed;
            labelTextBlock.Visibility = System.Windows.Visibility.Visible;
            this._contextMenuVisibility = true;

            // Unsubscribes itself because AddCustomerLabel subscribes again on every use; without
            // this, each later focus loss would run the handler once for every earlier
            // subscription.
            textBox.LostFocus -= new RoutedEventHandler(txb_LostFocus);
        }

        /// <summary>
        /// Turns the stored row's label into an editable 60-wide text box, blocks the label menu,
        /// focuses the box and waits for txb_LostFocus to finish the edit.
        /// </summary>
        private void AddCustomerLabel()
        {
            DockPanel labelPanel = VisualTreeHelper.GetChild(_contextMenuBorder, 0) as DockPanel;
            TextBox labelTextBox = VisualTreeHelper.GetChild(labelPanel, 0) as TextBox;
            TextBlock labelTextBlock = VisualTreeHelper.GetChild(labelPanel, 1) as TextBlock;

            labelTextBox.Width = 60;
            labelTextBox.Visibility = System.Windows.Visibility.Visible;
            labelTextBlock.Visibility = System.Windows.Visibility.Collapsed;

            // Blocks BorderShowMenu_Click from reopening the menu until txb_LostFocus sets this
            // back to true.
            this._contextMenuVisibility = false;
            labelTextBox.Focus();
            // Subscribed after Focus is called, so focus moving into the box does not count; the
            // handler runs when focus next leaves it.
            labelTextBox.LostFocus += new RoutedEventHandler(txb_LostFocus);
        }

        /// <summary>
        /// Opens the instant-message service menu under the clicked Border and stores it for
        /// IM_MenuItem_Click; unlike BorderShowMenu_Click it opens the menu unconditionally.
        /// </summary>
        private void IMTxbMenu_Click(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;

            _IMMenuTextBox = border;

            border.ContextMenu.PlacementTarget = border;
            border.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            border.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Switches an instant-message row's Service to the chosen menu header and rewrites User so
        /// it carries the new service instead of the old one.
        /// </summary>
        private void IM_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            object contextMenuDataContext = this.DataContext;
            MenuItem item = sender as MenuItem;
            if (item != null)
            {
                string tag = item.Tag as string;
                if (_IMMenuTextBox != null)
                {
                    ContactIMViewModel m = _IMMenuTextBox.DataContext as ContactIMViewModel;
                    // The old service is kept to strip it from User: with Service "A" and User
                    // "bobA", picking "B" sets User to "bobB". Replace removes every occurrence of
                    // the old service text.
                    string temp = m.Service;
                    m.Service = item.Header.ToString();
                    string userName = m.User;
                    if (!string.IsNullOrEmpty(temp))
                    {
                        if (m.User.Contains(temp))
                        {
                            userName = m.User.Replace(temp, "");
                        }
                        else if (m.User.Contains("-"))
                        {
                            userName = m.User.Split('-')[0];
                            m.User = userName + "-" + m.Service;
                            return;
                        }
                    }
                    else
                    {
                        // With no previous service, the new service is appended to the whole User
                        // text.
                        userName = m.User;
                    }
                    m.User = userName + m.Service;
                }
            }
        }

        /// <summary>
        /// Closes the edit panel and either updates an existing contact or inserts a new one, then
        /// reselects the first contact and restores main window focus.
        /// </summary>
        private void SaveContactBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the animations so the shrink starts from the current panel height,
            // detaching the old Completed handlers first.
            this.CancelAnimationEvent(); this.CreateAnimation();
            ContactViewModel contactVM = this.DataContext as ContactViewModel;
            if (contactVM != null)
            {
                // Saving happens only inside this guard, so a click during a running slide saves
                // nothing, though the steps after the guard still run.
                if (_canExecuteAnimation)
                {
                    _canExecuteAnimation = false;
                    this.showContactDataPanel.Visibility = Visibility.Visible;
                    // The read-only panel is made visible before the edit panel shrinks, and
                    // _saveContactAnimation_Completed collapses the edit panel at the end.
                    this.EditDataStackPanel.BeginAnimation(StackPanel.HeightProperty, this._saveContactAnimation);
                    // A non-empty Key marks a contact that already exists; a contact with no Key
                    // is new and is built into a ContactEntity.
                    if (contactVM.SelectedContact != null && !string.IsNullOrEmpty(contactVM.SelectedContact.Key))
                    {
                        contactVM.ModifyContact();
                    }
                    else if (contactVM.SelectedContact != null)
                    {
                        // Nothing is inserted if CreateContactEntity returns null; the entity is
                        // passed as a one-item list.
                        ContactEntity contactEntity = contactVM.SelectedContact.CreateContactEntity(false);
                        if (contactEntity != null)
                        {
                            List<ContactEntity> contactEntityList = new List<ContactEntity>();
                            contactEntityList.Add(contactEntity);
                            contactVM.InsertContact(contactEntityList);
                        }
                    }
                }

                // Outside the guard: the first contact becomes selected when any exist, and
                // IsHasData shows the empty-state element only when the list is empty.
                if (contactVM.Contacts.Count > 0)
                {
                    contactVM.Contacts.First().IsSelected = true;
                    contactVM.IsHasData = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    contactVM.IsHasData = System.Windows.Visibility.Visible;
                }

                // IsFocus is set false when editing starts and true again here once editing ends.
                TransferUI.Utilities.MainViewManager mainViewManager = Utilities.MainViewManager.getInstence();
                MainWindowViewModel mainViewModel = mainViewManager.MainWindowVM;
                if (mainViewModel != null)
                {
                    mainViewModel.IsFocus = true;
                }
            }
        }

        /// <summary>
        /// Throws away unsaved edits through GetCanceledContactItemVM, reselects the first contact,
        /// and closes the edit panel with the shrink animation.
        /// </summary>
        private void QuitEditBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CancelAnimationEvent(); this.CreateAnimation();
            if (_canExecuteAnimation)
            {
                ContactViewModel contactVM = this.DataContext as ContactViewModel;
                if (contactVM != null)
                {
                    // The view model restores the contact state before the selection and
                    // visibility steps below read SelectedContact.
                    contactVM.GetCanceledContactItemVM();
                }
                _canExecuteAnimation = false;
                if (contactVM.Contacts.Count > 0)
                {
                    contactVM.Contacts.First().IsSelected = true;
                    contactVM.IsHasData = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    contactVM.IsHasData = System.Windows.Visibility.Visible;
                }
                // The read-only panel is shown again only for a contact with a Key, so cancelling
                // the addition of a new contact leaves it hidden.
                if (contactVM.SelectedContact != null && !string.IsNullOrEmpty(contactVM.SelectedContact.Key))
                {
                    this.showContactDataPanel.Visibility = Visibility.Visible;
                }
                this.EditDataStackPanel.BeginAnimation(StackPanel.HeightProperty, this._saveContactAnimation);
            }

            TransferUI.Utilities.MainViewManager mainViewManager = Utilities.MainViewManager.getInstence();
            MainWindowViewModel mainViewModel = mainViewManager.MainWindowVM;
            if (mainViewModel != null)
            {
                mainViewModel.IsFocus = true;
            }
        }

        /// <summary>
        /// Opens the edit panel for the selected contact by growing it from zero to
        /// ContactDetailStackPanel's height, and clears IsFocus on the main window view model.
        /// </summary>
        private void EditContactBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CancelAnimationEvent(); this.CreateAnimation();
            ContactViewModel contactVM = this.DataContext as ContactViewModel;
            if (contactVM != null)
            {
                if (_canExecuteAnimation)
                {
                    // Height is set to zero before showing the panel so it does not appear at full
                    // size before the animation starts.
                    this.EditDataStackPanel.Height = 0;
                    this.EditDataStackPanel.Visibility = Visibility.Visible;
                    this._canExecuteAnimation = false;
                    this.EditDataStackPanel.BeginAnimation(StackPanel.HeightProperty, this._editContactAnimation);
                }

                TransferUI.Utilities.MainViewManager mainViewManager = Utilities.MainViewManager.getInstence();
                MainWindowViewModel mainViewModel = mainViewManager.MainWindowVM;
                if (mainViewModel != null)
                {
                    mainViewModel.IsFocus = false;
                }
            }
        }

        /// <summary>
        /// Starts a new contact: opens the edit panel if it is closed, clears the list selection
        /// and makes a fresh item from CreateAddContactItemViewModel the SelectedContact.
        /// </summary>
        private void AddContactBtn_Click(object sender, RoutedEventArgs e)
        {
            this.CancelAnimationEvent(); this.CreateAnimation();
            ContactViewModel contactVM = this.DataContext as ContactViewModel;
            if (contactVM != null)
            {
                // Hides the empty-state element at once, even if the guard below skips the rest.
                contactVM.IsHasData = System.Windows.Visibility.Collapsed;
                if (_canExecuteAnimation)
                {
                    // The grow animation runs only when the panel is collapsed; if it is already
                    // open from an edit, only the selection and SelectedContact change.
                    if (this.EditDataStackPanel.Visibility == Visibility.Collapsed)
                    {
                        this.EditDataStackPanel.Height = 0;
                        this.EditDataStackPanel.Visibility = Visibility.Visible;
                        this.ContactDetailStackPanel.Visibility = Visibility.Visible;
                        this._canExecuteAnimation = false;
                        this.EditDataStackPanel.BeginAnimation(StackPanel.HeightProperty, this._editContactAnimation);
                    }
                    // Clearing the selection before SelectedContact is replaced matters, because
                    // ContactListView_SelectionChanged sets SelectedContact to null once nothing
                    // is selected.
                    if (this.ContactListView.SelectedItem != null)
                    {
                        this.ContactListView.SelectedItems.Clear();
                    }
                    contactVM.SelectedContact = contactVM.CreateAddContactItemViewModel();
                }
            }

            TransferUI.Utilities.MainViewManager mainViewManager = Utilities.MainViewManager.getInstence();
            MainWindowViewModel mainViewModel = mainViewManager.MainWindowVM;
            if (mainViewModel != null)
            {
                mainViewModel.IsFocus = false;
            }
        }

        /// <summary>
        /// A left click on the grid closes the leaf menu state: the view model is told "false",
        /// leafRadioBtn is unchecked and the remembered state is reset.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            if (contactViewModel != null)
            {
                contactViewModel.LeafContentMenuItemSwitchMethod("false");
                this.leafRadioBtn.IsChecked = false;
                _isMenuArrowChecked = false;
            }
        }

        /// <summary>
        /// Sets every contact's IsSelected to the box's new state, with isAllChecked set so
        /// ContactListView_SelectionChanged ignores the events this causes.
        /// </summary>
        private void SelectAllCheckBox_Click(object sender, RoutedEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            if (contactViewModel != null)
            {
                this.isAllChecked = true;
                CheckBox checkBox = sender as CheckBox;
                foreach (var item in contactViewModel.Contacts)
                {
                    // IsChecked.Value assumes a two-state box; in the third state IsChecked would
                    // be null.
                    item.IsSelected = checkBox.IsChecked.Value;
                }
                this.isAllChecked = false;
            }
        }

        /// <summary>
        /// Rebuilds the animations after a resize so their From and To match the new
        /// ContactDetailStackPanel height.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.CancelAnimationEvent(); this.CreateAnimation();
        }

        /// <summary>
        /// Routes the row context menu to the add and edit button handlers, passing this as sender,
        /// or runs DeleteContactCommand; the menu item's Tag must not be null.
        /// </summary>
        private void ListItemContextMenu_Click(object sender, RoutedEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            MenuItem menuItem = sender as MenuItem;
            string tagName = menuItem.Tag.ToString();
            if (tagName == "add")
            {
                this.AddContactBtn_Click(this, new RoutedEventArgs());
            }
            else if (tagName == "modify")
            {
                this.EditContactBtn_Click(this, new RoutedEventArgs());
            }
            else if (tagName == "delete")
            {
                if (contactViewModel != null)
                {
                    contactViewModel.DeleteContactCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Recomputes the list background and alternation on resize, this time from AllContacts
        /// alone: fewer than 18 contacts shows listBg with no alternation, and 18 or more
        /// alternates every 2 rows.
        /// </summary>
        private void ContactListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            if (contactViewModel != null)
            {
                // A null AllContacts counts as 0, so the background is shown.
                int cotNum = contactViewModel.AllContacts != null ? contactViewModel.AllContacts.Count : 0;
                if (cotNum < 18)
                {
                    listBg.Visibility = Visibility.Visible;
                    ContactListView.AlternationCount = 0;
                }
                else
                {
                    listBg.Visibility = Visibility.Collapsed;
                    ContactListView.AlternationCount = 2;
                }
            }
        }

        /// <summary>
        /// Lets a checked leafRadioBtn be unchecked by clicking it again, which a radio button does
        /// not do by itself.
        /// </summary>
        private void leafRadioBtn_Click(object sender, RoutedEventArgs e)
        {
            var currentStatus = this.leafRadioBtn.IsChecked.Value;
            // First click: IsChecked true, stored false, so true is stored. Second click:
            // IsChecked still true and equal to the stored value, so the button is unchecked and
            // the stored value reset to false.
            if (currentStatus == this._isMenuArrowChecked)
            {
                this.leafRadioBtn.IsChecked = !currentStatus;
                this._isMenuArrowChecked = false;
            }
            else
            {
                this._isMenuArrowChecked = currentStatus;
            }
        }

        /// <summary>
        /// The Delete key removes the selected contacts through the same command as the context
        /// menu, but only when HasSelectedItem reports a selection.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            ContactViewModel contactViewModel = this.DataContext as ContactViewModel;
            if (contactViewModel != null && e.Key == Key.Delete && contactViewModel.HasSelectedItem())
            {
                contactViewModel.DeleteContactCommand.Execute(null);
            }
        }

        /// <summary>
        /// Captures the plain list's header check box and selects the first row, which raises
        /// SelectionChanged and fills the detail panel; if row 0 is already selected nothing
        /// changes.
        /// </summary>
        private void CheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _isAllChecked = sender as CheckBox;
            if (ContactListView.SelectedIndex != 0)
            {
                ContactListView.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Same as CheckBox_Loaded for the virtualized list: captures its header box and selects
        /// its first row.
        /// </summary>
        private void hugeCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
            _isAllHugeChecked = sender as CheckBox;
            if (HugeDataListView.SelectedIndex != 0)
            {
                HugeDataListView.SelectedIndex = 0;
            }
        }
    }
}
