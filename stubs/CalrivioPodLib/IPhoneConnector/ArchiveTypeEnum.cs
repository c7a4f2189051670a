// Stand-in for the maker's device library and the device: what an app archive holds.
namespace IPhoneConnector
{
    public enum ArchiveTypeEnum
    {
        None,
        Full,
        SIMBA,
        Plain,
        Encryption,
        WiFi
    }
}
