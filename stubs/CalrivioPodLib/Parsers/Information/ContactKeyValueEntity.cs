// Stand-in for the maker's device library and the device: one labelled value of a contact (phone, email, url, related name).
using CalrivioPodLib.CommonEnum;

namespace CalrivioPodLib.Parsers.Information
{
    public class ContactKeyValueEntity
    {
        public string ContactKey { get; set; }

        public string Key { get; set; }

        public ContactInfoCategoryEnum ContactCategory { get; set; }

        public string RecordEntityName { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }
    }
}
