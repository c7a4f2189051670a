using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using TransferUI.Model;
using TransferUI.PageManage;
using Xunit;

namespace Tests.TransferUI
{
    /// <summary>
    /// One stand-in device folder per family, connected once through the device library stand-in.
    /// </summary>
    public class DeviceFamilyFixture : IDisposable
    {
        private readonly string _root;
        private readonly string _oldRoot;

        public DeviceFamilyFixture()
        {
            _root = Path.Combine(Path.GetTempPath(), "dcm_devices_" + Guid.NewGuid().ToString("N"));
            AddDevice("DCM-IPHONE", "iPhone", false);
            AddDevice("DCM-IPHONE-JB", "iPhone", true);
            AddDevice("DCM-IPAD", "iPad", false);
            AddDevice("DCM-TOUCH", "iPod_touch", false);
            AddDevice("DCM-CLASSIC", "iPod_classic", false);
            AddDevice("DCM-NANO", "iPod_nano", false);
            AddDevice("DCM-SHUFFLE", "iPod_shuffle", false);
            _oldRoot = Environment.GetEnvironmentVariable("DEVICE_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _root);
            CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.SerialNumber);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end && Directory.GetDirectories(_root).Any(d => Get(Path.GetFileName(d)) == null))
            {
                Thread.Sleep(50);
            }
        }

