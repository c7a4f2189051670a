using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using iTunesAnalyze.iTunesLibCom;
using IPhoneConnector;
using ToolsHelper.Tool;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI.Apps
{
    /// <summary>
    /// The apps page's to-media-library job (ApplicationViewModel.ExportToItunes): an app of the device is backed
    /// up as an .ipa into the library's media folder and added through TrackCOM; CommoniTunes then finds it in
    /// the library's apps playlist, which is how the job tells an app already there.
    /// </summary>
    [Collection("iTunesAnalyze.Environment")]
    public class AppsLibraryTests : IClassFixture<AppsDeviceFixture>
    {
        private readonly AppsDeviceFixture _device;

        public AppsLibraryTests(AppsDeviceFixture device)
        {
            _device = device;
        }

        [Fact]
        public void AppAddedToTheMediaLibraryIsFoundThere()
        {
            string music = _device.NewFolder("music_" + Guid.NewGuid().ToString("N"));
            string[] names = { "XDG_MUSIC_DIR", "XDG_CONFIG_HOME", "MEDIA_APP_STANDIN_ROOT" };
            string[] old = names.Select(Environment.GetEnvironmentVariable).ToArray();
            try
            {
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", music);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(music, "no-config"));
                Environment.SetEnvironmentVariable("MEDIA_APP_STANDIN_ROOT", Path.Combine(music, "iTunes"));
                IPod pod = _device.Pod;
                AppManager appManager = pod.AppObject;
                ApplicationEntry app = appManager.LoadDeviceApps(false).Single(a => a.AppKey == AppsDeviceFixture.AppKey);
                // Mono cannot create the media app by its class id: TrackCOM is handed the stand-in app.
                TrackCOM trackCOM = (TrackCOM)FormatterServices.GetUninitializedObject(typeof(TrackCOM));
                trackCOM.itApp = new iTunesLib.iTunesAppClass();
                trackCOM.InitiTunesInstence();
                CommoniTunes common = CommoniTunes.getInstence();
                common.LoadiTunesLib(true);
                Assert.False(common.IsiTunesLibraryAppExist(app.AppKey, ServerDataClasses.dataclass.MobileApplication));

                // ApplicationViewModel.ExportToItunes (full archive)
                string exportFolderPath = Path.Combine(ToolsHelperView.ExportDefaultiTunesPath(), "Mobile Applications");
                Directory.CreateDirectory(exportFolderPath);
                Assert.True(trackCOM.SetiTunesWindowMinmized());
                appManager.CompressSingleApp(app, ArchiveTypeEnum.Full);
                string compressedFilePath = "/ApplicationArchives/" + app.AppKey + ".zip";
                Assert.True(pod.FileSystem.FileExists(compressedFilePath));
                string destFilePath = Path.Combine(exportFolderPath, DirectoryNameValidater.CorrectFileName(app.AppName + "-" + app.Version + "-full") + ".ipa");
                pod.FileSystem.CopyFileFromDevice(compressedFilePath, destFilePath);
                Assert.True(trackCOM.AddFileToiTunesLib(destFilePath));
                appManager.RemoveAppArchive(app.AppKey);

                // the media-library tab reloads the library (iTunesLibraryViewModel)
                common.LoadiTunesLib(true);
                Assert.True(common.IsiTunesLibraryAppExist(app.AppKey, ServerDataClasses.dataclass.MobileApplication));
                Assert.False(common.IsiTunesLibraryAppExist("com.example.other", ServerDataClasses.dataclass.MobileApplication));
            }
            finally
            {
                for (int i = 0; i < names.Length; i++)
                {
                    Environment.SetEnvironmentVariable(names[i], old[i]);
                }
            }
        }
    }
}
