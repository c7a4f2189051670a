// Stand-in for the maker's device library and the device: reads the contacts of a backup's address book
// (AddressBook.sqlitedb, the tables 002_BackupLibrary merges: ABPerson with its phones and emails in ABMultiValue).
using System.Collections.Generic;
using CalrivioPodLib.CommonEnum;

namespace CalrivioPodLib.Parsers.Information.Backup
{
    public class Backup_Contact
    {
        public string databasePath { get; set; }

        public List<ContactEntity> QueryContacts()
        {
            List<ContactEntity> contacts = new List<ContactEntity>();
            Dictionary<string, ContactEntity> byKey = new Dictionary<string, ContactEntity>();
            BackupDatabase.Read(databasePath,
                "SELECT ROWID, First, Middle, Last, Organization, Note FROM ABPerson ORDER BY ROWID",
                r =>
                {
                    ContactEntity contact = new ContactEntity
                    {
                        Key = BackupDatabase.Text(r, 0),
                        FirstName = BackupDatabase.Text(r, 1),
                        MiddleName = BackupDatabase.Text(r, 2),
                        LastName = BackupDatabase.Text(r, 3),
                        CompanyName = BackupDatabase.Text(r, 4),
                        Notes = BackupDatabase.Text(r, 5)
                    };
                    contacts.Add(contact);
                    byKey[contact.Key] = contact;
                });
            BackupDatabase.Read(databasePath,
                "SELECT UID, record_id, property, label, value FROM ABMultiValue WHERE property IN (3, 4) ORDER BY UID",
                r =>
                {
                    ContactEntity contact;
                    if (!byKey.TryGetValue(BackupDatabase.Text(r, 1), out contact))
                        return;
                    bool isPhone = BackupDatabase.Number(r, 2) == 3;
                    ContactKeyValueEntity value = new ContactKeyValueEntity
                    {
                        Key = BackupDatabase.Text(r, 0),
                        ContactKey = contact.Key,
                        ContactCategory = isPhone ? ContactInfoCategoryEnum.PhoneNumber : ContactInfoCategoryEnum.EmailAddress,
                        Label = BackupDatabase.Text(r, 3),
                        Type = BackupDatabase.Text(r, 3),
                        Value = BackupDatabase.Text(r, 4)
                    };
                    if (isPhone)
                        contact.PhoneNumberList.Add(value);
                    else
                        contact.EmailAddressList.Add(value);
                });
            return contacts;
        }
    }
}
