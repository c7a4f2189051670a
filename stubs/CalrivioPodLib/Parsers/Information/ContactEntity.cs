// Stand-in for the maker's device library and the device: one contact, as kept in the device folder's Records/contacts.xml.
using System;
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information
{
    public class ContactEntity
    {
        public ContactEntity()
        {
            PhoneNumberList = new List<ContactKeyValueEntity>();
            EmailAddressList = new List<ContactKeyValueEntity>();
            UrlList = new List<ContactKeyValueEntity>();
            RelatedNameList = new List<ContactKeyValueEntity>();
            AddressLit = new List<ContactAddressEntity>();
            IMList = new List<ContactIMEntity>();
            DateList = new List<ContactDateEntity>();
            FirstName = "";
            MiddleName = "";
            LastName = "";
            FirstNameYomi = "";
            LastNameYomi = "";
            Title = "";
            Suffix = "";
            Nickname = "";
            CompanyName = "";
            Department = "";
            JobTitle = "";
            Notes = "";
        }

        public string Key { get; set; }

        public string RecordEntityName { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string FirstNameYomi { get; set; }

        public string LastNameYomi { get; set; }

        public string Title { get; set; }

        public string Suffix { get; set; }

        public string Nickname { get; set; }

        public string CompanyName { get; set; }

        public string Department { get; set; }

        public string JobTitle { get; set; }

        public string DisplayAsCompany { get; set; }

        public string Notes { get; set; }

        public DateTime? Birthday { get; set; }

        public byte[] Image { get; set; }

        public List<ContactKeyValueEntity> PhoneNumberList { get; set; }

        public List<ContactKeyValueEntity> EmailAddressList { get; set; }

        public List<ContactKeyValueEntity> UrlList { get; set; }

        public List<ContactKeyValueEntity> RelatedNameList { get; set; }

        public List<ContactAddressEntity> AddressLit { get; set; }

        public List<ContactIMEntity> IMList { get; set; }

        public List<ContactDateEntity> DateList { get; set; }
    }
}
