// Stand-in for the maker's device library and the device: the buttons a confirmation shows.
namespace CalrivioPodLib.CPod
{
    public enum ConfirmButtonType
    {
        NONE,
        OKONLY,
        OKCANCEL
    }
}
