// Stand-in for the maker's device library and the device: copies several kinds of content (media, books,
// ringtones, apps) from one device to another in one job.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Applications;

namespace CalrivioPodLib.Transfer.MultipleTypeTrans
{
    public class MultipelProgress : AppOperate.AbstractProgress
    {
        private readonly string _sourceKey;
        private readonly string _targetKey;
        private readonly Dictionary<MultipleTransType, TransInfo> _items;

        public MultipelProgress(string sourceKey, string targetKey, Dictionary<MultipleTransType, TransInfo> items)
        {
            _sourceKey = sourceKey;
            _targetKey = targetKey;
            _items = items;
        }

        protected override void DoProgress()
        {
            IPod source = FindPod(_sourceKey);
            IPod target = FindPod(_targetKey);
            int done = 0;
            if (source != null && target != null)
            {
                foreach (KeyValuePair<MultipleTransType, TransInfo> item in _items)
                {
                    if (IsCanceled)
                        break;
                    if (item.Value.Tracklist != null && item.Value.Tracklist.Count > 0)
                    {
                        OnTransferType(item.Key.ToString());
                        done += CopyTracksBetween(source, target, item.Value.Tracklist, null);
                    }
                    if (item.Value.Applist != null)
                    {
                        OnTransferType(item.Key.ToString());
                        foreach (ApplicationEntry app in item.Value.Applist)
                        {
                            if (IsCanceled)
                                break;
                            OnFileName(app.AppName);
                            string archive = Path.Combine(source.Session.TempFilesPath, app.AppKey + ".ipa");
                            bool ok = ExportApp(source, app, item.Value.AppArchiveType, archive) && InstallApp(target, archive, item.Value.AppArchiveType);
                            if (File.Exists(archive))
                                File.Delete(archive);
                            if (ok)
                            {
                                done++;
                                // The caller counts each item made on the target (the trial's free items).
                                OnTrackCreated(app);
                            }
                            Done(ok, app.AppName);
                        }
                    }
                }
                target.EndSync();
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
