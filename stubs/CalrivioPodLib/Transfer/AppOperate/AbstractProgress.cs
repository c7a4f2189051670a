// Stand-in for the maker's device library and the device: the base of an app job (install, remove, back up,
// copy between devices); it reports through the same events as the media jobs.
using System.IO;
using CalrivioPodLib.Applications;
using CalrivioPodLib.Parsers.Application;
using CalrivioPodLib.Transfer.ResultData;

namespace CalrivioPodLib.Transfer.AppOperate
{
    public abstract class AbstractProgress : MediaTrans.AbstractProgress
    {
        public const string MsgAppFailed = "MSG_App_Install_Failed";

        /// <summary>Packs an app of a device into an archive and copies it to a file of this computer.</summary>
        protected bool ExportApp(IPod pod, ApplicationEntry app, IPhoneConnector.ArchiveTypeEnum archiveType, string targetFile)
        {
            AppManager manager = new AppManager(pod);
            manager.CompressSingleApp(app, archiveType);
            string archive = DeviceFolder.FullPath(pod.DeviceRoot, AppManager.ArchiveFolder + "/" + app.AppKey + ".zip");
            if (!File.Exists(archive))
                return false;
            Directory.CreateDirectory(Path.GetDirectoryName(targetFile));
            pod.FileSystem.CopyFileFromDevice(archive, targetFile);
            manager.RemoveAppArchive(app.AppKey);
            return true;
        }

        /// <summary>Installs an app archive of this computer on a device.</summary>
        protected bool InstallApp(IPod pod, string file, IPhoneConnector.ArchiveTypeEnum archiveType)
        {
            AppManager manager = new AppManager(pod);
            AppModel model = new AppModel { AppName = Path.GetFileNameWithoutExtension(file), FilePath = file };
            return manager.InstallApplication(archiveType, model, false);
        }

        protected void Done(bool ok, string name)
        {
            if (ok)
            {
                ResultDataManager.getInstence().AddSuccessToCollection(name);
            }
            else
            {
                ResultDataManager.getInstence().AddFailedToCollection(name, MsgAppFailed);
                OnError(MsgAppFailed, name);
            }
            OnItemDone(MsgTransferring, name);
        }

        protected static string ArchiveName(ApplicationEntry app)
        {
            string name = string.IsNullOrEmpty(app.AppName) ? app.AppKey : app.AppName;
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name + ".ipa";
        }
    }
}
