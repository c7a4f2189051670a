// Stand-in for the maker's device library and the device: which part of a contact a value belongs to.
namespace CalrivioPodLib.CommonEnum
{
    public enum ContactInfoCategoryEnum
    {
        PhoneNumber,
        EmailAddress,
        Address,
        Url,
        RelatedName,
        InstantMessage,
        Date
    }
}
