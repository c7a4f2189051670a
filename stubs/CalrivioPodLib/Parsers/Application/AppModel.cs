// Stand-in for the maker's device library and the device: an app file (.ipa) chosen to go onto a device.
namespace CalrivioPodLib.Parsers.Application
{
    public class AppModel
    {
        public string AppName { get; set; }

        /// <summary>The .ipa file on the computer.</summary>
        public string FilePath { get; set; }
    }
}
