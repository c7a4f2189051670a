// Stand-in for the maker's device library and the device: copies media library tracks (their files) to a folder.
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.Transfer.ResultData;

namespace CalrivioPodLib.Transfer.MediaTrans
{
    public class iTunesFileExporter : AbstractProgress
    {
        private readonly List<iTunesAnalyze.Entity.Track> _tracks;
        private readonly string _folder;

        public iTunesFileExporter(List<iTunesAnalyze.Entity.Track> tracks, string folder, bool keepNames)
        {
            _tracks = tracks;
            _folder = folder;
        }

        protected override void DoProgress()
        {
            OnFileCount(_tracks.Count);
            Directory.CreateDirectory(_folder);
            int done = 0;
            foreach (iTunesAnalyze.Entity.Track track in _tracks)
            {
                if (IsCanceled)
                    break;
                string source = iTunesToDevice.LibraryFile(track.Location);
                string name = string.IsNullOrEmpty(source) ? track.Name : Path.GetFileName(source);
                OnFileName(name);
                if (string.IsNullOrEmpty(source) || !File.Exists(source))
                {
                    ResultDataManager.getInstence().AddFailedToCollection(name, MsgFailed);
                    OnError(MsgFailed, name);
                }
                else
                {
                    File.Copy(source, Path.Combine(_folder, name), true);
                    done++;
                }
                OnItemDone(MsgTransferring, name);
            }
            OnComplete(MsgCompleted, done);
        }
    }
}
