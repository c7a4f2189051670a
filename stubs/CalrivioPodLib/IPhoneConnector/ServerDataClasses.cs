// Stand-in for the maker's device library and the device: the data classes a sync server handles.
namespace IPhoneConnector
{
    public static class ServerDataClasses
    {
        public static class dataclass
        {
            public const int MobileApplication = 1;
        }
    }
}
