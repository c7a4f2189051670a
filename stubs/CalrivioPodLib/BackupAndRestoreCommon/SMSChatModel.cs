// Stand-in for the maker's device library and the device: one conversation read from a backup's sms.db.
using System.Collections.Generic;
using CalrivioPodLib.Parsers.Information;

namespace BackupAndRestoreCommon
{
    public class SMSChatModel
    {
        public SMSChatModel()
        {
            MessageList = new List<MessageModel>();
        }

        internal string ChatId { get; set; }

        /// <summary>Phone number or address of the other side.</summary>
        public string Address { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>SMS or iMessage.</summary>
        public string ServiceName { get; set; }

        /// <summary>Time stamp of the last message (seconds since 2001 when IsNewDate, since 1970 otherwise).</summary>
        public long Date { get; set; }

        public bool IsNewDate { get; set; }

        /// <summary>The contact's picture, when the contacts database holds one.</summary>
        public byte[] ImageBytes { get; set; }

        /// <summary>The conversation's messages, oldest first.</summary>
        public List<MessageModel> MessageList { get; set; }
    }
}
