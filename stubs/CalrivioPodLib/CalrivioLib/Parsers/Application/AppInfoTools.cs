// Stand-in for the maker's device library and the device: reads app icons from the device. An app's icon is
// the record's AppIcon, else the file icon.png in the app's folder.
using System.IO;
using CalrivioPodLib;
using CalrivioPodLib.Applications;

namespace CalrivioLib.Parsers.Application
{
    public class AppInfoTools
    {
        private readonly IPod _ipod;
        private System.Collections.Generic.List<ApplicationEntry> _apps;

        public AppInfoTools(IPod ipod)
        {
            _ipod = ipod;
        }

        /// <summary>Opens the device's app list; false when the device has no apps folder.</summary>
        public bool OpenAppSpringBoard()
        {
            _apps = DeviceFolder.LoadRecords<ApplicationEntry>(_ipod.DeviceRoot, DeviceFolder.KindApps);
            return Directory.Exists(Path.Combine(_ipod.DeviceRoot, AppManager.AppsFolder)) || _apps.Count > 0;
        }

        public byte[] GetAppIconData(string appKey)
        {
            if (_apps != null)
            {
                ApplicationEntry app = _apps.Find(a => a.AppKey == appKey);
                if (app != null && app.AppIcon != null && app.AppIcon.Length > 0)
                    return app.AppIcon;
            }
            string icon = Path.Combine(_ipod.DeviceRoot, AppManager.AppsFolder, appKey, "icon.png");
            return File.Exists(icon) ? File.ReadAllBytes(icon) : null;
        }

        public void CloseAppSpringBoard()
        {
            _apps = null;
        }
    }
}
