// Stand-in for the maker's device library and the device: reads the conversations of a backup's sms.db
// (the message/chat/handle/attachment tables 002_BackupLibrary merges, or the older single message table),
// names the other side from the backup's AddressBook.sqlitedb, and finds attachments in the backup folder.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Parsers.Information;
using CalrivioPodLib.Parsers.Information.Backup;

namespace BackupAndRestoreCommon
{
    public class MessageManager
    {
        public delegate void ExtractMessageDataHandler(string messID, params object[] parms);

        /// <summary>Fires while conversations are read: ("MSG_Extract_Message", done, total).</summary>
        public event ExtractMessageDataHandler ExtractMessageDataEvent;

        private readonly string _smsPath;
        private readonly string _contactPath;
        private readonly string _backupFolder;

        public MessageManager(string smsPath, string contactPath, string backupFolderPath)
        {
            _smsPath = smsPath;
            _contactPath = contactPath;
            _backupFolder = backupFolderPath;
            IsBackupSms = true;
            DateTime backupTime = Directory.Exists(backupFolderPath) ? Directory.GetLastWriteTime(backupFolderPath) : File.GetLastWriteTime(smsPath);
            SmsDateTime = backupTime;
            IsToday = backupTime.Date == DateTime.Today;
        }

        /// <summary>A database downloaded from a cloud backup: there is no backup folder, so attachments are not found.</summary>
        public MessageManager(string smsPath, string contactPath, bool isiCloud, string iosVersion)
        {
            _smsPath = smsPath;
            _contactPath = contactPath;
            _backupFolder = null;
            IsBackupSms = true;
            SmsDateTime = File.GetLastWriteTime(smsPath);
            IsToday = SmsDateTime.Date == DateTime.Today;
        }

        public List<SMSChatModel> SMSContactList { get; private set; }

        public bool IsBackupSms { get; private set; }

        public bool IsToday { get; private set; }

        public DateTime SmsDateTime { get; private set; }

        /// <summary>Reads the conversations into SMSContactList; 0 when done, -1 when the database cannot be read.</summary>
        public int GetDeviceMessageInfo(bool isRefresh)
        {
            if (string.IsNullOrEmpty(_smsPath) || !File.Exists(_smsPath))
                return -1;
            Dictionary<string, string[]> names;
            List<SMSChatModel> chats;
            try
            {
                names = ReadContactNames();
                chats = BackupDatabase.HasTable(_smsPath, "chat_message_join") ? ReadChats() : ReadOldMessages();
            }
            catch (SQLiteException)
            {
                // A damaged database (not a database, or without the message tables) cannot be read.
                return -1;
            }
            int done = 0;
            foreach (SMSChatModel chat in chats)
            {
                string[] name;
                if (names.TryGetValue(Digits(chat.Address), out name) || names.TryGetValue(chat.Address ?? "", out name))
                {
                    chat.FirstName = name[0];
                    chat.LastName = name[1];
                }
                done++;
                if (ExtractMessageDataEvent != null)
                    ExtractMessageDataEvent("MSG_Extract_Message", done, chats.Count);
            }
            chats.Sort((a, b) => b.Date.CompareTo(a.Date));
            SMSContactList = chats;
            return 0;
        }

