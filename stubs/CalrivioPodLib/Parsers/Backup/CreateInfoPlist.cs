// Stand-in for the maker's device library and the device: writes Info.plist of a device's backup folder.
using System;
using System.IO;

namespace CalrivioPodLib.Parsers.Backup
{
    public class CreateInfoPlist
    {
        public delegate void ProgressMessageHandler(string messID, params object[] parms);

        /// <summary>Fires "100" when Info.plist is written, or "MSG_Backup_Failed" with the reason.</summary>
        public event ProgressMessageHandler ProgressMessageEvent;

        private readonly IPod _ipod;
        private readonly string _deviceId;

        public CreateInfoPlist(IPod ipod, string deviceId)
        {
            _ipod = ipod;
            _deviceId = deviceId;
        }

        public void CreateInfoPlistToBackUpFolder()
        {
            try
            {
                string folder = BackupLayout.BackupFolder(_deviceId);
                Directory.CreateDirectory(folder);
                BackupLayout.WriteInfo(folder, DeviceFolder.ReadDescription(_ipod.DeviceRoot));
                if (ProgressMessageEvent != null)
                    ProgressMessageEvent("100");
            }
            catch (Exception ex)
            {
                if (ProgressMessageEvent != null)
                    ProgressMessageEvent("MSG_Backup_Failed", ex.Message);
            }
        }
    }
}