        private void AddDevice(string serial, string model, bool jailbroken)
        {
            string folder = Path.Combine(_root, serial);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "device.xml"),
                "<device><name>" + serial + "</name><serial>" + serial + "</serial><model>" + model +
                "</model><version>9.3.2</version><capacity>17179869184</capacity><free>8589934592</free><jailbroken>" +
                (jailbroken ? "true" : "false") + "</jailbroken></device>");
        }

        public IPod Get(string serial)
        {
            return CIPodManager.getInstence().GetCIPodByKey(serial);
        }

        public void Dispose()
        {
            foreach (string folder in Directory.GetDirectories(_root))
            {
                CIPodManager.getInstence().DestoryCIPodByKey(Path.GetFileName(folder));
            }
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _oldRoot);
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [Collection("DeviceStandIn")]
    public class DeviceCommandManagerTests : IClassFixture<DeviceFamilyFixture>
    {
        private readonly DeviceFamilyFixture _devices;

        public DeviceCommandManagerTests(DeviceFamilyFixture devices)
        {
            _devices = devices;
        }

        private List<DeviceCommand> Menu(string serial, bool isFreeProgram)
        {
            IPod ipod = _devices.Get(serial);
            Assert.NotNull(ipod);
            return new DeviceCommandManager().GetDeviceCommands(ipod, isFreeProgram);
        }

        private static List<MenuItemCategory> Categories(List<DeviceCommand> menu)
        {
            return menu.Select(c => c.Category).ToList();
        }

        private static string Names(IEnumerable<DeviceCommand> commands)
        {
            return string.Join(",", commands.Select(c => c.Category.ToString()));
        }

        [Fact]
        public void IPhoneMenu_HoldsEveryPageInItsFolders()
        {
            List<DeviceCommand> menu = Menu("DCM-IPHONE", false);

            Assert.Equal("Audio,Videos,Photos,FileSystemFolder,Tools", Names(menu.Where(c => c.ItemType == MenuItemType.folder)));
            Assert.Equal("Music,Playlists,RingTones,AudioBooks,Podcasts,iTunesU,VoiceMemos", Names(menu.Where(c => c.ParentCategory == MenuItemCategory.Audio)));
            Assert.Equal("Apps,iBooks,Contacts,Message,Notes,Calendar,Bookmarks,SafariHistory,VoiceMail,Backups,iCloud",
                Names(menu.Where(c => c.ItemType == MenuItemType.item && c.ParentCategory == MenuItemCategory.Other)));
            // Every entry sits in a folder of the same menu or in the rows, and no page is listed twice.
            List<MenuItemCategory> folders = menu.Where(c => c.ItemType == MenuItemType.folder).Select(c => c.Category).ToList();
            Assert.All(menu.Where(c => c.ItemType == MenuItemType.item), c => Assert.True(c.ParentCategory == MenuItemCategory.Other || folders.Contains(c.ParentCategory)));
            Assert.Equal(menu.Count, Categories(menu).Distinct().Count());
            Assert.DoesNotContain(MenuItemCategory.JailbreakSystem, Categories(menu));
        }

        [Theory]
        [InlineData("DCM-IPAD")]
        [InlineData("DCM-TOUCH")]
        public void OtherIosDevices_HaveNoRingtonesOrVoicemail(string serial)
        {
            List<MenuItemCategory> categories = Categories(Menu(serial, false));

            Assert.Contains(MenuItemCategory.CameraRoll, categories);
            Assert.Contains(MenuItemCategory.Contacts, categories);
            Assert.DoesNotContain(MenuItemCategory.RingTones, categories);
            Assert.DoesNotContain(MenuItemCategory.VoiceMail, categories);
        }

        [Fact]
        public void JailbrokenDevice_OffersItsWholeFileSystem()
        {
            List<DeviceCommand> menu = Menu("DCM-IPHONE-JB", false);

            DeviceCommand jailbreak = menu.Single(c => c.Category == MenuItemCategory.JailbreakSystem);
            Assert.Equal(MenuItemCategory.FileSystemFolder, jailbreak.ParentCategory);
        }

        [Theory]
        [InlineData("DCM-CLASSIC", "Music,Playlists,AudioBooks,Podcasts,iTunesU,Movies,TVShows,MusicVideos,HomeVideo,UserStorage")]
        [InlineData("DCM-NANO", "Music,Playlists,AudioBooks,Podcasts,iTunesU,Movies,TVShows,MusicVideos,HomeVideo,UserStorage")]
        [InlineData("DCM-SHUFFLE", "Music,Playlists,AudioBooks,UserStorage")]
        public void Players_GetAFlatListOfTheirMediaKinds(string serial, string expected)
        {
            List<DeviceCommand> menu = Menu(serial, false);

            Assert.Equal(expected, Names(menu));
            Assert.All(menu, c => Assert.Equal(MenuItemType.item, c.ItemType));
            Assert.All(menu, c => Assert.Equal(MenuItemCategory.Other, c.ParentCategory));
        }

        [Theory]
        [InlineData("DCM-IPHONE-JB")]
        [InlineData("DCM-CLASSIC")]
        public void FreeProgram_HidesFileSystemAndTools(string serial)
        {
            List<DeviceCommand> full = Menu(serial, false);
            List<DeviceCommand> free = Menu(serial, true);

            List<MenuItemCategory> paidOnly = new List<MenuItemCategory> { MenuItemCategory.FileSystemFolder, MenuItemCategory.System, MenuItemCategory.JailbreakSystem, MenuItemCategory.UserStorage, MenuItemCategory.Tools, MenuItemCategory.Reboot, MenuItemCategory.ShutDown, MenuItemCategory.CrashLogs };
            Assert.Equal(Names(full.Where(c => !paidOnly.Contains(c.Category))), Names(free));
            Assert.Contains(MenuItemCategory.UserStorage, Categories(full));
        }

        [Fact]
        public void EnglishTexts_NameEveryEntryOfTheDeviceMenus()
        {
            Dictionary<string, string> english = ShippedResourcesTests.ReadDictionary("Language", "English", "en-US.Resource.xaml");

            foreach (string serial in new[] { "DCM-IPHONE-JB", "DCM-IPAD", "DCM-CLASSIC" })
            {
                foreach (DeviceCommand command in Menu(serial, false))
                {
                    Assert.True(english.ContainsKey(command.ResourceName), command.Category + " has no text");
                }
            }
        }
    }
}
