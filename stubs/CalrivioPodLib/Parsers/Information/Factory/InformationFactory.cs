// Stand-in for the maker's device library and the device: hands out the services over a device's records.
using CalrivioPodLib.Parsers.Information.Interface;

namespace CalrivioPodLib.Parsers.Information.Factory
{
    public static class InformationFactory
    {
        public static IServiceContact CreateServiceContact()
        {
            return new Service.Service_Contact();
        }

        public static IServiceNote CreateServiceNote()
        {
            return new Service.Service_Note();
        }

        public static IServiceBookmark CreateServiceBookmark()
        {
            return new Service.Service_Bookmark();
        }

        public static IVoiceMail CreateVoiceMail()
        {
            return new Service.Service_VoiceMail();
        }
    }
}
