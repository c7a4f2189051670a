/*
 * Tells whether the machine has a network connection.
 */
using System.Net.NetworkInformation;

namespace ToolsHelper.RegisterInfo
{
    public class VerifyInternet
    {
        private static VerifyInternet _instence = null;

        private VerifyInternet()
        {
        }

        public static VerifyInternet CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new VerifyInternet();
            }
            return _instence;
        }

        public bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
