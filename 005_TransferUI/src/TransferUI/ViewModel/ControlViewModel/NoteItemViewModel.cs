/*
 * Wraps a Note for list display by copying its key, subject, content and dates into bindable
 * string properties. Each setter stores its value, then raises OnPropertyChanged with the
 * property's name, so a bound view refreshes whenever a property is assigned.
 */
using System;
using CalrivioPodLib.Parsers.Information.Model;

namespace TransferUI.ViewModel.ControlViewModel
{
    public class NoteItemViewModel : ListItemViewModelBase
    {
        private string _noteKey;
        private string _noteTitle;
        private string _noteContent;
        private string _createdDate;
        private string _modifyDate;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, and the Note constructor never sets this field,
        /// so it keeps that value until CreateDateTime is assigned.
        /// </summary>
        private DateTime _createDateTime = new DateTime();
        public NoteItemViewModel()
        {

        }

        public NoteItemViewModel(Note noteItem)
        {
            // noteItem must not be null, or reading its members throws a NullReferenceException.
            NoteKey = noteItem.NoteKey;
            NoteTitle = noteItem.Subject;
            NoteContent = noteItem.Content;
            // ToShortDateString drops the time of day and formats by the current culture, so these
            // strings vary with the locale.
            CreateDate = noteItem.DateCreated.ToShortDateString();
            ModifyDate = noteItem.DateModified.ToShortDateString();
        }

        public string NoteKey
        {
            get { return _noteKey; }
            set
            {
                _noteKey = value;
                // The name passed must match the property name exactly, or bound views won't
                // refresh.
                OnPropertyChanged("NoteKey");
            }
        }
        public string NoteTitle
        {
            get { return _noteTitle; }
            set
            {
                _noteTitle = value;
                OnPropertyChanged("NoteTitle");
            }
        }
        public string NoteContent
        {
            get { return _noteContent; }
            set
            {
                _noteContent = value;
                OnPropertyChanged("NoteContent");
            }
        }
        public string CreateDate
        {
            get { return _createdDate; }
            set
            {
                _createdDate = value;
                OnPropertyChanged("CreateDate");
            }
        }

        public DateTime CreateDateTime
        {
            get { return _createDateTime; }
            set
            {
                _createDateTime = value;
                OnPropertyChanged("CreateDateTime");
            }
        }
        public string ModifyDate
        {
            get { return _modifyDate; }
            set
            {
                _modifyDate = value;
                OnPropertyChanged("ModifyDate");
            }
        }
    }
}
