/*
 * An object on a portable device (a folder or a file): its object id on the device and its name.
 */
using System;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public abstract class PortableDeviceObject
    {
        protected PortableDeviceObject(String id, String name)
        {
            this.Id = id;
            this.Name = name;
        }

        public String Id { get; private set; }

        public String Name { get; private set; }
    }
}
