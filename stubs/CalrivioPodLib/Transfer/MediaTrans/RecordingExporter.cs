// Stand-in for the maker's device library and the device: copies voice memos of a device out to a folder of this computer.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Parsers.Recordings;
using CalrivioPodLib.Transfer.ResultData;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class RecordingExporter : AbstractProgress
    {
        private readonly string _identifyKey;
        private readonly List<RecordingEntry> _records;
        private readonly string _folder;

        public RecordingExporter(string identifyKey, List<RecordingEntry> records, string folder)
        {
            _identifyKey = identifyKey;
            _records = records;
            _folder = folder;
        }

        protected override void DoProgress()
        {
            IPod pod = FindPod(_identifyKey);
            OnFileCount(_records.Count);
            Directory.CreateDirectory(_folder);
            int done = 0;
            foreach (RecordingEntry record in _records)
            {
                if (IsCanceled)
                    break;
                string name = Path.GetFileName(record.Path);
                OnFileName(name);
                string source = pod == null ? null : DeviceFolder.FullPath(pod.DeviceRoot, record.Path);
                if (source == null || !File.Exists(source))
                {
                    ResultDataManager.getInstence().AddFailedToCollection(name, MsgFailed);
                    OnError(MsgFailed, name);
                }
                else
                {
                    pod.FileSystem.CopyFileFromDevice(source, Path.Combine(_folder, name));
                    done++;
                }
                OnItemDone(MsgTransferring, name);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
