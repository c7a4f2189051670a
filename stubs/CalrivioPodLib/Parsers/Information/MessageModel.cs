// Stand-in for the maker's device library and the device: one message of a conversation read from a backup's sms.db.
using System;
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information
{
    public class MessageModel
    {
        public MessageModel()
        {
            AttachmentList = new List<AttachmentModel>();
            MsgText = "";
        }

        public string MsgText { get; set; }

        /// <summary>True for a message received (read on this side), false for one sent.</summary>
        public bool IsRead { get; set; }

        public bool IsSent { get; set; }

        /// <summary>True when the message has text (beside the placeholders of its attachments); false for attachments only.</summary>
        public bool IsTextMedia { get; set; }

        public bool IsAttachments { get; set; }

        public List<AttachmentModel> AttachmentList { get; set; }

        /// <summary>Time stamp as the database keeps it (seconds since 2001, or since 1970 for old databases).</summary>
        public long MsgDate { get; set; }

        /// <summary>The local time of the message.</summary>
        public DateTime? GroupMsgDate { get; set; }

        public string MsgDateText { get; set; }
    }
}
