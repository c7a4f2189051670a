// Stand-in for the maker's device library and the device: what a caller keys its devices by when it connects them.
namespace CalrivioPodLib
{
    public enum IPodLoadAction
    {
        SerialNumber,
        BackupRestore
    }
}
