// Stand-in for the maker's device library and the device: the device's apps (Applications/AppManager.cs).
using CalrivioLib.Parsers.Application;
using CalrivioPodLib.Applications;

namespace CalrivioPodLib
{
    public partial class IPod
    {
        private AppManager _appObject;

        public AppManager AppObject
        {
            get
            {
                if (_appObject == null)
                    _appObject = new AppManager(this);
                return _appObject;
            }
        }

        public AppInfoTools AppTools { get; set; }
    }
}
