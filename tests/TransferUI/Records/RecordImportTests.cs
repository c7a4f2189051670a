using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.Utilities.Bookmark;
using Xunit;

namespace Tests.TransferUI.Records
{
    /// <summary>
    /// The contact import (ContactViewModel) reads back the files the contact export writes, and the
    /// bookmark import (ImportBookmarkVM) reads the desktop browser's bookmark file; the note text export
    /// (GenerateTextFile) writes the note's own text.
    /// </summary>
    public class RecordImportTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "records_" + Guid.NewGuid().ToString("N"));

        public RecordImportTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, text, Encoding.UTF8);
            return path;
        }

        [Fact]
        public void CsvContactFileAsTheExportWritesItIsImportedBack()
        {
            // GenerateCsvFile: header line, then one line a contact followed by an empty line; commas in values
            // are "&iac;", line feeds "*isn;", list items joined with "&iad;" and their parts with "&iap;".
            string path = Write("contacts.csv",
                "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address\r\n" +
                "Ann,Lee,,Acme&iac; Inc,Sales,Clerk,line1*isn;line2,03-14-1990,mobile&iap;555-0100&iad;work&iap;555-0199,,home&iap;ann@example.com,Skype&iap;home&iap;ann.lee,anniversary&iap;06-01-2015,,1 Main St&iap;Springfield&iap;12345&iap;IL&iap;USA\n\r\n" +
                "Bob,,,,,,,,,,,,,,\n\r\n");

            List<ContactEntity> contacts = ContactReader.ReadCsvContactFile(path);

            Assert.Equal(2, contacts.Count);
            ContactEntity ann = contacts[0];
            Assert.Equal("Ann", ann.FirstName);
            Assert.Equal("Lee", ann.LastName);
            Assert.Equal("Acme, Inc", ann.CompanyName);
            Assert.Equal("line1\nline2", ann.Notes);
            Assert.Equal(new DateTime(1990, 3, 14), ann.Birthday);
            Assert.Equal(new[] { "555-0100", "555-0199" }, ann.PhoneNumberList.Select(p => p.Value).ToArray());
            Assert.Equal("work", ann.PhoneNumberList[1].Type);
            Assert.Equal("ann@example.com", ann.EmailAddressList.Single().Value);
            Assert.Equal("Skype", ann.IMList.Single().Service);
            Assert.Equal("ann.lee", ann.IMList.Single().User);
            Assert.Equal(new DateTime(2015, 6, 1), ann.DateList.Single().Value);
            ContactAddressEntity address = ann.AddressLit.Single();
            Assert.Equal("Springfield", address.City);
            Assert.Equal("12345", address.PostalCode);
            Assert.Equal("IL", address.State);
            Assert.Equal("Bob", contacts[1].FirstName);
            Assert.Empty(contacts[1].PhoneNumberList);
        }

        [Fact]
        public void VcardContactFileAsTheExportWritesItIsImportedBack()
        {
            // GenerateVcfFile: N is Last;First;Middle, ADR is Street;City;State;PostalCode;Country,
            // a mobile number is written as "cell", note line feeds as "&abp".
            string path = Write("Ann Lee.vcf",
                "BEGIN:VCARD\r\nVERSION:3.0\r\nFN;CHARSET=utf-8:Ann Lee\r\nN;CHARSET=utf-8:Lee;Ann;\r\nBDAY:1990-03-14\r\n" +
                "NOTE;CHARSET=utf-8:line1&abpline2\r\nORG;CHARSET=utf-8:Acme;Sales\r\nTITLE;CHARSET=utf-8:Clerk\r\n" +
                "TEL;TYPE=cell:555-0100\r\nEMAIL;TYPE=home:ann@example.com\r\nURL;TYPE=Home page:http //example.com\r\n" +
                "ADR;TYPE=home:1 Main St;Springfield;IL;12345;USA\r\nX-IM;TYPE=home;Skype:ann.lee\r\n" +
                "X-RELATION;TYPE=mother:Mary\r\nX-DATE;TYPE=anniversary:2015-06-01\r\nEND:VCARD\r\n");

            ContactEntity ann = ContactReader.ReadContactVcfFile(path);

            Assert.Equal("Ann", ann.FirstName);
            Assert.Equal("Lee", ann.LastName);
            Assert.Equal(new DateTime(1990, 3, 14), ann.Birthday);
            Assert.Equal("line1\nline2", ann.Notes);
            Assert.Equal("Acme", ann.CompanyName);
            Assert.Equal("Sales", ann.Department);
            Assert.Equal("555-0100", ann.PhoneNumberList.Single().Value);
            Assert.Equal("mobile", ann.PhoneNumberList.Single().Type);
            Assert.Equal("ann@example.com", ann.EmailAddressList.Single().Value);
            Assert.Equal("Springfield", ann.AddressLit.Single().City);
            Assert.Equal("12345", ann.AddressLit.Single().PostalCode);
            Assert.Equal("Skype", ann.IMList.Single().Service);
            Assert.Equal("Mary", ann.RelatedNameList.Single().Value);
            Assert.Equal(new DateTime(2015, 6, 1), ann.DateList.Single().Value);
        }

        [Fact]
        public void MalformedContactFilesAreRefused()
        {
            Assert.Null(ContactReader.ReadCsvContactFile(Write("notes.csv", "Title,Date,Content\r\na,b,c\r\n")));
            Assert.Null(ContactReader.ReadContactVcfFile(Write("broken.vcf", "FN:Ann\r\nTEL:555\r\n")));
            Assert.Null(ContactReader.ReadCsvContactFile(Path.Combine(_folder, "missing.csv")));
        }

        [Fact]
        public void ChromeBookmarkFileIsRead()
        {
            // The browser writes its ids as strings; ImportBookmarkVM wraps the file in [ ] before parsing.
            string json = "{\"checksum\":\"abc\",\"roots\":{" +
                "\"bookmark_bar\":{\"children\":[" +
                    "{\"date_added\":\"1\",\"guid\":\"g1\",\"id\":\"5\",\"name\":\"Example\",\"type\":\"url\",\"url\":\"http://example.com/\"}," +
                    "{\"children\":[{\"date_added\":\"2\",\"id\":\"7\",\"name\":\"News\",\"type\":\"url\",\"url\":\"http://news.example.com/\"}]," +
                    "\"date_added\":\"2\",\"date_modified\":\"3\",\"id\":\"6\",\"name\":\"Folder\",\"type\":\"folder\"}]," +
                "\"date_added\":\"0\",\"date_modified\":\"0\",\"id\":\"1\",\"name\":\"Bookmarks bar\",\"type\":\"folder\"}," +
                "\"other\":{\"children\":[],\"date_added\":\"0\",\"date_modified\":\"0\",\"id\":\"2\",\"name\":\"Other bookmarks\",\"type\":\"folder\"}}," +
                "\"version\":1}";

            List<ChromeRootBookmark> roots = JsonSerializer.Parse<List<ChromeRootBookmark>>("[" + json + "]");

            ChromeBookmark bar = roots[0].roots.bookmark_bar;
            Assert.Equal("Bookmarks bar", bar.name);
            Assert.Equal("http://example.com/", bar.children[0].url);
            Assert.Equal("folder", bar.children[1].type);
            Assert.Equal("http://news.example.com/", bar.children[1].children[0].url);
            Assert.Throws<SerializationException>(() => JsonSerializer.Parse<List<ChromeRootBookmark>>("[{\"roots\":"));
        }

        [Fact]
        public void NoteTextExportWritesTheNoteText()
        {
            // GenerateTextFile and GenerateCsvFile put each note's content through CovertNoteContent. A note of the
            // device keeps the form NoteViewModel.ModifySaveContent gives it; a note of a backup is already plain text
            // (BackupNoteViewModel.ModifyNoteContent). Their constructors take WPF types, which do not load here,
            // and the conversion uses no field.
            foreach (Type type in new[] { typeof(GenerateTextFile), typeof(GenerateCsvFile) })
            {
                object generator = FormatterServices.GetUninitializedObject(type);
                MethodInfo convert = type.GetMethod("CovertNoteContent", BindingFlags.NonPublic | BindingFlags.Instance);

                Assert.Equal("Shopping list\r\nmilk and eggs\r\n", convert.Invoke(generator, new object[] { "Shopping list<div>milk&nbsp;and eggs</div><div><br></div>" }));
                Assert.Equal("Shopping list\r\nmilk and eggs", convert.Invoke(generator, new object[] { "Shopping list\r\nmilk and eggs" }));
            }
        }
    }
}
