/*
 * Holds one instant-message account of a contact (service, user name, label) for binding and editing; CreateIMEntity turns it back into an entity.
 */
using System;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Information;
namespace TransferUI.ViewModel.ControlViewModel
{
    public class ContactIMViewModel : ViewModelBase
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

        private ContactInfoCategoryEnum _contactCategory;
        public ContactInfoCategoryEnum ContactCategory
        {
            get { return _contactCategory; }
            set
            {
                _contactCategory = value;
                OnPropertyChanged("ContactCategory");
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

        private string _service = "";
        public string Service
        {
            get { return _service; }
            set
            {
                _service = value;
                OnPropertyChanged("Service");
            }
        }

        private string _user = "";
        public string User
        {
            get { return _user; }
            set
            {
                _user = value;
                OnPropertyChanged("User");
            }
        }

        /// <summary>
        /// A new blank row of the edit form; the form sets Type and ShowType.
        /// </summary>
        public ContactIMViewModel(string recordName)
        {
            this.RecordEntityName = recordName;
        }

        /// <summary>
        /// Type and ShowType both start from the entity's Type.
        /// </summary>
        public ContactIMViewModel(ContactIMEntity entity)
        {
            this.ContactKey = entity.ContactKey;
            this.Key = entity.Key;
            this.ContactCategory = entity.ContactCategory;
            this.RecordEntityName = entity.RecordEntityName;
            this.Type = entity.Type;
            this.Label = entity.Label;
            this.Service = entity.Service;
            this.User = entity.User;
            this.ShowType = entity.Type;
        }

        /// <summary>
        /// As ContactKeyValueViewModel.CreateKeyValueEntity: on modify the parent ContactKey and the
        /// row's own Key are kept (the list index when Key is empty); a new contact gets
        /// int.MaxValue as ContactKey and the index as Key.
        /// </summary>
        public ContactIMEntity CreateIMEntity(string recordEntityName, bool isModify, int key)
        {
            ContactIMEntity entity = new ContactIMEntity();
            if (isModify)
            {
                entity.ContactKey = this.ContactKey;
                entity.Key = string.IsNullOrEmpty(this.Key) ? key.ToString() : this.Key;
            }
            else
            {
                entity.ContactKey = int.MaxValue.ToString();
                entity.Key = key.ToString();
            }
            entity.ContactCategory = this.ContactCategory;
            entity.Type = this.Type;
            entity.Label = this.Label;
            entity.Service = this.Service;
            entity.User = this.User;
            entity.RecordEntityName = recordEntityName;
            return entity;
        }
    }
}
