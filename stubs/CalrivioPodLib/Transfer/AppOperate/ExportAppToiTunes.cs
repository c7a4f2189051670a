// Stand-in for the maker's device library and the device: saves apps of a device as archives (.ipa) in the
// media library's "Mobile Applications" folder.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Applications;
using IPhoneConnector;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public class ExportAppToiTunes : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<ApplicationEntry> _apps;
        private readonly string _libraryFolder;
        private readonly ArchiveTypeEnum _archiveType;

        public ExportAppToiTunes(string identifyKey, List<ApplicationEntry> apps, string libraryFolder, ArchiveTypeEnum archiveType)
        {
            _identifyKey = identifyKey;
            _apps = apps;
            _libraryFolder = libraryFolder;
            _archiveType = archiveType;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            string folder = Path.Combine(_libraryFolder, "Mobile Applications");
            OnFileCount(_apps.Count);
            int done = 0;
            foreach (ApplicationEntry app in _apps)
            {
                if (IsCanceled)
                    break;
                OnFileName(app.AppName);
                bool ok = pod != null && ExportApp(pod, app, _archiveType, Path.Combine(folder, ArchiveName(app)));
                if (ok)
                    done++;
                Done(ok, app.AppName);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
