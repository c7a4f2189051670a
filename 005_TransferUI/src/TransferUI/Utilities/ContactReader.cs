using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.Information;
using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    /// <summary>
    /// Reads the contact files the contact import offers: the CSV that GenerateCsvFile writes
    /// (a header line, one contact a line, lists joined with "&amp;iad;" and their parts with "&amp;iap;")
    /// and vCard files as GenerateVcfFile writes them (or other vCard 2.1/3.0 cards).
    /// A file that is not such a file gives null.
    /// </summary>
    public static class ContactReader
    {
        const string PHONE_NUMBER_ENTITY_NAME = "com.apple.contacts.Phone Number";
        const string EMAIL_ADDRESS_ENTITY_NAME = "com.apple.contacts.Email Address";
        const string STREET_ADDRESS_ENTITY_NAME = "com.apple.contacts.Street Address";
        const string RELATED_NAME_ENTITY_NAME = "com.apple.contacts.Related Name";
        const string IM_ENTITY_NAME = "com.apple.contacts.IM";
        const string DATE_ENTITY_NAME = "com.apple.contacts.Date";
        const string URL_ENTITY_NAME = "com.apple.contacts.URL";

        const string CSV_HEADER = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";
        const int CSV_COLUMNS = 15;

        /// <summary>
        /// Reads every contact of a CSV contact file; null when the file cannot be read or has not the contact header.
        /// </summary>
        public static List<ContactEntity> ReadCsvContactFile(string filePath)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(filePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read csv contact file error:" + ex.Message);
                return null;
            }
            if (lines.Length == 0 || lines[0].Trim().TrimStart('\uFEFF') != CSV_HEADER)
            {
                LogMessager.WriteInfo("Not a contact csv file:" + filePath);
                return null;
            }
            List<ContactEntity> contacts = new List<ContactEntity>();
            for (int i = 1; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i].Trim()))
                    continue;
                string[] fields = lines[i].Split(',');
                if (fields.Length != CSV_COLUMNS)
                {
                    LogMessager.WriteInfo("Skip contact csv line " + i + ": " + fields.Length + " fields.");
                    continue;
                }
                for (int j = 0; j < fields.Length; j++)
                    fields[j] = RevertSpecialChar(fields[j]);

                ContactEntity contact = new ContactEntity();
                contact.Key = Int32.MaxValue.ToString();
                contact.FirstName = fields[0];
                contact.LastName = fields[1];
                contact.MiddleName = fields[2];
                contact.CompanyName = fields[3];
                contact.Department = fields[4];
                contact.JobTitle = fields[5];
                contact.Notes = fields[6];
                contact.Birthday = ParseDate(fields[7], "MM-dd-yyyy");
                foreach (string[] parts in SplitList(fields[8], 2))
                    contact.PhoneNumberList.Add(KeyValue(PHONE_NUMBER_ENTITY_NAME, ContactInfoCategoryEnum.PhoneNumber, parts[0], parts[1], contact.PhoneNumberList.Count));
                foreach (string[] parts in SplitList(fields[9], 2))
                    contact.UrlList.Add(KeyValue(URL_ENTITY_NAME, ContactInfoCategoryEnum.Url, parts[0], parts[1], contact.UrlList.Count));
                foreach (string[] parts in SplitList(fields[10], 2))
                    contact.EmailAddressList.Add(KeyValue(EMAIL_ADDRESS_ENTITY_NAME, ContactInfoCategoryEnum.EmailAddress, parts[0], parts[1], contact.EmailAddressList.Count));
                foreach (string[] parts in SplitList(fields[11], 3))
                    contact.IMList.Add(IM(parts[1], parts[0], parts[2], contact.IMList.Count));
                foreach (string[] parts in SplitList(fields[12], 2))
                    contact.DateList.Add(Date(parts[0], ParseDate(parts[1], "MM-dd-yyyy"), contact.DateList.Count));
                foreach (string[] parts in SplitList(fields[13], 2))
                    contact.RelatedNameList.Add(KeyValue(RELATED_NAME_ENTITY_NAME, ContactInfoCategoryEnum.RelatedName, parts[0], parts[1], contact.RelatedNameList.Count));
                foreach (string[] parts in SplitList(fields[14], 5))
                    contact.AddressLit.Add(Address("", parts[0], parts[1], parts[3], parts[2], parts[4], contact.AddressLit.Count));
                contacts.Add(contact);
            }
            return contacts;
        }

        /// <summary>
        /// Reads the first card of a vCard file; null when the file cannot be read or holds no card.
        /// </summary>
        public static ContactEntity ReadContactVcfFile(string filePath)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(filePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Read vcf contact file error:" + ex.Message);
                return null;
            }
            ContactEntity contact = null;
            string fullName = "";
            foreach (string unfolded in Unfold(lines))
            {
                string line = unfolded.Trim();
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string[] names = line.Substring(0, colon).Split(';');
                string property = names[0].ToUpperInvariant();
                // Cards from other programs may group their properties: "item1.TEL".
                if (property.Contains("."))
                    property = property.Substring(property.LastIndexOf('.') + 1);
                string value = line.Substring(colon + 1);
                if (property == "BEGIN" && value.Trim().ToUpperInvariant() == "VCARD")
                {
                    contact = new ContactEntity();
                    contact.Key = Int32.MaxValue.ToString();
                    continue;
                }
                if (contact == null)
                    continue;
                if (property == "END")
                    break;
                string type = TypeOf(names);
                string[] parts = value.Split(';');
                switch (property)
                {
                    case "FN":
                        fullName = value;
                        break;
                    case "N":
                        // Last;First;Middle, as vCard orders them.
                        contact.LastName = Part(parts, 0);
                        contact.FirstName = Part(parts, 1);
                        contact.MiddleName = Part(parts, 2);
                        break;
                    case "BDAY":
                        contact.Birthday = ParseDate(value, "yyyy-MM-dd");
                        break;
                    case "NOTE":
                        contact.Notes = value.Replace("&abp", "\n");
                        break;
                    case "ORG":
                        contact.CompanyName = Part(parts, 0);
                        contact.Department = Part(parts, 1);
                        break;
                    case "TITLE":
                        contact.JobTitle = value;
                        break;
                    case "TEL":
                        contact.PhoneNumberList.Add(KeyValue(PHONE_NUMBER_ENTITY_NAME, ContactInfoCategoryEnum.PhoneNumber, PhoneType(type), value, contact.PhoneNumberList.Count));
                        break;
                    case "EMAIL":
                        contact.EmailAddressList.Add(KeyValue(EMAIL_ADDRESS_ENTITY_NAME, ContactInfoCategoryEnum.EmailAddress, type, value, contact.EmailAddressList.Count));
                        break;
                    case "URL":
                        contact.UrlList.Add(KeyValue(URL_ENTITY_NAME, ContactInfoCategoryEnum.Url, type, value, contact.UrlList.Count));
                        break;
                    case "ADR":
                        // This program writes Street;City;State;PostalCode;Country; the standard order is
                        // PO box;extended;street;city;region;postal code;country.
                        if (parts.Length >= 7)
                            contact.AddressLit.Add(Address(type, parts[2], parts[3], parts[4], parts[5], parts[6], contact.AddressLit.Count));
                        else
                            contact.AddressLit.Add(Address(type, Part(parts, 0), Part(parts, 1), Part(parts, 2), Part(parts, 3), Part(parts, 4), contact.AddressLit.Count));
                        break;
                    case "X-IM":
                        // X-IM;TYPE=home;chat:user
                        contact.IMList.Add(IM(type, names.Length > 2 ? names[2] : "", value, contact.IMList.Count));
                        break;
                    case "X-RELATION":
                        contact.RelatedNameList.Add(KeyValue(RELATED_NAME_ENTITY_NAME, ContactInfoCategoryEnum.RelatedName, type, value, contact.RelatedNameList.Count));
                        break;
                    case "X-DATE":
                        contact.DateList.Add(Date(type, ParseDate(value, "yyyy-MM-dd"), contact.DateList.Count));
                        break;
                }
            }
            if (contact == null)
            {
                LogMessager.WriteInfo("Not a vcf contact file:" + filePath);
                return null;
            }
            if (string.IsNullOrEmpty(contact.FirstName) && string.IsNullOrEmpty(contact.LastName) && !string.IsNullOrEmpty(fullName))
                contact.FirstName = fullName;
            return contact;
        }

        /// <summary>
        /// Reverts GenerateCsvFile's escapes of comma, line feed and carriage return.
        /// </summary>
        private static string RevertSpecialChar(string str)
        {
            return str.Replace("&iac;", ",").Replace("*isn;", "\n").Replace("*ien;", "\r");
        }

        /// <summary>
        /// Splits a CSV list field into its items, each cut into count parts (missing parts empty).
        /// </summary>
        private static List<string[]> SplitList(string field, int count)
        {
            List<string[]> result = new List<string[]>();
            if (string.IsNullOrEmpty(field))
                return result;
            foreach (string item in field.Split(new string[] { "&iad;" }, StringSplitOptions.None))
            {
                string[] parts = item.Split(new string[] { "&iap;" }, StringSplitOptions.None);
                string[] fixedParts = new string[count];
                for (int i = 0; i < count; i++)
                    fixedParts[i] = i < parts.Length ? parts[i] : "";
                result.Add(fixedParts);
            }
            return result;
        }

        /// <summary>
        /// Joins folded vCard lines (a line starting with a space or tab continues the one before).
        /// </summary>
        private static List<string> Unfold(string[] lines)
        {
            List<string> result = new List<string>();
            foreach (string line in lines)
            {
                if (result.Count > 0 && line.Length > 0 && (line[0] == ' ' || line[0] == '\t'))
                    result[result.Count - 1] += line.Substring(1);
                else
                    result.Add(line);
            }
            return result;
        }

        /// <summary>
        /// The TYPE parameter of a vCard property ("TYPE=home" or a bare "HOME"), CHARSET and ENCODING left out.
        /// </summary>
        private static string TypeOf(string[] names)
        {
            for (int i = 1; i < names.Length; i++)
            {
                string name = names[i];
                if (name.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase))
                    return name.Substring(5);
                if (name.IndexOf('=') < 0)
                    return name;
            }
            return "";
        }

        /// <summary>
        /// Reverts the phone type names GenerateVcfFile writes ("cell" for mobile, "pref" for main).
        /// </summary>
        private static string PhoneType(string type)
        {
            switch (type.ToLowerInvariant())
            {
                case "cell":
                    return "mobile";
                case "pref":
                    return "main";
                default:
                    return type;
            }
        }

        private static string Part(string[] parts, int index)
        {
            return index < parts.Length ? parts[index] : "";
        }

        private static DateTime? ParseDate(string text, string format)
        {
            DateTime date;
            if (!string.IsNullOrEmpty(text) && DateTime.TryParseExact(text.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return date;
            return null;
        }

        private static ContactKeyValueEntity KeyValue(string recordName, ContactInfoCategoryEnum category, string type, string value, int key)
        {
            ContactKeyValueEntity entity = new ContactKeyValueEntity();
            entity.ContactKey = Int32.MaxValue.ToString();
            entity.Key = key.ToString();
            entity.ContactCategory = category;
            entity.RecordEntityName = recordName;
            entity.Type = type;
            entity.Label = "";
            entity.Value = value;
            return entity;
        }

        private static ContactIMEntity IM(string type, string service, string user, int key)
        {
            ContactIMEntity entity = new ContactIMEntity();
            entity.ContactKey = Int32.MaxValue.ToString();
            entity.Key = key.ToString();
            entity.ContactCategory = ContactInfoCategoryEnum.InstantMessage;
            entity.RecordEntityName = IM_ENTITY_NAME;
            entity.Type = type;
            entity.Label = "";
            entity.Service = service;
            entity.User = user;
            return entity;
        }

        private static ContactDateEntity Date(string type, DateTime? value, int key)
        {
            ContactDateEntity entity = new ContactDateEntity();
            entity.ContactKey = Int32.MaxValue.ToString();
            entity.Key = key.ToString();
            entity.ContactCategory = ContactInfoCategoryEnum.Date;
            entity.RecordEntityName = DATE_ENTITY_NAME;
            entity.Type = type;
            entity.Label = "";
            entity.Value = value;
            return entity;
        }

        private static ContactAddressEntity Address(string type, string street, string city, string state, string postalCode, string country, int key)
        {
            ContactAddressEntity entity = new ContactAddressEntity();
            entity.ContactKey = Int32.MaxValue.ToString();
            entity.Key = key.ToString();
            entity.ContactCategory = ContactInfoCategoryEnum.Address;
            entity.RecordEntityName = STREET_ADDRESS_ENTITY_NAME;
            entity.Type = type;
            entity.Label = "";
            entity.Street = street;
            entity.City = city;
            entity.State = state;
            entity.PostalCode = postalCode;
            entity.Country = country;
            return entity;
        }
    }
}
