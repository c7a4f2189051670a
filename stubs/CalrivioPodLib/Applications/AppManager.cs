// Stand-in for the maker's device library and the device: the apps of a device. Records/apps.xml lists them,
// Applications/<app id>/ holds each app's files; an app archive is a zip of that folder with the app's
// record as app.xml and its iTunesMetadata.plist (bundle id, name, version), written to
// ApplicationArchives/<app id>.zip of the device.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;
using CalrivioPodLib.Parsers.Application;
using CalrivioPodLib.Parsers.Backup;
using IPhoneConnector;

namespace CalrivioPodLib.Applications
{
    public class AppManager
    {
        public const string AppsFolder = "Applications";
        public const string ArchiveFolder = "ApplicationArchives";
        private const string RecordEntry = "app.xml";
        private const string MetadataEntry = "iTunesMetadata.plist";

        public delegate bool AppCofirmMessageHandle(string messID, params object[] parms);

        public delegate void AppMessageHandle(string messID, params object[] parms);

        public delegate void TransSingleValueHanlder(long transValue);

        /// <summary>Asks whether to go on (replacing an app the device has); no subscriber means yes.</summary>
        public event AppCofirmMessageHandle AppCofirmMessageEvent;

        public event AppMessageHandle AppMessageEvent;

        /// <summary>Percent of the app archive written or installed.</summary>
        public event TransSingleValueHanlder TransSingleValueEvent;

        private readonly IPod _ipod;

        public AppManager(IPod ipod)
        {
            _ipod = ipod;
            DeviceApplist = new List<ApplicationEntry>();
        }

        /// <summary>The apps read last by ParseAppList or LoadDeviceApps.</summary>
        public List<ApplicationEntry> DeviceApplist { get; private set; }

        /// <summary>The device's apps as recorded.</summary>
        public List<ApplicationEntry> ParseAppList()
        {
            DeviceApplist = DeviceFolder.LoadRecords<ApplicationEntry>(_ipod.DeviceRoot, DeviceFolder.KindApps);
            return DeviceApplist;
        }

        /// <summary>The device's apps with the sizes of their folders.</summary>
        public List<ApplicationEntry> LoadDeviceApps(bool isLoadName)
        {
            List<ApplicationEntry> apps = ParseAppList();
            foreach (ApplicationEntry app in apps)
            {
                string folder = AppFolder(app.AppKey);
                app.DocumentSize = DeviceFolder.FolderSize(Path.Combine(folder, "Documents")) + DeviceFolder.FolderSize(Path.Combine(folder, "Library"));
                app.AppSize = DeviceFolder.FolderSize(folder) - app.DocumentSize;
            }
            return apps;
        }

        public AppRootPath GetAppRootInfo(string appKey)
        {
            return new AppRootPath { RootPath = "/" + AppsFolder + "/" + appKey };
        }

        /// <summary>
        /// When the device holds the app's folder, makes it the root of the file calls that follow (until
        /// IPhone.CloseAppConnection) and returns true.
        /// </summary>
        public bool OpenAppConnection(string appKey)
        {
            if (!Directory.Exists(AppFolder(appKey)))
                return false;
            _ipod.iPhoneObject.FileRoot = AppFolder(appKey);
            return true;
        }

        /// <summary>Zips the app (SIMBA: without its documents) into ApplicationArchives/&lt;app id&gt;.zip of the device.</summary>
        public void CompressSingleApp(ApplicationEntry app, ArchiveTypeEnum archiveType)
        {
            string folder = AppFolder(app.AppKey);
            string archive = Path.Combine(DeviceFolder.FullPath(_ipod.DeviceRoot, ArchiveFolder), app.AppKey + ".zip");
            Directory.CreateDirectory(Path.GetDirectoryName(archive));
            if (File.Exists(archive))
                File.Delete(archive);
            List<string> files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToList() : new List<string>();
            if (archiveType == ArchiveTypeEnum.SIMBA)
                files.RemoveAll(f => IsDocument(DeviceFolder.RelativePath(folder, f)));
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                using (Stream stream = zip.CreateEntry(RecordEntry).Open())
                    new XmlSerializer(typeof(ApplicationEntry)).Serialize(stream, app);
                using (StreamWriter writer = new StreamWriter(zip.CreateEntry(MetadataEntry).Open()))
                    writer.Write(PlistText.Write(new Dictionary<string, object> { { "softwareVersionBundleId", app.AppKey }, { "itemName", app.AppName }, { "bundleShortVersionString", app.Version } }));
                for (int i = 0; i < files.Count; i++)
                {
                    zip.CreateEntryFromFile(files[i], DeviceFolder.RelativePath(folder, files[i]));
                    Value((i + 1) * 100L / files.Count);
                }
            }
            Value(100);
        }

