// Stand-in for the maker's device library and the device: one app of the device (Records/apps.xml); its
// files are the folder Applications/<AppKey>/ of the device folder (documents under Documents/ and Library/).
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CalrivioPodLib.Applications
{
    public class ApplicationEntry
    {
        public string AppKey { get; set; }

        public string AppName { get; set; }

        public string Version { get; set; }

        public string MinimumOSVersion { get; set; }

        public string AppStoreID { get; set; }

        public string Copyright { get; set; }

        public string PurchaseDate { get; set; }

        public byte[] AppIcon { get; set; }

        /// <summary>Bytes of the app's folder less its documents (filled when the apps are loaded).</summary>
        public long AppSize { get; set; }

        /// <summary>Bytes of the app's Documents and Library folders.</summary>
        public long DocumentSize { get; set; }

        /// <summary>An apps.xml file written by the record store (Records/apps.xml of a device or a backup).</summary>
        internal static List<ApplicationEntry> ReadList(string file)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<ApplicationEntry>));
            using (FileStream stream = File.OpenRead(file))
                return (List<ApplicationEntry>)serializer.Deserialize(stream) ?? new List<ApplicationEntry>();
        }
    }
}
