// Stand-in for the maker's device library and the device: saves apps of a device as archives (.ipa) in a folder of this computer.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Applications;
using IPhoneConnector;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public class AppBackup : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<ApplicationEntry> _apps;
        private readonly string _folder;
        private readonly ArchiveTypeEnum _archiveType;

        public AppBackup(string identifyKey, List<ApplicationEntry> apps, string folder, ArchiveTypeEnum archiveType)
        {
            _identifyKey = identifyKey;
            _apps = apps;
            _folder = folder;
            _archiveType = archiveType;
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
                bool ok = pod != null && ExportApp(pod, app, _archiveType, Path.Combine(_folder, ArchiveName(app)));
                if (ok)
                    done++;
                Done(ok, app.AppName);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
