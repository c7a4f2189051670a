using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CalrivioPodLib;
using CalrivioPodLib.Applications;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Entity;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Transfer.ResultData;
using IPhoneConnector;
using ToolsHelper.Tool;
using TransferUI.Model;
using Xunit;

namespace Tests.TransferUI.Apps
{
    /// <summary>A stand-in device folder holding one app (Applications/&lt;id&gt;/ and Records/apps.xml).</summary>
    public class AppsDeviceFixture : IDisposable
    {
        public const string Serial = "APPS-1";
        public const string AppKey = "com.example.notes";

        private readonly string _oldRoot;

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

        public void Dispose()
        {
            CIPodManager.getInstence().DestoryCIPodByKey(Serial);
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
    /// The jobs of the file system, app and settings pages through the calls their view models make
    /// (SystemViewModel: IPhone / IPhoneFile / DeviceFileSystem; ApplicationViewModel: AppManager; SettingViewModel: SettingModel).
    /// </summary>
    [Collection("DeviceStandIn")]
    public class AppsFileSystemTests : IClassFixture<AppsDeviceFixture>
    {
        private readonly AppsDeviceFixture _device;

        public AppsFileSystemTests(AppsDeviceFixture device)
        {
            _device = device;
        }

        private DeviceFileSystem FileSystem
        {
            get { return _device.Pod.FileSystem; }
        }

        private IPhone Phone
        {
            get { return (IPhone)FileSystem.GetProvider(); }
        }

        // SystemViewModel.CopyItemToDevice: files through IPhoneFile (Write), folders through IPhone.CreateDirectory.
        private string Import(string localPath, string deviceFolder)
        {
            string target = (deviceFolder.TrimEnd('/') + "/" + Path.GetFileName(localPath));
            if (File.Exists(localPath))
            {
                using (IPhoneFile file = new IPhoneFile(Phone, target, OpenMode.Write))
                {
                    byte[] bytes = File.ReadAllBytes(localPath);
                    file.Write(bytes, 0, bytes.Length);
                }
            }
            else if (Directory.Exists(localPath))
            {
                Phone.CreateDirectory(target);
                foreach (string entry in Directory.GetFiles(localPath).Concat(Directory.GetDirectories(localPath)))
                {
                    Import(entry, target);
                }
            }
            else
            {
                return "";
            }
            return target;
        }

        // SystemViewModel.ExportModel: GetAllFolders / GetAllFiles, files read through IPhoneFile.
        private void Export(string devicePath, string localFolder)
        {
            string folder = Path.Combine(localFolder, DirectoryNameValidater.CorrectFileName(Path.GetFileName(devicePath)));
            Directory.CreateDirectory(folder);
            foreach (FileInfoEntity file in FileSystem.GetAllFiles(devicePath))
            {
                using (IPhoneFile source = new IPhoneFile(Phone, file.FilePath, OpenMode.Read))
                using (FileStream dest = File.Create(Path.Combine(folder, file.FileName)))
                {
                    Assert.Equal(0, source._openState);
                    source.CopyTo(dest);
                }
            }
            foreach (FileInfoEntity sub in FileSystem.GetAllFolders(devicePath))
            {
                Export(sub.FilePath, folder);
            }
        }

        private static Dictionary<string, string> Snapshot(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .ToDictionary(f => f.Substring(folder.Length).Replace('\\', '/'), File.ReadAllText);
        }

        [Fact]
        public void FolderTreeImportedToUserStorageExportsBackTheSameFiles()
        {
            string pc = _device.NewFolder("tree_src");
            string tree = Path.Combine(pc, "Projects");
            Directory.CreateDirectory(Path.Combine(tree, "docs", "deep"));
            File.WriteAllText(Path.Combine(tree, "readme.txt"), "top");
            File.WriteAllText(Path.Combine(tree, "docs", "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(tree, "docs", "deep", "b.bin"), "beta");

            string target = Import(tree, "/UserStorage");

            Assert.True(Phone.ItemExists(target));
            Assert.True(File.Exists(Path.Combine(_device.DeviceFolder, "UserStorage", "Projects", "docs", "deep", "b.bin")));
            string back = _device.NewFolder("tree_back");
            Export(target, back);
            Assert.Equal(Snapshot(tree), Snapshot(Path.Combine(back, "Projects")));
        }

        [Fact]
        public void RenameThenDeleteChangeTheDeviceFolder()
        {
            string pc = _device.NewFolder("rename_src");
            File.WriteAllText(Path.Combine(pc, "old.txt"), "x");
            string target = Import(Path.Combine(pc, "old.txt"), "/UserStorage");

            // SystemViewModel.Rename / CreateFolderData / Delete
            Assert.True(FileSystem.Rename(target, "/UserStorage/new.txt"));
            Assert.False(Phone.ItemExists(target));
            Assert.True(Phone.ItemExists("/UserStorage/new.txt"));
            Assert.True(FileSystem.CreateDirectory("/UserStorage/Made"));
            FileSystem.DeleteItem("/UserStorage/new.txt");
            FileSystem.DeleteItem("/UserStorage/Made");
            Assert.False(FileSystem.FileExists("/UserStorage/new.txt"));
            Assert.False(FileSystem.DirectoryExists("/UserStorage/Made"));
            Assert.False(File.Exists(Path.Combine(_device.DeviceFolder, "UserStorage", "new.txt")));
        }

        [Fact]
        public void AppBackedUpToPcFolderHoldsItsFiles()
        {
            // ApplicationViewModel: list through AppManager, CompressSingleApp, copy the archive, remove it
            AppManager appManager = new AppManager(_device.Pod);
            ApplicationEntry app = appManager.LoadDeviceApps(false).Single(a => a.AppKey == AppsDeviceFixture.AppKey);
            appManager.CompressSingleApp(app, ArchiveTypeEnum.Full);
            string archive = "/ApplicationArchives/" + app.AppKey + ".zip";
            Assert.True(FileSystem.FileExists(archive));

            string pc = _device.NewFolder("app_backup");
            string dest = Path.Combine(pc, DirectoryNameValidater.CorrectFileName(app.AppName + "-" + app.Version + "-full") + ".ipa");
            FileSystem.CopyFileFromDevice(archive, dest);
            appManager.RemoveAppArchive(app.AppKey);

            Assert.False(FileSystem.FileExists(archive));
            // a zip keeps its entry names in plain text
            string content = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(dest));
            Assert.StartsWith("PK", content);
            Assert.Contains("Documents/note1.txt", content.Replace('\\', '/'));
            Assert.DoesNotContain(":", Path.GetFileName(dest));
        }

        [Fact]
        public void SettingsSavedAreReadBack()
        {
            SettingModel setting = SettingModel.GetInstance();
            bool oldFlag = setting.IsExportAppOnlyToPC;
            string oldFormat = setting.ContactFormat;
            try
            {
                // SettingViewModel.SaveSettingMethod, then ShowSettingData on the next open
                setting.IsExportAppOnlyToPC = !oldFlag;
                setting.ContactFormat = ".vcf";
                setting.SaveSettings();
                setting.IsExportAppOnlyToPC = oldFlag;
                setting.ContactFormat = ".csv";

                setting.GetUserSettings();

                Assert.Equal(!oldFlag, setting.IsExportAppOnlyToPC);
                Assert.Equal(".vcf", setting.ContactFormat);
            }
            finally
            {
                setting.IsExportAppOnlyToPC = oldFlag;
                setting.ContactFormat = oldFormat;
                setting.SaveSettings();
            }
        }
    }
}