        private List<SMSChatModel> ReadChats()
        {
            List<SMSChatModel> chats = new List<SMSChatModel>();
            BackupDatabase.Read(_smsPath, "SELECT ROWID, chat_identifier, service_name FROM chat ORDER BY ROWID", r =>
                chats.Add(new SMSChatModel
                {
                    ChatId = BackupDatabase.Text(r, 0),
                    Address = BackupDatabase.Text(r, 1),
                    ServiceName = BackupDatabase.Text(r, 2),
                    IsNewDate = true
                }));
            Dictionary<string, List<AttachmentModel>> attachments = ReadAttachments();
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _smsPath + ";Read Only=True"))
            {
                connection.Open();
                foreach (SMSChatModel chat in chats)
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT m.ROWID, m.text, m.date, m.is_from_me FROM message m JOIN chat_message_join j ON j.message_id = m.ROWID WHERE j.chat_id = @chat ORDER BY m.date", connection))
                    {
                        command.Parameters.AddWithValue("@chat", long.Parse(chat.ChatId));
                        using (SQLiteDataReader r = command.ExecuteReader())
                        {
                            while (r.Read())
                            {
                                long date = BackupDatabase.Number(r, 2);
                                // iOS 11 and later keep nanoseconds.
                                if (date > 100000000000L)
                                    date /= 1000000000L;
                                bool fromMe = BackupDatabase.Number(r, 3) == 1;
                                MessageModel message = NewMessage(BackupDatabase.Text(r, 1), date, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc), fromMe);
                                List<AttachmentModel> list;
                                if (attachments.TryGetValue(BackupDatabase.Text(r, 0), out list))
                                {
                                    message.AttachmentList = list;
                                    message.IsAttachments = true;
                                }
                                chat.MessageList.Add(message);
                                chat.Date = Math.Max(chat.Date, date);
                            }
                        }
                    }
                }
            }
            chats.RemoveAll(c => c.MessageList.Count == 0);
            return chats;
        }

        /// <summary>Databases before iOS 5: one message table, flags 2 received and 3 sent, dates since 1970.</summary>
        private List<SMSChatModel> ReadOldMessages()
        {
            Dictionary<string, SMSChatModel> chats = new Dictionary<string, SMSChatModel>();
            BackupDatabase.Read(_smsPath, "SELECT address, text, date, flags FROM message ORDER BY date", r =>
            {
                string address = BackupDatabase.Text(r, 0);
                SMSChatModel chat;
                if (!chats.TryGetValue(address, out chat))
                {
                    chat = new SMSChatModel { ChatId = address, Address = address, ServiceName = "SMS", IsNewDate = false };
                    chats.Add(address, chat);
                }
                long date = BackupDatabase.Number(r, 2);
                chat.MessageList.Add(NewMessage(BackupDatabase.Text(r, 1), date, new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), BackupDatabase.Number(r, 3) == 3));
                chat.Date = Math.Max(chat.Date, date);
            });
            return chats.Values.ToList();
        }

        private static MessageModel NewMessage(string text, long date, DateTime epoch, bool fromMe)
        {
            MessageModel message = new MessageModel();
            message.MsgText = text ?? "";
            // A message of attachments only holds just their placeholders (U+FFFC) as its text.
            message.IsTextMedia = message.MsgText.Trim('\uFFFC').Length > 0;
            message.MsgDate = date;
            message.IsSent = fromMe;
            message.IsRead = !fromMe;
            DateTime local = epoch.AddSeconds(date).ToLocalTime();
            message.GroupMsgDate = local;
            message.MsgDateText = local.ToString("yyyy-MM-dd HH:mm:ss");
            return message;
        }

        /// <summary>Attachments by message row id, each pointing at its file in the backup folder.</summary>
        private Dictionary<string, List<AttachmentModel>> ReadAttachments()
        {
            Dictionary<string, List<AttachmentModel>> result = new Dictionary<string, List<AttachmentModel>>();
            if (!BackupDatabase.HasTable(_smsPath, "message_attachment_join"))
                return result;
            BackupDatabase.Read(_smsPath, "SELECT j.message_id, a.filename, a.mime_type, a.transfer_name FROM attachment a JOIN message_attachment_join j ON j.attachment_id = a.ROWID", r =>
            {
                string fileName = BackupDatabase.Text(r, 1);
                string mime = BackupDatabase.Text(r, 2).ToLowerInvariant();
                AttachmentModel attachment = new AttachmentModel();
                attachment.AttachmentType = mime.StartsWith("image/") ? AttachmentType.Image
                    : mime.StartsWith("video/") ? AttachmentType.Video
                    : mime.StartsWith("audio/") ? AttachmentType.Audio
                    : mime.Contains("vcard") ? AttachmentType.Contact : AttachmentType.File;
                attachment.IsFile = attachment.AttachmentType == AttachmentType.File || attachment.AttachmentType == AttachmentType.Contact;
                AttachDetailModel detail = new AttachDetailModel();
                detail.FileName = string.IsNullOrEmpty(BackupDatabase.Text(r, 3)) ? Path.GetFileName(fileName) : BackupDatabase.Text(r, 3);
                detail.IsImageFile = attachment.AttachmentType == AttachmentType.Image;
                detail.IsPerviewImage = detail.IsImageFile;
                detail.AttachFilePath = AttachmentFile(fileName);
                attachment.AttachDetailList.Add(detail);
                string messageId = BackupDatabase.Text(r, 0);
                if (!result.ContainsKey(messageId))
                    result.Add(messageId, new List<AttachmentModel>());
                result[messageId].Add(attachment);
            });
            return result;
        }

        /// <summary>"~/Library/SMS/Attachments/…" is MediaDomain Library/SMS/Attachments/… in the backup.</summary>
        private string AttachmentFile(string deviceFileName)
        {
            if (string.IsNullOrEmpty(_backupFolder) || string.IsNullOrEmpty(deviceFileName))
                return "";
            string path = deviceFileName.StartsWith("~/") ? deviceFileName.Substring(2) : deviceFileName.TrimStart('/');
            string file = Path.Combine(_backupFolder, BackupLayout.FileKey("MediaDomain", path));
            return File.Exists(file) ? file : "";
        }

        /// <summary>First and last name by phone number (digits only) or email, from the backup's AddressBook.sqlitedb.</summary>
        private Dictionary<string, string[]> ReadContactNames()
        {
            Dictionary<string, string[]> names = new Dictionary<string, string[]>();
            if (string.IsNullOrEmpty(_contactPath) || !File.Exists(_contactPath))
                return names;
            BackupDatabase.Read(_contactPath, "SELECT p.First, p.Last, v.property, v.value FROM ABPerson p JOIN ABMultiValue v ON v.record_id = p.ROWID WHERE v.property IN (3, 4)", r =>
            {
                string value = BackupDatabase.Text(r, 3);
                string key = BackupDatabase.Number(r, 2) == 3 ? Digits(value) : value;
                if (!string.IsNullOrEmpty(key) && !names.ContainsKey(key))
                    names.Add(key, new[] { BackupDatabase.Text(r, 0), BackupDatabase.Text(r, 1) });
            });
            return names;
        }

        private static string Digits(string address)
        {
            return new string((address ?? "").Where(char.IsDigit).ToArray());
        }
    }
}
