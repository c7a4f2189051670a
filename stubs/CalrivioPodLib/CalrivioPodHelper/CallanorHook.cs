// Stand-in for the maker's device library and the device: the library's keyboard/mouse hook object that a
// storage page keeps; a device folder raises no device input, so it holds nothing.
namespace CalrivioPodHelper
{
    public class CallanorHook
    {
    }
}
