// Stand-in for the maker's device library and the device: lists the camera-roll files under DCIM/ of a device folder.
using System;
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Photo;

namespace CalrivioPodLib.DCIMPhoto
{
    public class PhotoManage
    {
        private readonly string _identify;

        /// <summary>identify: the device's key with CIPodManager.</summary>
        public PhotoManage(string identify)
        {
            _identify = identify;
            PhotoList = new List<PhotoInfo>();
        }

        public List<PhotoInfo> PhotoList { get; private set; }

        public void ReadPhoto()
        {
            List<PhotoInfo> list = new List<PhotoInfo>();
            CIPod pod = CIPodManager.getInstence().GetCIPodByKey(_identify);
            if (pod != null)
            {
                string dcim = Path.Combine(pod.DeviceRoot, PhotoStore.CameraRollFolder);
                if (Directory.Exists(dcim))
                {
                    foreach (string file in Directory.GetFiles(dcim, "*", SearchOption.AllDirectories))
                    {
                        FileInfo info = new FileInfo(file);
                        list.Add(new PhotoInfo
                        {
                            PhotoName = info.Name,
                            PhotoPath = info.FullName,
                            PhotoSize = info.Length,
                            PhotoType = info.Extension.TrimStart('.').ToUpperInvariant(),
                            PhotoUpdateTime = (long)(info.LastWriteTimeUtc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds
                        });
                    }
                }
            }
            PhotoList = list;
        }
    }
}
