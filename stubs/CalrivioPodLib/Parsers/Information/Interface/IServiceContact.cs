// Stand-in for the maker's device library and the device: the contacts of a device.
using System.Collections.Generic;

namespace CalrivioPodLib.Parsers.Information.Interface
{
    public interface IServiceContact
    {
        IPod devicePod { get; set; }

        List<ContactEntity> QueryContacts();

        /// <summary>Adds the contacts to the device and returns them as stored (with their new keys).</summary>
        List<ContactEntity> InsertContacts(List<ContactEntity> contacts);

        void ModifyContacts(List<ContactEntity> contacts);

        void DeleteContacts(List<ContactEntity> contacts);

        bool CheckIsIcloudOpen();

        object getContactObject();
    }
}
