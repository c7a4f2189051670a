// Stand-in for the maker's device library and the device: one postal address of a contact.
using CalrivioPodLib.CommonEnum;

namespace CalrivioPodLib.Parsers.Information
{
    public class ContactAddressEntity
    {
        public string ContactKey { get; set; }

        public string Key { get; set; }

        public ContactInfoCategoryEnum ContactCategory { get; set; }

        public string RecordEntityName { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        public string Street { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }
    }
}
