// Stand-in for the maker's device library and the device: connection-level notices. A device folder needs no
// passcode and opens every service, so these fire only when a device folder cannot be read.
namespace IPhoneConnector
{
    public static class IPhoneConnectionListener
    {
        public delegate void FailToConnectHandler(string errMsg);

        public delegate void OpenServiceFaildHandler();

        public delegate void IPhoneNeedInputPasscodeHandler();

        public static event FailToConnectHandler FailToConnect;

        public static event OpenServiceFaildHandler OpenServiceFaildEvent;

        public static event IPhoneNeedInputPasscodeHandler IPhoneNeedInputPasscodeEvent;

        internal static void OnFailToConnect(string errMsg)
        {
            FailToConnectHandler handler = FailToConnect;
            if (handler != null)
                handler(errMsg);
        }

        internal static void OnOpenServiceFaild()
        {
            OpenServiceFaildHandler handler = OpenServiceFaildEvent;
            if (handler != null)
                handler();
        }
    }
}
