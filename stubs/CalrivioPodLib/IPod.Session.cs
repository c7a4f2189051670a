// Stand-in for the maker's device library and the device: the connection to the device (a folder is always
// reached as a cable connection, with its services ready).
using System.IO;
using CalrivioPodLib.Parsers.iTunesDB;
using IPhoneConnector;

namespace CalrivioPodLib
{
    public partial class IPod
    {
        private DeviceSession _session;

        public DeviceSession Session
        {
            get
            {
                if (_session == null)
                    _session = new DeviceSession(DeviceInfo.SerialNumber);
                return _session;
            }
        }

        /// <summary>A phone or tablet on the cable connects as such; every iPod, the iPod touch too, as an iPod.</summary>
        public ConnetTypeEnum PodConnectType
        {
            get { return DeviceInfo.Family == IPodFamily.iPhone || DeviceInfo.Family == IPodFamily.iPad ? ConnetTypeEnum.iphone : ConnetTypeEnum.ipod; }
        }

        /// <summary>Readies the sync service for IOS5Sync: reads the media records when not read yet.</summary>
        public void CreateIOS5Service()
        {
            WaitForMusicDBReady();
        }

        /// <summary>Whether the device holds books (book records or its Books folder).</summary>
        public bool CheckiBooksExist()
        {
            if (Tracks.Find(t => t.MediaType == MediaType.Book || t.MediaType == MediaType.Pdf) != null)
                return true;
            return Directory.Exists(Path.Combine(DeviceRoot, "Books"));
        }
    }
}
