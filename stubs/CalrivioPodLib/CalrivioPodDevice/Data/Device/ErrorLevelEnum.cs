// Stand-in for the maker's device library: how serious a message of the media converter is.
namespace CalrivioPodDevice.Data.Device
{
    public enum ErrorLevelEnum
    {
        Info,
        Warning,
        Error
    }
}
