// Stand-in for the maker's device library and the device: removes apps from a device (folders and records).
using System.Collections.Generic;
using CalrivioPodLib.Applications;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public class AppRemove : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<ApplicationEntry> _apps;

        public AppRemove(string identifyKey, List<ApplicationEntry> apps)
        {
            _identifyKey = identifyKey;
            _apps = apps;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            OnFileCount(_apps.Count);
            int done = 0;
            foreach (ApplicationEntry app in _apps)
            {
                if (IsCanceled)
                    break;
                OnFileName(app.AppName);
                bool ok = pod != null && new AppManager(pod).RemoveApplication(app.AppKey, app.AppName, false);
                if (ok)
                    done++;
                Done(ok, app.AppName);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
