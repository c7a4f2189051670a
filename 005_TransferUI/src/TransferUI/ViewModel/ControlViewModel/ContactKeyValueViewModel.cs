/*
 * Holds one labelled single-value contact field, such as a phone number, e-mail, URL or related
 * name, for binding and editing. It is filled either from a ContactKeyValueEntity read from the
 * device or, for a new blank row, from just a record name that selects a localized default Type.
 * CreateKeyValueEntity turns it back into an entity, choosing keys from the edit mode and from the
 * list position passed in by ContactItemViewModel.
 */
using System;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Utilities;
namespace TransferUI.ViewModel.ControlViewModel
{
    public class ContactKeyValueViewModel : ViewModelBase
    {
        const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";
        const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";
        const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";
        const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";
        const string IM_ENTITY_NAME = "com.apple.contacts.IM";
        const string DATE_ENTITY_NAME = "com.apple.contacts.Date";
        const string URL_ENTITY_NAME = "com.apple.contacts.URL";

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

        private string _modifiedType;
        public string ModifiedType
        {
            get { return _modifiedType; }
            set
            {
                _modifiedType = value;
            }
        }

        private ContactInfoCategoryEnum _contactCategory;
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

        private string _value = "";
        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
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
        /// Picks the default Type text from the record name. URL and e-mail use the same resource
        /// key, and any other record name, such as IM or Date, leaves Type empty. The field is set
        /// directly, so no change notification is raised, and ShowType stays empty.
        /// </summary>
        public ContactKeyValueViewModel(string recordName)
        {
            this.RecordEntityName = recordName;
            if (this.RecordEntityName == PHONE_NUMBER_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_4");
            }
            else if (this.RecordEntityName == EMAIL_ADDRESS_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_5");
            }
            else if (this.RecordEntityName == URL_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_5");
            }
            else if (this.RecordEntityName == RELATED_NAME_ENTITY_NAME)
            {
                _type = LanguageResManager.GetResourceValue("contact_id_8");
            }
        }

        /// <summary>
        /// Type and ShowType both start from the entity's Type.
        /// </summary>
        public ContactKeyValueViewModel(ContactKeyValueEntity keyValueEntity)
        {
            this.ContactKey = keyValueEntity.ContactKey;
            this.Key = keyValueEntity.Key;
            this.ContactCategory = keyValueEntity.ContactCategory;
            this.Type = keyValueEntity.Type;
            this.ShowType = keyValueEntity.Type;
            this.Label = keyValueEntity.Label;
            this.Value = keyValueEntity.Value;
            this.RecordEntityName = keyValueEntity.RecordEntityName;
        }

        /// <summary>
        /// On modify, the parent ContactKey is kept and the entry's own Key is reused, falling back
        /// to the list index when Key is empty. On a new contact, ContactKey is int.MaxValue as
        /// text and Key is the index, so the third row gets "2".
        /// </summary>
        public ContactKeyValueEntity CreateKeyValueEntity(string recordEntityName, bool isModify, int key)
        {
            ContactKeyValueEntity keyValueEntity = new ContactKeyValueEntity();
            if (isModify)
            {
                keyValueEntity.ContactKey = this.ContactKey;
                if (!string.IsNullOrEmpty(this.Key))
                {
                    keyValueEntity.Key = this.Key;
                }
                else
                {
                    keyValueEntity.Key = key.ToString();
                }
            }
            else
            {
                keyValueEntity.ContactKey = int.MaxValue.ToString();
                keyValueEntity.Key = key.ToString();
            }
            
            keyValueEntity.ContactCategory = this.ContactCategory;
            // With a non-empty Label, Type is assigned only when it equals Label, and then as the
            // contact_id_8 resource text rather than the Label itself; a Label that differs from
            // Type leaves the entity's Type unassigned here. With an empty Label, the current Type
            // is copied.
            if (!string.IsNullOrEmpty(this.Label))
            {
                if (this.Type == this.Label)
                {
                    keyValueEntity.Type = LanguageResManager.GetResourceValue("contact_id_8");
                }
            }
            else
            {
                keyValueEntity.Type = this.Type;
            }
            keyValueEntity.Label = this.Label;
            keyValueEntity.Value = this.Value;
            // Uses the record name passed by the caller, not the one held in RecordEntityName.
            keyValueEntity.RecordEntityName = recordEntityName;
            return keyValueEntity;
        }
    }
}
