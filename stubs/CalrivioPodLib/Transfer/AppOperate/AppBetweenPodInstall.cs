// Stand-in for the maker's device library and the device: copies apps from one device to another
// (packs each on the source, installs the archive on the target).
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Applications;
using IPhoneConnector;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public class AppBetweenPodInstall : AbstractProgress
    {
        private readonly string _sourceKey;
        private readonly string _targetKey;
        private readonly List<ApplicationEntry> _apps;
        private readonly ArchiveTypeEnum _archiveType;

        public AppBetweenPodInstall(string sourceKey, string targetKey, List<ApplicationEntry> apps, ArchiveTypeEnum archiveType)
        {
            _sourceKey = sourceKey;
            _targetKey = targetKey;
            _apps = apps;
            _archiveType = archiveType;
        }

        protected override void DoProgress()
        {
            IPod source = FindPod(_sourceKey);
            IPod target = FindPod(_targetKey);
            OnFileCount(_apps.Count);
            int done = 0;
            foreach (ApplicationEntry app in _apps)
            {
                if (IsCanceled)
                    break;
                OnFileName(app.AppName);
                bool ok = false;
                if (source != null && target != null)
                {
                    string archive = Path.Combine(source.Session.TempFilesPath, app.AppKey + ".ipa");
                    ok = ExportApp(source, app, _archiveType, archive) && InstallApp(target, archive, _archiveType);
                    if (File.Exists(archive))
                        File.Delete(archive);
                }
                if (ok)
                    done++;
                Done(ok, app.AppName);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
