using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using BackupAndRestoreCommon;
using CalrivioPodLib.Parsers.Information;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// One conversation of the message pages: the other side's name, number and picture, and its messages.
    /// </summary>
    public class SMSContactViewModel : ListItemViewModelBase
    {
        private readonly SMSChatModel _chat;
        private BitmapSource _contacctImage;
        private byte[] _contactImageData;
        private string _dateText;
        private string _lastestTextMessage;

        public SMSContactViewModel(SMSChatModel chat)
        {
            _chat = chat;
        }

        public string FirstName
        {
            get { return _chat.FirstName ?? ""; }
        }

        public string LastName
        {
            get { return _chat.LastName ?? ""; }
        }

        /// <summary>
        /// The contact's name, empty when the number is in no contact.
        /// </summary>
        public string SMSName
        {
            get { return (FirstName + " " + LastName).Trim(); }
        }

        public string PhoneNumber
        {
            get { return _chat.Address; }
        }

        public string ServiceName
        {
            get { return _chat.ServiceName; }
        }

        /// <summary>
        /// Time stamp of the last message: seconds since 2001 when IsNewDate, since 1970 otherwise.
        /// </summary>
        public long Date
        {
            get { return _chat.Date; }
        }

        public bool IsNewDate
        {
            get { return _chat.IsNewDate; }
        }

        public BitmapSource ContacctImage
        {
            get { return _contacctImage; }
            set
            {
                _contacctImage = value;
                OnPropertyChanged("ContacctImage");
            }
        }

        public byte[] ContactImageData
        {
            get { return _contactImageData; }
            set
            {
                _contactImageData = value;
                OnPropertyChanged("ContactImageData");
            }
        }

        public string DateText
        {
            get { return _dateText; }
            set
            {
                _dateText = value;
                OnPropertyChanged("DateText");
            }
        }

        public string LastestTextMessage
        {
            get { return _lastestTextMessage; }
            set
            {
                _lastestTextMessage = value;
                OnPropertyChanged("LastestTextMessage");
            }
        }

        /// <summary>
        /// The conversation's messages, oldest first; a message without its local time gets it from
        /// its time stamp (since 2001 when isNewDate, since 1970 otherwise).
        /// </summary>
        public List<MessageModel> GetMessages(bool isNewDate)
        {
            List<MessageModel> messages = _chat.MessageList ?? new List<MessageModel>();
            DateTime epoch = isNewDate ? new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc) : new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            foreach (MessageModel message in messages)
            {
                if (message.GroupMsgDate == null)
                    message.GroupMsgDate = epoch.AddSeconds(message.MsgDate).ToLocalTime();
            }
            return messages;
        }
    }
}
