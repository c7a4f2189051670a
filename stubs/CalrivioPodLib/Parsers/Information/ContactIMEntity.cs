// Stand-in for the maker's device library and the device: one instant-message account of a contact.
using CalrivioPodLib.CommonEnum;

namespace CalrivioPodLib.Parsers.Information
{
    public class ContactIMEntity
    {
        public string ContactKey { get; set; }

        public string Key { get; set; }

        public ContactInfoCategoryEnum ContactCategory { get; set; }

        public string RecordEntityName { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        public string Service { get; set; }

        public string User { get; set; }
    }
}
