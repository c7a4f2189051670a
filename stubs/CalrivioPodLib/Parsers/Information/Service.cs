// Stand-in for the maker's device library and the device: the device's contacts, notes, bookmarks and
// voicemails, loaded from and saved to Records/<kind>.xml of the device folder (DeviceFolder.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;

namespace CalrivioPodLib.Parsers.Information
{
    public class Service
    {
        public class Service_Contact : IServiceContact
        {
            public delegate void AddContactHandler(string contactName);

            /// <summary>Fires once for each contact added to the device, with its name.</summary>
            public event AddContactHandler AddContactEvent;

            public IPod devicePod { get; set; }

            public List<ContactEntity> QueryContacts()
            {
                return DeviceFolder.LoadRecords<ContactEntity>(devicePod.DeviceRoot, DeviceFolder.KindContacts);
            }

            public List<ContactEntity> InsertContacts(List<ContactEntity> contacts)
            {
                List<ContactEntity> all = QueryContacts();
                List<ContactEntity> added = new List<ContactEntity>();
                int next = RecordKeys.Next(all.Select(c => c.Key));
                foreach (ContactEntity contact in contacts)
                {
                    contact.Key = (next++).ToString();
                    SetContactKey(contact);
                    all.Add(contact);
                    added.Add(contact);
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindContacts, all);
                foreach (ContactEntity contact in added)
                {
                    if (AddContactEvent != null)
                        AddContactEvent(string.Join(" ", new[] { contact.FirstName, contact.LastName }.Where(n => !string.IsNullOrEmpty(n))));
                }
                return added;
            }

            public void ModifyContacts(List<ContactEntity> contacts)
            {
                List<ContactEntity> all = QueryContacts();
                foreach (ContactEntity contact in contacts)
                {
                    int index = all.FindIndex(c => c.Key == contact.Key);
                    if (index < 0)
                        continue;
                    SetContactKey(contact);
                    all[index] = contact;
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindContacts, all);
            }

            public void DeleteContacts(List<ContactEntity> contacts)
            {
                List<ContactEntity> all = QueryContacts();
                all.RemoveAll(c => contacts.Exists(d => d.Key == c.Key));
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindContacts, all);
            }

            /// <summary>The stand-in device has no cloud account: its contacts are always on the device.</summary>
            public bool CheckIsIcloudOpen()
            {
                return false;
            }

            public object getContactObject()
            {
                return this;
            }

            private static void SetContactKey(ContactEntity contact)
            {
                foreach (ContactKeyValueEntity item in contact.PhoneNumberList.Concat(contact.EmailAddressList).Concat(contact.UrlList).Concat(contact.RelatedNameList))
                    item.ContactKey = contact.Key;
                foreach (ContactAddressEntity item in contact.AddressLit)
                    item.ContactKey = contact.Key;
                foreach (ContactIMEntity item in contact.IMList)
                    item.ContactKey = contact.Key;
                foreach (ContactDateEntity item in contact.DateList)
                    item.ContactKey = contact.Key;
            }
        }

        public class Service_Note : IServiceNote
        {
            public IPod devicePod { get; set; }

            public List<Note> QueryNotes()
            {
                return DeviceFolder.LoadRecords<Note>(devicePod.DeviceRoot, DeviceFolder.KindNotes);
            }

            /// <summary>Adds the notes, giving each its key and dates.</summary>
            public void InsertNotes(List<Note> notes)
            {
                List<Note> all = QueryNotes();
                int next = RecordKeys.Next(all.Select(n => n.NoteKey));
                DateTime now = DateTime.Now;
                foreach (Note note in notes)
                {
                    note.NoteKey = (next++).ToString();
                    if (note.DateCreated == DateTime.MinValue)
                        note.DateCreated = now;
                    note.DateModified = now;
                    all.Add(note);
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindNotes, all);
            }

