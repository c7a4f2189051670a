// Stand-in for the maker's device library and the device: installs app archives (.ipa) of this computer on a device.
using System.Collections.Generic;
using System.IO;
using IPhoneConnector;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public class AppInstall : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<string> _files;
        private readonly ArchiveTypeEnum _archiveType;

        public AppInstall(string identifyKey, List<string> files, ArchiveTypeEnum archiveType)
        {
            _identifyKey = identifyKey;
            _files = files;
            _archiveType = archiveType;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            OnFileCount(_files.Count);
            int done = 0;
            foreach (string file in _files)
            {
                if (IsCanceled)
                    break;
                string name = Path.GetFileName(file);
                OnFileName(name);
                bool ok = pod != null && InstallApp(pod, file, _archiveType);
                if (ok)
                    done++;
                Done(ok, name);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
