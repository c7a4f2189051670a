// Stand-in for the maker's device library and the device: the apps of a device and their folders for the app file browser.
using System.Collections.Generic;
using System.IO;
using CalrivioLib.Parsers.Application;
using CalrivioPodLib.Applications;
using IPhoneConnector;

namespace CalrivioPodLib.CPod
{
    public partial class CIPod
    {
        /// <summary>The device's apps (Records/apps.xml).</summary>
        public List<ApplicationEntry> GetXmlKeyList(IPhone phone)
        {
            return DeviceFolder.LoadRecords<ApplicationEntry>(DeviceRoot, DeviceFolder.KindApps);
        }

        /// <summary>The items of a folder of an app; path, and the items' paths, are relative to the app's folder ("/Documents").</summary>
        public List<IPhoneFileInfo> GetAppDirectory(IPhone phone, string appKey, string path)
        {
            string folder = DeviceFolder.FullPath(Path.Combine(DeviceRoot, AppManager.AppsFolder, appKey), path);
            List<IPhoneFileInfo> items = phone.ListDirectory(folder, DirectoryItems.All, false, FileType.Directory);
            if (items != null)
            {
                string appPath = "/" + AppManager.AppsFolder + "/" + appKey;
                foreach (IPhoneFileInfo item in items)
                {
                    // back to a path within the app, as this method takes it
                    item.Path = item.Path.Substring(appPath.Length);
                    item.AppKey = appKey;
                }
            }
            return items;
        }

        /// <summary>The app's folder as a file system item; null when the device does not hold it.</summary>
        public IPhoneFileInfo GetApplicationInfo(IPhone phone, string appKey)
        {
            string folder = Path.Combine(DeviceRoot, AppManager.AppsFolder, appKey);
            if (!Directory.Exists(folder))
                return null;
            DirectoryInfo info = new DirectoryInfo(folder);
            AppInfoTools tools = new AppInfoTools(this);
            tools.OpenAppSpringBoard();
            return new IPhoneFileInfo
            {
                Name = appKey,
                Path = "/" + AppManager.AppsFolder + "/" + appKey,
                Type = FileType.Directory,
                Size = DeviceFolder.FolderSize(folder),
                LastEdited = DeviceFolder.DeviceTicks(info.LastWriteTimeUtc),
                BirthTime = DeviceFolder.DeviceTicks(info.CreationTimeUtc),
                AppKey = appKey,
                Icon = tools.GetAppIconData(appKey)
            };
        }
    }
}
