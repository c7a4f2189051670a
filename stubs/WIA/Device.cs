// Stand-in for the Windows camera COM API (WIA automation): an opened camera. Its items are the files
// under the device folder's DCIM folder (the camera roll).
using System;
using System.Runtime.InteropServices;

namespace WIA
{
    public class Device
    {
        /// <summary>wiaCommandSynchronize: read the camera's items again.</summary>
        private const string CommandSynchronize = "{9B26B7B2-ACAD-11D2-A093-00C04F72DC3C}";

        /// <summary>WIA_ERROR_INVALID_COMMAND.</summary>
        private const int ErrorInvalidCommand = unchecked((int)0x8021000B);

        private readonly Items _items;

        internal Device(string deviceRoot)
        {
            _items = new Items(deviceRoot);
        }

        public Items Items
        {
            get { return _items; }
        }

        public void ExecuteCommand(string CommandID)
        {
            if (!string.Equals(CommandID, CommandSynchronize, StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("The camera does not support this command.", ErrorInvalidCommand);
            }
            _items.Reload();
        }
    }
}
