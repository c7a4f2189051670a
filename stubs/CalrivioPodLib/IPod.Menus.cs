// Stand-in for the maker's device library and the device: the content menus a device offers.
using System.Collections.Generic;

namespace CalrivioPodLib
{
    public partial class IPod
    {
        private static readonly string[] IosMenus =
        {
            "Music", "Movies", "TVShows", "MusicVideos", "Podcasts", "iTunesU", "AudioBooks", "RingTones", "VoiceMemos",
            "Playlists", "Photos", "CameraRoll", "iBooks", "PDFs", "Contacts", "Message", "Notes", "Calendar", "Bookmarks",
            "SafariHistory", "VoiceMail", "CallHistory", "Apps"
        };

        private static readonly string[] PodMenus =
        {
            "Music", "Movies", "Podcasts", "AudioBooks", "Playlists"
        };

        /// <summary>device.xml's menus, or when it names none, the menus of the device's kind.</summary>
        public List<string> SupportMenus
        {
            get
            {
                List<string> menus = DeviceFolder.ReadDescription(DeviceRoot).Menus;
                if (menus != null && menus.Count > 0)
                    return menus;
                return new List<string>(DeviceInfo.IsIosDevice ? IosMenus : PodMenus);
            }
        }
    }
}