        public void RemoveAppArchive(string appKey)
        {
            DeviceFolder.DeleteFile(_ipod.DeviceRoot, ArchiveFolder + "/" + appKey + ".zip");
        }

        /// <summary>
        /// Installs an app archive (.ipa, a zip): its files go to Applications/&lt;app id&gt;/ and its record to apps.xml.
        /// The app id and record come from the archive's app.xml, else from the file name. An app the device has is
        /// replaced only when AppCofirmMessageEvent agrees.
        /// </summary>
        public bool InstallApplication(ArchiveTypeEnum archiveType, AppModel appModel, bool confirmReplace)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(appModel.FilePath))
                {
                    ApplicationEntry app = null;
                    ZipArchiveEntry record = zip.GetEntry(RecordEntry);
                    if (record != null)
                    {
                        using (Stream stream = record.Open())
                            app = (ApplicationEntry)new XmlSerializer(typeof(ApplicationEntry)).Deserialize(stream);
                    }
                    if (app == null)
                        app = new ApplicationEntry { AppKey = Path.GetFileNameWithoutExtension(appModel.FilePath), AppName = appModel.AppName };
                    if (string.IsNullOrEmpty(app.AppName))
                        app.AppName = appModel.AppName;
                    List<ApplicationEntry> apps = ParseAppList();
                    if (confirmReplace && apps.Exists(a => a.AppKey == app.AppKey) && AppCofirmMessageEvent != null
                        && !AppCofirmMessageEvent("MSG_App_Exist_Replace", app.AppName))
                        return false;
                    string folder = AppFolder(app.AppKey);
                    List<ZipArchiveEntry> entries = zip.Entries.Where(e => e.FullName != RecordEntry && e.FullName != MetadataEntry && !string.IsNullOrEmpty(e.Name)).ToList();
                    for (int i = 0; i < entries.Count; i++)
                    {
                        string target = DeviceFolder.FullPath(folder, entries[i].FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        entries[i].ExtractToFile(target, true);
                        Value((i + 1) * 100L / entries.Count);
                    }
                    Directory.CreateDirectory(folder);
                    apps.RemoveAll(a => a.AppKey == app.AppKey);
                    apps.Add(app);
                    DeviceFolder.SaveRecords(_ipod.DeviceRoot, DeviceFolder.KindApps, apps);
                    DeviceApplist = apps;
                    Value(100);
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (AppMessageEvent != null)
                    AppMessageEvent("MSG_App_Install_Failed", appModel.AppName, ex.Message);
                return false;
            }
        }

        /// <summary>Deletes the app's folder and record.</summary>
        public bool RemoveApplication(string appKey, string appName, bool keepDocuments)
        {
            string folder = AppFolder(appKey);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            List<ApplicationEntry> apps = ParseAppList();
            bool removed = apps.RemoveAll(a => a.AppKey == appKey) > 0;
            DeviceFolder.SaveRecords(_ipod.DeviceRoot, DeviceFolder.KindApps, apps);
            DeviceApplist = apps;
            if (AppMessageEvent != null)
                AppMessageEvent("MSG_App_Removed", appName);
            return removed;
        }

        private string AppFolder(string appKey)
        {
            return Path.Combine(_ipod.DeviceRoot, AppsFolder, appKey);
        }

        private static bool IsDocument(string relativePath)
        {
            return relativePath.StartsWith("Documents/", StringComparison.OrdinalIgnoreCase) || relativePath.StartsWith("Library/", StringComparison.OrdinalIgnoreCase);
        }

        private void Value(long percent)
        {
            if (TransSingleValueEvent != null)
                TransSingleValueEvent(percent);
        }
    }
}
