using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.ConfigerPlists;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Application;
using CalrivioPodLib.Transfer.MultipleTypeTrans;
using IPhoneConnector;
using ToolsHelper.Tool;
using TransferUI.Model;
using TransferUI.Transfer.PrepareData;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI.Apps
{
    /// <summary>A stand-in device folder holding one app (Applications/&lt;id&gt;/ and Records/apps.xml).</summary>
    public class AppsDeviceFixture : IDisposable
    {
        public const string Serial = "APPS-1";
        public const string AppKey = "com.example.notes";

        private readonly string _oldRoot;
        private readonly List<string> _added = new List<string>();

        public AppsDeviceFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "apps_devices_" + Guid.NewGuid().ToString("N"));
            DeviceFolder = Path.Combine(Root, Serial);
            Directory.CreateDirectory(Path.Combine(DeviceFolder, "Records"));
            File.WriteAllText(Path.Combine(DeviceFolder, "device.xml"),
                "<device><name>" + Serial + "</name><serial>" + Serial + "</serial><model>iPhone</model><version>9.3.2</version>" +
                "<capacity>17179869184</capacity><free>8589934592</free><jailbroken>false</jailbroken></device>");
            string app = Path.Combine(DeviceFolder, "Applications", AppKey);
            Directory.CreateDirectory(Path.Combine(app, "Documents"));
            File.WriteAllText(Path.Combine(app, "Notes"), "binary");
            File.WriteAllText(Path.Combine(app, "Documents", "note1.txt"), "first note");
            using (FileStream stream = File.Create(Path.Combine(DeviceFolder, "Records", "apps.xml")))
            {
                new XmlSerializer(typeof(List<ApplicationEntry>)).Serialize(stream,
                    new List<ApplicationEntry> { new ApplicationEntry { AppKey = AppKey, AppName = "Notes: Pro", Version = "1.2" } });
            }
            _oldRoot = Environment.GetEnvironmentVariable("DEVICE_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", Root);
            CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.SerialNumber);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end && Pod == null)
            {
                Thread.Sleep(50);
            }
        }

        public string Root { get; private set; }

        public string DeviceFolder { get; private set; }

        public IPod Pod
        {
            get { return CIPodManager.getInstence().GetCIPodByKey(Serial); }
        }

        public string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Lays out and connects one more device folder (with no app).</summary>
        public IPod AddDevice(string serial)
        {
            string folder = NewFolder(serial);
            _added.Add(serial);
            File.WriteAllText(Path.Combine(folder, "device.xml"), "<device><name>" + serial + "</name><serial>" + serial + "</serial><model>iPhone</model>" +
                "<version>9.3.2</version><capacity>17179869184</capacity><free>8589934592</free></device>");
            CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.SerialNumber);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end && CIPodManager.getInstence().GetCIPodByKey(serial) == null)
            {
                Thread.Sleep(50);
            }
            return CIPodManager.getInstence().GetCIPodByKey(serial);
        }

        public void Dispose()
        {
            CIPodManager.getInstence().DestoryCIPodByKey(Serial);
            _added.ForEach(CIPodManager.getInstence().DestoryCIPodByKey);
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _oldRoot);
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The jobs of the apps and settings pages through the code their view models call: the app list and archive
    /// (AppManager) with the backup's file name (ApplicationViewModel), PrepareImport and the install
    /// (ImportViewModel), SettingModel (SettingViewModel). The file system, app documents and crash logs pages have
    /// no TransferUI code below SystemViewModel, which cannot load without WPF.
    /// </summary>
    [Collection("DeviceStandIn")]
    public class AppsFileSystemTests : IClassFixture<AppsDeviceFixture>
    {
        private readonly AppsDeviceFixture _device;

        public AppsFileSystemTests(AppsDeviceFixture device)
        {
            _device = device;
        }

        [Fact]
        public void AppBackedUpToPcAndDeletedIsInstalledBackFromThatFile()
        {
            IPod pod = _device.Pod;
            AppManager appManager = pod.AppObject;
            ApplicationEntry app = appManager.LoadDeviceApps(false).Single(a => a.AppKey == AppsDeviceFixture.AppKey);

            // ApplicationViewModel.DoTransfer (full archive), then OnDeleteApplication
            appManager.CompressSingleApp(app, ArchiveTypeEnum.Full);
            string pc = _device.NewFolder("app_backup");
            string ipa = Path.Combine(pc, DirectoryNameValidater.CorrectFileName(app.AppName + "-" + app.Version + "-full") + ".ipa");
            pod.FileSystem.CopyFileFromDevice("/ApplicationArchives/" + app.AppKey + ".zip", ipa);
            appManager.RemoveAppArchive(app.AppKey);
            Assert.DoesNotContain(":", Path.GetFileName(ipa));
            appManager.RemoveApplication(app.AppKey, app.AppName, false);
            Assert.DoesNotContain(appManager.ParseAppList(), a => a.AppKey == app.AppKey);

            // The .ipa chosen on the apps page goes through ImportViewModel's PrepareImport
            // (the page's filter, ToolsHelperView.GetMediaFilter, needs the edition started: not here)
            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            prepare.InitPrepareData(pod, ToolsHelperView.ConvertNodesEnumByName(MenuItemCategory.Apps));
            prepare.PrepareImportTracks(new[] { ipa });
            List<AppModel> apps = new List<AppModel>(prepare.TransApps);
            Assert.Equal(new[] { ipa }, apps.Select(a => a.FilePath).ToArray());

            // ImportViewModel.TransferApps
            ArchiveTypeEnum type = SettingModel.GetInstance().IsExportAppOnlyToOtherDevice ? ArchiveTypeEnum.Plain : ArchiveTypeEnum.Encryption;
            Assert.True(appManager.InstallApplication(type, apps[0], true));
            Assert.Equal("Notes: Pro", appManager.ParseAppList().Single(a => a.AppKey == app.AppKey).AppName);
            Assert.Equal("first note", File.ReadAllText(Path.Combine(_device.DeviceFolder, "Applications", app.AppKey, "Documents", "note1.txt")));
        }

        [Fact]
        public void AppCopiedToAnotherDeviceIsCountedAsMadeThere()
        {
            IPod target = _device.AddDevice("APPS-TARGET");
            ApplicationEntry app = _device.Pod.AppObject.LoadDeviceApps(false).Single(a => a.AppKey == AppsDeviceFixture.AppKey);
            // As ToDeviceViewModel queues the apps chosen for another device; its TrackCreateCompletedEvent
            // handler takes one free item of the trial for each item made on the target.
            Dictionary<MultipleTransType, TransInfo> items = new Dictionary<MultipleTransType, TransInfo>();
            items.Add(MultipleTransType.APPLICATIONS, new TransInfo { Applist = new List<ApplicationEntry> { app }, AppArchiveType = new AppConfigPlist(target).AppExportToDeviceType });
            MultipelProgress progress = new MultipelProgress(AppsDeviceFixture.Serial, target.DeviceInfo.SerialNumber, items);
            List<object> created = new List<object>();
            ManualResetEvent completed = new ManualResetEvent(false);
            progress.TrackCreateCompletedEvent += track => created.Add(track);
            progress.FileProgressCompleteEvent += (messID, parms) => completed.Set();

            progress.startProgress();

            Assert.True(completed.WaitOne(20000));
            Assert.Same(app, created.Single());
            Assert.Contains(target.AppObject.ParseAppList(), a => a.AppKey == app.AppKey);
        }

        [Fact]
        public void SettingsSavedAreReadBack()
        {
            SettingModel setting = SettingModel.GetInstance();
            bool oldFlag = setting.IsExportAppOnlyToPC;
            string oldFormat = setting.ContactFormat;
            string oldPhotos = setting.BackupPhotoDefaultFolder;
            try
            {
                // SettingViewModel.SaveSettingMethod, then ShowSettingData on the next open
                setting.IsExportAppOnlyToPC = !oldFlag;
                setting.ContactFormat = ".vcf";
                setting.BackupPhotoDefaultFolder = _device.Root;
                setting.SaveSettings();
                setting.IsExportAppOnlyToPC = oldFlag;
                setting.ContactFormat = ".csv";
                setting.BackupPhotoDefaultFolder = "";

                setting.GetUserSettings();

                Assert.Equal(!oldFlag, setting.IsExportAppOnlyToPC);
                Assert.Equal(".vcf", setting.ContactFormat);
                Assert.Equal(_device.Root, setting.BackupPhotoDefaultFolder);
            }
            finally
            {
                setting.IsExportAppOnlyToPC = oldFlag;
                setting.ContactFormat = oldFormat;
                setting.BackupPhotoDefaultFolder = oldPhotos;
                setting.SaveSettings();
            }
        }
    }
}
