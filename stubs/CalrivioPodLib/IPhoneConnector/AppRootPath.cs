// Stand-in for the maker's device library and the device: where an app's files are on the device.
namespace IPhoneConnector
{
    public class AppRootPath
    {
        /// <summary>Device path of the app's folder ("/Applications/&lt;app id&gt;").</summary>
        public string RootPath { get; set; }
    }
}
