/*
 * Wraps one device contact for a WPF view. CreateContactItemViewModel copies a ContactEntity's
 * name fields and child lists into bindable properties and observable collections, shows each
 * section whose list has entries, decodes the stored picture and derives SortName and
 * SortCategory. Every property setter raises OnPropertyChanged so bound controls refresh.
 * ChooseContactHeaderImageCommand lets the user pick an image file, which is cropped to a centred
 * square, re-encoded as PNG and stored in both Image and ContactHead. CreateContactEntity works in
 * the other direction: it builds a new ContactEntity from the current values and asks each child
 * view model to produce its own record, given a record name and a list index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CalrivioPodLib.Parsers.Information;
using System.Windows.Input;
using TransferUI.Utilities;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using ToolsHelper;
using ToolsHelper.SysLog;
using CalrivioPodLib.CommonEnum;
namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// An instance is either created empty for a new contact or filled from a ContactEntity. The
    /// parameterless constructor leaves every collection empty and every section collapsed until
    /// CreateContactItemViewModel runs or the user edits.
    /// </summary>
    public class ContactItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Record names that CreateContactEntity writes into each child record. They are the same
        /// strings ContactKeyValueViewModel compares against when it picks a default Type.
        /// </summary>
        const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";
        const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";
        const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";
        const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";
        const string IM_ENTITY_NAME = "com.apple.contacts.IM";
        const string DATE_ENTITY_NAME = "com.apple.contacts.Date";
        const string URL_ENTITY_NAME = "com.apple.contacts.URL";

        /// <summary>
        /// Record key copied from the entity. CreateContactEntity writes it back only when an
        /// existing contact is being modified.
        /// </summary>
        private string _key;
        public string Key
        {
            get { return _key; }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
            }
        }

        /// <summary>
        /// The name parts start as empty strings rather than null, so FullName's checks see an
        /// empty name on a new instance.
        /// </summary>
        private string _firstName = "";
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        /// <summary>
        /// Gets the complete name with first name and last name.
        /// </summary>
        public string FullName
        {
            // Falls back in this order: first and last name joined by a space, first alone, last
            // alone, middle, company, then the literal Unknown. For example, FirstName "Ann" with
            // an empty LastName gives "Ann", and a contact with only CompanyName set gives the
            // company.
            get
            {
                if (!string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName))
                    return FirstName + " " + LastName;
                else if (!string.IsNullOrEmpty(FirstName))
                    return FirstName;
                else if (!string.IsNullOrEmpty(LastName))
                    return LastName;
                else if (!string.IsNullOrEmpty(MiddleName))
                    return MiddleName;
                else if (!string.IsNullOrEmpty(CompanyName))
                    return CompanyName;
                else
                    return "Unknown";
            }
        }

        private string _lastName = "";
        public string LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                OnPropertyChanged("LastName");
            }
        }

        private string _displayAsCompany;
        public string DisplayAsCompany
        {
            get { return _displayAsCompany; }
            set
            {
                _displayAsCompany = value;
                OnPropertyChanged("DisplayAsCompany");
            }
        }


        /// <summary>
        /// Default portrait loaded from the application's relative resource URI. It is replaced
        /// when the entity carries picture bytes or the user picks an image.
        /// </summary>
        private BitmapSource _contactHead = new BitmapImage(new Uri("/Resources/Image/Contact/contact_head.png", UriKind.Relative));
        public BitmapSource ContactHead
        {
            get { return _contactHead; }
            set
            {
                _contactHead = value;
                OnPropertyChanged("ContactHead");
            }
        }

        /// <summary>
        /// Raw picture bytes placed into the outgoing entity. ChooseContactHeaderImage fills it
        /// with PNG data, and ContactHead is the decoded form of those same bytes.
        /// </summary>
        private byte[] _image;
        public byte[] Image
        {
            get { return _image; }
            set
            {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        private string _jobTitle;
        public string JobTitle
        {
            get { return _jobTitle; }
            set
            {
                _jobTitle = value;
                OnPropertyChanged("JobTitle");
            }
        }

        private string _companyName;
        public string CompanyName
        {
            get { return _companyName; }
            set
            {
                _companyName = value;
                OnPropertyChanged("CompanyName");
            }
        }

        private string _department;
        public string Department
        {
            get { return _department; }
            set
            {
                _department = value;
                OnPropertyChanged("Department");
            }
        }

        private DateTime? _birthday;
        public DateTime? Birthday
        {
            get { return _birthday; }
            set
            {
                _birthday = value;
                OnPropertyChanged("Birthday");
            }
        }

        private string _nickname;
        public string Nickname
        {
            get { return _nickname; }
            set
            {
                _nickname = value;
                OnPropertyChanged("Nickname");
            }
        }

        private string _notes;
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                OnPropertyChanged("Notes");
            }
        }

        private string _middleName = "";
        public string MiddleName
        {
            get { return _middleName; }
            set
            {
                _middleName = value;
                OnPropertyChanged("MiddleName");
            }
        }

        private string _firstNameYomi;
        public string FirstNameYomi
        {
            get { return _firstNameYomi; }
            set
            {
                _firstNameYomi = value;
                OnPropertyChanged("FirstNameYomi");
            }
        }

        private string _lastNameYomi;
        public string LastNameYomi
        {
            get { return _lastNameYomi; }
            set
            {
                _lastNameYomi = value;
                OnPropertyChanged("LastNameYomi");
            }
        }

        private string _suffix;
        public string Suffix
        {
            get { return _suffix; }
            set
            {
                _suffix = value;
                OnPropertyChanged("Suffix");
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Loaded from the entity for display only; CreateContactEntity ignores it and always
        /// writes the contact record name.
        /// </summary>
        private string _recordEntityName;
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set
            {
                _recordEntityName = value;
                OnPropertyChanged("RecordEntityName");
            }
        }

        /// <summary>
        /// Comma-joined phone values built in CreateContactItemViewModel, with a comma after each
        /// value.
        /// </summary>
        private string _phoneText = "";
        public string PhoneText
        {
            get { return _phoneText; }
            set
            {
                _phoneText = value;
                OnPropertyChanged("PhoneText");
            }
        }

        /// <summary>
        /// Child collections bound to the editing lists. Each entry later produces one record in
        /// CreateContactEntity, in collection order.
        /// </summary>
        private ObservableCollection<ContactKeyValueViewModel> _phoneNumbers = new ObservableCollection<ContactKeyValueViewModel>();
        public ObservableCollection<ContactKeyValueViewModel> PhoneNumbers
        {
            get { return _phoneNumbers; }
            set
            {
                _phoneNumbers = value;
                OnPropertyChanged("PhoneNumbers");
            }
        }
        private ObservableCollection<ContactKeyValueViewModel> _emailAddresses = new ObservableCollection<ContactKeyValueViewModel>();
        public ObservableCollection<ContactKeyValueViewModel> EmailAddresses
        {
            get { return _emailAddresses; }
            set
            {
                _emailAddresses = value;
                OnPropertyChanged("EmailAddresses");
            }
        }
        private ObservableCollection<ContactAddressViewModel> _addresses = new ObservableCollection<ContactAddressViewModel>();
        public ObservableCollection<ContactAddressViewModel> Addresses
        {
            get { return _addresses; }
            set
            {
                _addresses = value;
                OnPropertyChanged("Addresses");
            }
        }
        private ObservableCollection<ContactKeyValueViewModel> _relatedNames = new ObservableCollection<ContactKeyValueViewModel>();
        public ObservableCollection<ContactKeyValueViewModel> RelatedNames
        {
            get { return _relatedNames; }
            set
            {
                _relatedNames = value;
                OnPropertyChanged("RelatedNames");
            }
        }
        private ObservableCollection<ContactIMViewModel> _iMS = new ObservableCollection<ContactIMViewModel>();
        public ObservableCollection<ContactIMViewModel> IMS
        {
            get { return _iMS; }
            set
            {
                _iMS = value;
                OnPropertyChanged("IMS");
            }
        }
        private ObservableCollection<ContactDateViewModel> _dates = new ObservableCollection<ContactDateViewModel>();
        public ObservableCollection<ContactDateViewModel> Dates
        {
            get { return _dates; }
            set
            {
                _dates = value;
                OnPropertyChanged("Dates");
            }
        }
        private ObservableCollection<ContactKeyValueViewModel> _urls = new ObservableCollection<ContactKeyValueViewModel>();
        public ObservableCollection<ContactKeyValueViewModel> Urls
        {
            get { return _urls; }
            set
            {
                _urls = value;
                OnPropertyChanged("Urls");
            }
        }

        /// <summary>
        /// Section visibilities start Collapsed. They switch to Visible when the matching list has
        /// entries, both on load and in CreateContactEntity; nothing in this class sets them back
        /// to Collapsed.
        /// </summary>
        private Visibility _phoneVisiable = Visibility.Collapsed;
        public Visibility PhoneNumberVisiable
        {
            get { return _phoneVisiable; }
            set
            {
                _phoneVisiable = value;
                OnPropertyChanged("PhoneNumberVisiable");
            }
        }

        private Visibility _emailAddressVisiable = Visibility.Collapsed;
        public Visibility EmailAddressVisiable
        {
            get { return _emailAddressVisiable; }
            set
            {
                _emailAddressVisiable = value;
                OnPropertyChanged("EmailAddressVisiable");
            }
        }

        private Visibility _addressVisiable = Visibility.Collapsed;
        public Visibility AddressVisiable
        {
            get { return _addressVisiable; }
            set
            {
                _addressVisiable = value;
                OnPropertyChanged("AddressVisiable");
            }
        }

        private Visibility _relatedNameVisiable = Visibility.Collapsed;
        public Visibility RelatedNameVisiable
        {
            get { return _relatedNameVisiable; }
            set
            {
                _relatedNameVisiable = value;
                OnPropertyChanged("RelatedNameVisiable");
            }
        }

        private Visibility _imVisiable = Visibility.Collapsed;
        public Visibility IMSVisiable
        {
            get { return _imVisiable; }
            set
            {
                _imVisiable = value;
                OnPropertyChanged("IMSVisiable");
            }
        }

        private Visibility _datesVisiable = Visibility.Collapsed;
        public Visibility DatesVisiable
        {
            get { return _datesVisiable; }
            set
            {
                _datesVisiable = value;
                OnPropertyChanged("DatesVisiable");
            }
        }

        private Visibility _urlVisiable = Visibility.Collapsed;
        public Visibility UrlVisiable
        {
            get { return _urlVisiable; }
            set
            {
                _urlVisiable = value;
                OnPropertyChanged("UrlVisiable");
            }
        }

        /// <summary>
        /// Index letter used for grouping: an upper-case ASCII letter or #, set by
        /// CreateSortCategory.
        /// </summary>
        private string _sortCategory;
        public string SortCategory
        {
            get { return _sortCategory; }
            set
            {
                _sortCategory = value;
                OnPropertyChanged("SortCategory");
            }
        }
        /// <summary>
        /// Display and sort text built from the name parts, with a localized fallback, set by
        /// CreateSortCategory.
        /// </summary>
        private string _sortName;
        public string SortName
        {
            get { return _sortName; }
            set
            {
                _sortName = value;
                OnPropertyChanged("SortName");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private ICommand _chooseContactHeaderImageCommand;
        public ICommand ChooseContactHeaderImageCommand
        {
            // Each read creates a new RelayCommand that calls ChooseContactHeaderImage; the
            // command parameter is ignored.
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ChooseContactHeaderImage();
                });
            }
            set
            {
                _chooseContactHeaderImageCommand = value;
            }
        }

        public ContactItemViewModel()
        { 
        }

        /// <summary>
        /// Fills every property from the entity in one step.
        /// </summary>
        public ContactItemViewModel(ContactEntity contact)
        {
            CreateContactItemViewModel(contact);
        }

        /// <summary>
        /// Copies the scalar fields first, then the picture, then each child list, and ends with
        /// CreateSortCategory, which reads the entity rather than these properties.
        /// </summary>
        public void CreateContactItemViewModel(ContactEntity contact)
        {
            Key = contact.Key;
            FirstName = contact.FirstName;
            LastName = contact.LastName;
            DisplayAsCompany = contact.DisplayAsCompany;
            Image = contact.Image;
            JobTitle = contact.JobTitle;
            CompanyName = contact.CompanyName;
            Department = contact.Department;
            Birthday = contact.Birthday;
            Nickname = contact.Nickname;
            Notes = contact.Notes;
            MiddleName = contact.MiddleName;
            FirstNameYomi = contact.FirstNameYomi;
            LastNameYomi = contact.LastNameYomi;
            Suffix = contact.Suffix;
            Title = contact.Title;
            RecordEntityName = contact.RecordEntityName;

            // A null or zero-length picture falls back to the bundled default portrait instead of
            // decoding empty bytes.
            if (contact.Image != null && contact.Image.Length>0)
                ContactHead = ImageHelper.ConvertBytesToBitmapSource(contact.Image);
            else
                ContactHead = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Contact/contact_head.png", UriKind.Relative));
            // A list is cleared, refilled and its section shown only when the entity's list has
            // entries; an empty list leaves the current collection and visibility unchanged. Count
            // is read directly, so none of the entity's lists may be null.
            if (contact.PhoneNumberList.Count > 0 ){
                string phones = "";
                PhoneNumbers.Clear();
                foreach (var item in contact.PhoneNumberList)
                {
                    // Puts a comma after every value, so the values 123 and 456 give "123,456,".
                    phones = phones + item.Value + ",";
                    PhoneNumbers.Add(new ContactKeyValueViewModel(item));
                }
                PhoneText = phones;
                PhoneNumberVisiable = Visibility.Visible;
            }

            if (contact.EmailAddressList.Count > 0) { 
                EmailAddresses.Clear();
                foreach (var item in contact.EmailAddressList)
                {
                    EmailAddresses.Add(new ContactKeyValueViewModel(item));
               }
                EmailAddressVisiable=Visibility.Visible;
            }

            if (contact.AddressLit.Count > 0)
            {
                Addresses.Clear();
                foreach (var item in contact.AddressLit)
                {
                    Addresses.Add(new ContactAddressViewModel(item));
                }
                AddressVisiable = Visibility.Visible;
            }
            if (contact.RelatedNameList.Count > 0)
            {
                RelatedNames.Clear();
                foreach (var item in contact.RelatedNameList)
                {
                    RelatedNames.Add(new ContactKeyValueViewModel(item));
                }
                RelatedNameVisiable = Visibility.Visible;
            }

            if (contact.IMList.Count > 0) { 
                IMS.Clear();
                foreach (var item in contact.IMList)
                {
                    IMS.Add(new ContactIMViewModel(item));
                }
                IMSVisiable = Visibility.Visible;
           }

            if (contact.DateList.Count > 0) {
                Dates.Clear();
                foreach (var item in contact.DateList)            
                {
                    Dates.Add(new ContactDateViewModel(item));
                }
                DatesVisiable = Visibility.Visible;
            }

            if (contact.UrlList.Count > 0) {
                Urls.Clear();
                foreach (var item in contact.UrlList)
                {
                    Urls.Add(new ContactKeyValueViewModel(item));                
                }
                UrlVisiable = Visibility.Visible;
            }

            // Runs last so the sort fields reflect the entity that was just loaded.
            CreateSortCategory(contact);
        }

        /// <summary>
        /// SortName and SortCategory use different priorities. SortName prefers FirstName, then
        /// LastName, then CompanyName. The index letter prefers LastName, then FirstName, then
        /// CompanyName. For FirstName "Ann" and LastName "smith", SortName is "Ann smith" and
        /// SortCategory is "S".
        /// </summary>
        private void CreateSortCategory(ContactEntity contact)
        {
            if (!string.IsNullOrEmpty(contact.FirstName))
            {
                if (!string.IsNullOrEmpty(contact.LastName))
                    this.SortName = contact.FirstName + " " + contact.LastName;
                else
                    this.SortName = contact.FirstName;
            }
            else if (!string.IsNullOrEmpty(contact.LastName))
                this.SortName = contact.LastName;
            else if (!string.IsNullOrEmpty(contact.CompanyName))
                this.SortName = contact.CompanyName;
            else
                this.SortName = LanguageResManager.GetResourceValue("contact_id_48");
            // When LastName, FirstName and CompanyName are all empty, SortCategory is not assigned
            // and keeps its earlier value, which is null on a new instance.
            if (!string.IsNullOrEmpty(contact.LastName))
            {
                // Only the first character decides the group, so a name starting with a digit or
                // with a non-ASCII letter such as É goes under #.
                if (IsCharLetter(contact.LastName[0]))
                {
                    this.SortCategory = contact.LastName.ToUpper().Substring(0, 1);
                }
                else
                {
                    this.SortCategory = "#";
                }
            }
            else if (!string.IsNullOrEmpty(contact.FirstName))
            {
                if (IsCharLetter(contact.FirstName[0]))
                {
                    this.SortCategory = contact.FirstName.ToUpper().Substring(0, 1);
                }
                else
                {
                    this.SortCategory = "#";
                }
            }
            else if (!string.IsNullOrEmpty(contact.CompanyName))
            {
                if (IsCharLetter(contact.CompanyName[0]))
                {
                    this.SortCategory = contact.CompanyName.ToUpper().Substring(0, 1);
                }
                else
                {
                    this.SortCategory = "#";
                }
            }

        }

        /// <summary>
        /// Accepts ASCII A–Z (65–90) and a–z (97–122) only. Every other character, including
        /// accented and non-Latin letters, returns false.
        /// </summary>
        private bool IsCharLetter(char c)
        {
            int i = c;
            if ((i > 64 && i < 91) || (i > 96 && i < 123))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Shows the file dialog, then decodes, crops and re-encodes the chosen picture. A
        /// cancelled dialog gives a null or empty path, and nothing changes.
        /// </summary>
        private void ChooseContactHeaderImage()
        {
            string contactHeadFilePath = ToolsHelperView.FileChooseDialog("image file(*.bmp,*.jpg,*.png,*gif,*tiff,*icon)|*.png;*.jpg;*.bmp;*.gif;*.icon;*.tiff");

            if (!string.IsNullOrEmpty(contactHeadFilePath))
            {
                try
                {
                    // The file is opened read-only and stays open while the image is decoded from
                    // it.
                    using (FileStream fs = new FileStream(contactHeadFilePath, FileMode.Open, FileAccess.Read))
                    {
                        BitmapImage bi1 = new BitmapImage();
                        bi1.BeginInit();
                        bi1.StreamSource = fs;
                        // Setting only DecodePixelWidth makes WPF scale the height in proportion,
                        // so a 400×200 file decodes as 90×45.
                        bi1.DecodePixelWidth = 90;
                        bi1.EndInit();

                        if (bi1.PixelWidth > 90)
                        {
                            bi1 = new BitmapImage();
                            bi1.BeginInit();
                            bi1.StreamSource = fs;
                            bi1.EndInit();
                        }

                        // Crops the largest centred square by trimming the longer side equally at
                        // both ends. For a 120×90 bitmap, x is (120-90)/2 = 15, giving a 90×90
                        // rectangle at (15,0); a 90×120 bitmap gives 90×90 at (0,15). Integer
                        // division drops an odd leftover pixel, so a 121×90 bitmap also starts at
                        // x = 15.
                        var rect = new Int32Rect();
                        if (bi1.PixelWidth > bi1.PixelHeight)
                        {
                            var x = (bi1.PixelWidth - bi1.PixelHeight) / 2;
                            rect.X = Convert.ToInt32(x);
                            rect.Y = 0;
                            rect.Width = Convert.ToInt32(bi1.PixelHeight);
                            rect.Height = Convert.ToInt32(bi1.PixelHeight);
                        }
                        else
                        {
                            var y = (bi1.PixelHeight - bi1.PixelWidth) / 2;
                            rect.X = 0;
                            rect.Y = Convert.ToInt32(y);
                            rect.Width = Convert.ToInt32(bi1.PixelWidth);
                            rect.Height = Convert.ToInt32(bi1.PixelWidth);
                        }
                        // Bytes per cropped row. With a 32-bit format and width 90 that is 32*90/8
                        // = 360, and the buffer holds 90 such rows, or 32400 bytes.
                        var stride = bi1.Format.BitsPerPixel * rect.Width / 8;
                        var pixels = new byte[rect.Height * stride];
                        bi1.CopyPixels(rect, pixels, stride, 0);
                        // Builds the square bitmap from the copied pixels, keeping the source
                        // format and palette so the stride stays consistent with the data.
                        BitmapSource bi2 = BitmapSource.Create(rect.Width, rect.Height, 0, 0, bi1.Format, bi1.Palette, pixels, stride);
                        // Re-encodes as PNG so that Image holds the bytes placed into the entity
                        // and ContactHead is decoded from exactly those bytes.
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bi2));
                        using (MemoryStream ms = new MemoryStream())
                        {
                            encoder.Save(ms);
                            this.Image = ms.ToArray();
                            this.ContactHead = Utilities.ImageHelper.ConvertBytesToBitmapSource(this.Image);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // File and decoding failures are caught and logged. In that case Image and
                    // ContactHead keep their previous values.
                    LogMessager.WriteInfo("create contact head image fail+:" + ex);
                }
            }
        }

        /// <summary>
        /// Builds a fresh ContactEntity from the current values. RecordEntityName is always set to
        /// the contact record name, whatever was loaded.
        /// </summary>
        public ContactEntity CreateContactEntity(bool isModify)
        {
            ContactEntity contact = new ContactEntity();
            // When isModify is false, the key is int.MaxValue as text, whatever Key holds.
            contact.Key = isModify ? Key : int.MaxValue.ToString();
            contact.FirstName = FirstName;
            contact.LastName = LastName;
            contact.DisplayAsCompany = DisplayAsCompany;
            contact.Image = Image;
            contact.JobTitle = JobTitle;
            contact.CompanyName = CompanyName;
            contact.Department = Department;
            contact.Birthday = Birthday;
            contact.Nickname = Nickname;
            contact.Notes = Notes;
            contact.MiddleName = MiddleName;
            contact.FirstNameYomi = FirstNameYomi;
            contact.LastNameYomi = LastNameYomi;
            contact.Suffix = Suffix;
            contact.Title = Title;
            contact.RecordEntityName = "com.apple.contacts.Contact";
            // Each child record receives its record name and its index i. On a new contact, two
            // phone numbers therefore get keys "0" and "1"; on modify, i is used only for entries
            // without a Key of their own. As a side effect, the section is marked Visible.
            if (PhoneNumbers.Count > 0)
            {
                for (int i = 0; i < PhoneNumbers.Count; i++)
                {
                    contact.PhoneNumberList.Add(PhoneNumbers[i].CreateKeyValueEntity(PHONE_NUMBER_ENTITY_NAME, isModify, i));
                }
                PhoneNumberVisiable = Visibility.Visible;
            }
            if (EmailAddresses.Count > 0)
            {
                for (int i = 0; i < EmailAddresses.Count; i++)
                {
                    contact.EmailAddressList.Add(EmailAddresses[i].CreateKeyValueEntity(EMAIL_ADDRESS_ENTITY_NAME, isModify, i));
                }
               EmailAddressVisiable = Visibility.Visible;
            }
            if (Addresses.Count > 0)
            {
                for (int i = 0; i < Addresses.Count; i++)
                {
                    contact.AddressLit.Add(Addresses[i].CreateAddressEntity(STREET_ADDRESS_ENTITY_NAME, isModify, i));
                }
                AddressVisiable = Visibility.Visible;
            }
            if (RelatedNames.Count > 0)
            {
                for (int i = 0; i < RelatedNames.Count; i++)
                {
                    contact.RelatedNameList.Add(RelatedNames[i].CreateKeyValueEntity(RELATED_NAME_ENTITY_NAME, isModify, i));
                }
                RelatedNameVisiable = Visibility.Visible;
            }
            if (IMS.Count > 0)
            {
                for (int i = 0; i < IMS.Count; i++)
                {
                    contact.IMList.Add(IMS[i].CreateIMEntity(IM_ENTITY_NAME, isModify, i));
                }
                IMSVisiable = Visibility.Visible;
            }
            if (Dates.Count > 0)
            {
                for (int i = 0; i < Dates.Count; i++)
                {
                    contact.DateList.Add(Dates[i].CreateDateEntity(DATE_ENTITY_NAME, isModify, i));
                }
                DatesVisiable = Visibility.Visible;
            }
            if (Urls.Count > 0)
            {
                for (int i = 0; i < Urls.Count; i++)
                {
                    contact.UrlList.Add(Urls[i].CreateKeyValueEntity(URL_ENTITY_NAME, isModify, i));
                }
                UrlVisiable = Visibility.Visible;
            }
            return contact;
        }
    }
}
