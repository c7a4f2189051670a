// Stand-in for the maker's device library and the device: what a sync pass is asked to do.
namespace CalrivioPodLib
{
    public enum SyncCtrType
    {
        Stop,
        Add,
        Copy,
        SaveChange,
        SetAction,
        Restore,
        CLONE
    }
}
