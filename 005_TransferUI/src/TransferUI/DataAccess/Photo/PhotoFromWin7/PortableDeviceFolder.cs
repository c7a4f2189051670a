/*
 * A folder object on a portable device and the folders and files found in it.
 */
using System;
using System.Collections.Generic;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public class PortableDeviceFolder : PortableDeviceObject
    {
        public PortableDeviceFolder(String id, String name) : base(id, name)
        {
            this.Files = new List<PortableDeviceObject>();
        }

        public IList<PortableDeviceObject> Files { get; set; }
    }
}
