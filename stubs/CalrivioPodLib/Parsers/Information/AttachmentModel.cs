// Stand-in for the maker's device library and the device: one attachment of a message.
using System.Collections.Generic;
using BackupAndRestoreCommon;

namespace CalrivioPodLib.Parsers.Information
{
    public class AttachmentModel
    {
        public AttachmentModel()
        {
            AttachDetailList = new List<AttachDetailModel>();
        }

        public AttachmentType AttachmentType { get; set; }

        /// <summary>True for an attachment shown as a file rather than as a picture.</summary>
        public bool IsFile { get; set; }

        public List<AttachDetailModel> AttachDetailList { get; set; }
    }
}
