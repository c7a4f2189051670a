// Stand-in for the maker's device library and the device: whether the media library database of a connected
// device could be read (taken off the device). A device folder always holds its media records (they are made
// on first write), so a device has its library while its folder is there.
using System.IO;
using CalrivioPodLib.CPod;

namespace CalrivioPodLib.Util
{
    public static class ExtractDeviceDBFiles
    {
        private static readonly MediaLibraryState _state = new MediaLibraryState();

        /// <summary>By device serial number.</summary>
        public static MediaLibraryState IsDeviceMediaLibraryExist
        {
            get { return _state; }
        }

        public class MediaLibraryState
        {
            public bool this[string serialNumber]
            {
                get
                {
                    CIPod pod = CIPodManager.getInstence().GetCIPodByKey(serialNumber);
                    return pod != null && pod.DeviceRoot != null && Directory.Exists(pod.DeviceRoot);
                }
            }
        }
    }
}
