// Stand-in for the maker's device library and the device: one dated entry of a contact (anniversary, other dates).
using System;
using CalrivioPodLib.CommonEnum;

namespace CalrivioPodLib.Parsers.Information
{
    public class ContactDateEntity
    {
        public string ContactKey { get; set; }

        public string Key { get; set; }

        public ContactInfoCategoryEnum ContactCategory { get; set; }

        public string RecordEntityName { get; set; }

        public string Type { get; set; }

        public string Label { get; set; }

        public DateTime? Value { get; set; }
    }
}
