// Stand-in for the maker's device library and the device: how apps may be moved off and onto the device,
// read from Records/appconfig.xml of the device folder (an AppConfigPlist written by XmlSerializer); a
// device without that file allows everything and moves apps in full.
using System.IO;
using System.Xml.Serialization;
using IPhoneConnector;

namespace CalrivioPodLib.ConfigerPlists
{
    [XmlRoot("appconfig")]
    public class AppConfigPlist
    {
        public const string ConfigFile = "appconfig.xml";

        public AppConfigPlist()
        {
            AppExportToDeviceType = ArchiveTypeEnum.Full;
            AppExportToPCType = ArchiveTypeEnum.Full;
            AppExportToiTunesType = ArchiveTypeEnum.Full;
            IsAppImportJustData = true;
            IsAppUpgrade = true;
            IsAppDowngrade = true;
        }

        public AppConfigPlist(IPod ipod)
            : this()
        {
            string file = Path.Combine(ipod.DeviceRoot, DeviceFolder.RecordsFolder, ConfigFile);
            if (!File.Exists(file))
                return;
            using (FileStream stream = File.OpenRead(file))
            {
                AppConfigPlist stored = (AppConfigPlist)new XmlSerializer(typeof(AppConfigPlist)).Deserialize(stream);
                AppExportToDeviceType = stored.AppExportToDeviceType;
                AppExportToPCType = stored.AppExportToPCType;
                AppExportToiTunesType = stored.AppExportToiTunesType;
                IsAppImportJustData = stored.IsAppImportJustData;
                IsAppUpgrade = stored.IsAppUpgrade;
                IsAppDowngrade = stored.IsAppDowngrade;
            }
        }

        public ArchiveTypeEnum AppExportToDeviceType { get; set; }

        public ArchiveTypeEnum AppExportToPCType { get; set; }

        public ArchiveTypeEnum AppExportToiTunesType { get; set; }

        public bool IsAppImportJustData { get; set; }

        public bool IsAppUpgrade { get; set; }

        public bool IsAppDowngrade { get; set; }
    }
}
