/*
 * Holds one labelled date of a contact (birthday, anniversary...) for binding and editing; CreateDateEntity turns it back into an entity.
 */
using System;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Information;
namespace TransferUI.ViewModel.ControlViewModel
{
    public class ContactDateViewModel : ViewModelBase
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

        private DateTime? _value;
        public DateTime? Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// A new blank row of the edit form; the form sets Type and ShowType.
        /// </summary>
        public ContactDateViewModel(string recordName)
        {
            this.RecordEntityName = recordName;
        }

        /// <summary>
        /// Type and ShowType both start from the entity's Type.
        /// </summary>
        public ContactDateViewModel(ContactDateEntity entity)
        {
            this.ContactKey = entity.ContactKey;
            this.Key = entity.Key;
            this.ContactCategory = entity.ContactCategory;
            this.RecordEntityName = entity.RecordEntityName;
            this.Type = entity.Type;
            this.Label = entity.Label;
            this.Value = entity.Value;
            this.ShowType = entity.Type;
        }

        /// <summary>
        /// As ContactKeyValueViewModel.CreateKeyValueEntity: on modify the parent ContactKey and the
        /// row's own Key are kept (the list index when Key is empty); a new contact gets
        /// int.MaxValue as ContactKey and the index as Key.
        /// </summary>
        public ContactDateEntity CreateDateEntity(string recordEntityName, bool isModify, int key)
        {
            ContactDateEntity entity = new ContactDateEntity();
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
            entity.Value = this.Value;
            entity.RecordEntityName = recordEntityName;
            return entity;
        }
    }
}
