/*
 * A file object on a portable device, adding nothing beyond PortableDeviceObject's id and name.
 */
using System;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public class PortableDeviceFile : PortableDeviceObject
    {
        public PortableDeviceFile(String id, String name) : base(id, name) { }
    }
}