            public void ModifyNotes(List<Note> notes)
            {
                List<Note> all = QueryNotes();
                foreach (Note note in notes)
                {
                    Note stored = all.Find(n => n.NoteKey == note.NoteKey);
                    if (stored == null)
                        continue;
                    stored.Subject = note.Subject;
                    stored.Content = note.Content;
                    stored.DateModified = DateTime.Now;
                    note.DateModified = stored.DateModified;
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindNotes, all);
            }

            public void DeleteNotes(List<Note> notes)
            {
                List<Note> all = QueryNotes();
                all.RemoveAll(n => notes.Exists(d => d.NoteKey == n.NoteKey));
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindNotes, all);
            }

            /// <summary>The stand-in device has no cloud account: its notes are never kept in the cloud.</summary>
            public bool CheckNoteValid()
            {
                return false;
            }
        }

        public class Service_Bookmark : IServiceBookmark
        {
            public IPod devicePod { get; set; }

            public List<Bookmark> QueryBookmarks()
            {
                return DeviceFolder.LoadRecords<Bookmark>(devicePod.DeviceRoot, DeviceFolder.KindBookmarks);
            }

            public void InsertBookmarks(List<Bookmark> bookmarks)
            {
                List<Bookmark> all = QueryBookmarks();
                foreach (Bookmark bookmark in bookmarks)
                {
                    if (string.IsNullOrEmpty(bookmark.Key) || all.Exists(b => b.Key == bookmark.Key))
                        bookmark.Key = Bookmark.GetBookmarkKey();
                    all.Add(bookmark);
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindBookmarks, all);
            }

            public void ModifyBookmarks(List<Bookmark> bookmarks)
            {
                List<Bookmark> all = QueryBookmarks();
                foreach (Bookmark bookmark in bookmarks)
                {
                    int index = all.FindIndex(b => b.Key == bookmark.Key);
                    if (index >= 0)
                        all[index] = bookmark;
                }
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindBookmarks, all);
            }

            /// <summary>Deletes the bookmarks and, for folders, everything under them.</summary>
            public void DeleteBookmarks(List<Bookmark> bookmarks)
            {
                List<Bookmark> all = QueryBookmarks();
                HashSet<string> removed = new HashSet<string>(bookmarks.Select(b => b.Key));
                bool grown = true;
                while (grown)
                {
                    grown = false;
                    foreach (Bookmark bookmark in all)
                    {
                        if (!removed.Contains(bookmark.Key) && bookmark.ParentKeys.Exists(k => removed.Contains(k)))
                        {
                            removed.Add(bookmark.Key);
                            grown = true;
                        }
                    }
                }
                all.RemoveAll(b => removed.Contains(b.Key));
                DeviceFolder.SaveRecords(devicePod.DeviceRoot, DeviceFolder.KindBookmarks, all);
            }

            /// <summary>The stand-in device has no cloud account: its bookmarks are always on the device.</summary>
            public bool CheckBookmarkValid()
            {
                return true;
            }
        }

        public class Service_VoiceMail : IVoiceMail
        {
            public IPod devicePod { get; set; }

            public List<VoiceMail> GetVoicemail(int flags)
            {
                List<VoiceMail> result = new List<VoiceMail>();
                foreach (VoiceMail voiceMail in DeviceFolder.LoadRecords<VoiceMail>(devicePod.DeviceRoot, DeviceFolder.KindVoicemails))
                {
                    if (flags != 0 && voiceMail.Flags != flags.ToString())
                        continue;
                    string full = DeviceFolder.FullPath(devicePod.DeviceRoot, voiceMail.FilePath);
                    voiceMail.FilePath = full;
                    voiceMail.FileName = string.IsNullOrEmpty(voiceMail.FileName) ? Path.GetFileName(full) : voiceMail.FileName;
                    voiceMail.FileSize = File.Exists(full) ? new FileInfo(full).Length : 0;
                    result.Add(voiceMail);
                }
                return result;
            }
        }
    }
}
