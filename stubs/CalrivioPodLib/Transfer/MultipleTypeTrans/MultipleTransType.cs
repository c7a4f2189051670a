// Stand-in for the maker's device library and the device: the kinds of content a mixed copy between devices takes.
namespace CalrivioPodLib.Transfer.MultipleTypeTrans
{
    public enum MultipleTransType
    {
        Common,
        Media = Common,
        Ibooks,
        EBooks = Ibooks,
        Ringtone,
        App,
        APPLICATIONS = App
    }
}
