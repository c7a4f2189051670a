/*
 * Holds one postal address of a contact for binding and editing: street, city, state, postal code,
 * country, plus a type or label. A new blank address gets the street address record name and a
 * localized default Type, while the entity constructor copies every field read from the device.
 * CreateAddressEntity builds the record to send back, choosing keys as ContactKeyValueViewModel
 * does: reused on modify, taken from the list index otherwise.
 */
using System;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Utilities;
namespace TransferUI.ViewModel.ControlViewModel
{
    public class ContactAddressViewModel: ViewModelBase
    {
        private string _contactKey = "";
        public string ContactKey
        {
            get { return _contactKey; }
            set
            {
                _contactKey = value;
                OnPropertyChanged("ContactKey");
            }
        }

        private string _modifiedType;
        public string ModifiedType
        {
            get { return _modifiedType; }
            set
            {
                _modifiedType = value;
            }
        }

        private string _key = "";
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
        /// The category defaults to Address, so a blank address made with the parameterless
        /// constructor still carries it.
        /// </summary>
        private ContactInfoCategoryEnum _contactCategory = ContactInfoCategoryEnum.Address;
        private string _country = "";
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                OnPropertyChanged("Country");
            }
        }

        private string _postalCode = "";
        public string PostalCode
        {
            get { return _postalCode; }
            set
            {
                _postalCode = value;
                OnPropertyChanged("PostalCode");
            }
        }

        private string _state = "";
        public string State
        {
            get { return _state; }
            set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        private string _street = "";
        public string Street
        {
            get { return _street; }
            set
            {
                _street = value;
                OnPropertyChanged("Street");
            }
        }

        private string _type = "";
        public string Type
        {
            get { return _type; }
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        private string _showType = "";
        public string ShowType
        {
            get { return _showType; }
            set
            {
                _showType = value;
                OnPropertyChanged("ShowType");
            }
        }

        private string _label = "";
        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnPropertyChanged("Label");
            }
        }

        private string _city = "";
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged("City");
            }
        }
        
        private string _recordEntityName = "";
        public string RecordEntityName
        {
            get { return _recordEntityName; }
            set
            {
                _recordEntityName = value;
                OnPropertyChanged("RecordEntityName");
            }
        }

        public ContactInfoCategoryEnum ContactCategory
        {
            get { return _contactCategory; }
            set
            {
                _contactCategory = value;
                OnPropertyChanged("ContactCategory");
            }
        }

        /// <summary>
        /// Used for a newly added address row; ShowType and Label stay empty.
        /// </summary>
        public ContactAddressViewModel()
        {
            this.RecordEntityName = "com.apple.contacts.Street Address";
            this.Type = LanguageResManager.GetResourceValue("contact_id_5");
        }

        /// <summary>
        /// Copies every field of the device record; Type and ShowType both start from the entity's
        /// Type.
        /// </summary>
        public ContactAddressViewModel(ContactAddressEntity addressEntity)
        {
            this.ContactKey = addressEntity.ContactKey;
            this.Key = addressEntity.Key;
            this.ContactCategory = addressEntity.ContactCategory;
            this.Country = addressEntity.Country;
            this.PostalCode = addressEntity.PostalCode;
            this.State = addressEntity.State;
            this.Street = addressEntity.Street;
            this.Type = addressEntity.Type;
            this.ShowType = addressEntity.Type;
            this.Label = addressEntity.Label;
            this.City = addressEntity.City;
            this.RecordEntityName = addressEntity.RecordEntityName;
        }

        /// <summary>
        /// Keys follow the edit mode. On modify, the stored ContactKey and Key are reused, and the
        /// list index is used when Key is empty. Otherwise ContactKey is int.MaxValue as text and
        /// Key is the index, so the first address gets "0".
        /// </summary>
        public ContactAddressEntity CreateAddressEntity(string recordEntityName, bool isModify, int key)
        {
            ContactAddressEntity addressEntity = new ContactAddressEntity();
            if (isModify)
            {
                addressEntity.ContactKey = this.ContactKey;
                if (!string.IsNullOrEmpty(this.Key))
                {
                    addressEntity.Key = this.Key;
                }
                else
                {
                    addressEntity.Key = key.ToString();
                }
            }
            else
            {
                addressEntity.ContactKey = int.MaxValue.ToString();
                addressEntity.Key = key.ToString();
            }
            addressEntity.ContactCategory = this.ContactCategory;
            addressEntity.Country = this.Country;
            addressEntity.PostalCode = this.PostalCode;
            addressEntity.State = this.State;
            addressEntity.Street = this.Street;
            // When Label is set and equals Type, the record's Type becomes "other". A set Label
            // that differs from Type leaves Type unassigned, and an empty Label copies Type
            // unchanged. For example, Label "Home" with Type "Home" gives Type "other" and Label
            // "Home".
            if (!string.IsNullOrEmpty(this.Label))
            {
                if (this.Type == this.Label)
                {
                    addressEntity.Type = "other";
                }
            }
            else
            {
                addressEntity.Type = this.Type;
            }
            addressEntity.Label = this.Label;
            addressEntity.City = this.City;
            // The record name comes from the caller, not from RecordEntityName.
            addressEntity.RecordEntityName = recordEntityName;
            return addressEntity;
        }
    }
}
