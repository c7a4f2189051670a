using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using Tests.ToolsHelper;
using ToolsHelper.RegisterInfo;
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

        private List<DeviceCommand> Menu(string serial)
        {
            return Menu(_devices, serial);
        }

        internal static List<DeviceCommand> Menu(DeviceFamilyFixture devices, string serial)
        {
            IPod ipod = devices.Get(serial);
            Assert.NotNull(ipod);
            return new DeviceCommandManager().GetDeviceCommands(ipod);
        }

        private static List<MenuItemCategory> Categories(List<DeviceCommand> menu)
        {
            return menu.Select(c => c.Category).ToList();
        }

        internal static string Names(IEnumerable<DeviceCommand> commands)
        {
            return string.Join(",", commands.Select(c => c.Category.ToString()));
        }

        [Fact]
        public void IPhoneMenu_HoldsEveryPageInItsFolders()
        {
            List<DeviceCommand> menu = Menu("DCM-IPHONE");

            Assert.Equal("Audio,Videos,Photos,FileSystemFolder,Tools,Safari", Names(menu.Where(c => c.ItemType == MenuItemType.folder)));
            Assert.Equal("Music,Playlists,RingTones,AudioBooks,Podcasts,iTunesU,VoiceMemos", Names(menu.Where(c => c.ParentCategory == MenuItemCategory.Audio)));
            Assert.Equal("Apps,iBooks,Contacts,Message,Notes,Calendar,VoiceMail,Backups,iCloud",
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
            List<MenuItemCategory> categories = Categories(Menu(serial));

            Assert.Contains(MenuItemCategory.CameraRoll, categories);
            Assert.Contains(MenuItemCategory.Contacts, categories);
            Assert.DoesNotContain(MenuItemCategory.RingTones, categories);
            Assert.DoesNotContain(MenuItemCategory.VoiceMail, categories);
        }

        [Fact]
        public void JailbrokenDevice_OffersItsWholeFileSystem()
        {
            List<DeviceCommand> menu = Menu("DCM-IPHONE-JB");

            DeviceCommand jailbreak = menu.Single(c => c.Category == MenuItemCategory.JailbreakSystem);
            Assert.Equal(MenuItemCategory.FileSystemFolder, jailbreak.ParentCategory);
        }

        [Theory]
        [InlineData("DCM-CLASSIC", "Music,Playlists,AudioBooks,Podcasts,iTunesU,Movies,TVShows,MusicVideos,HomeVideo,UserStorage")]
        [InlineData("DCM-NANO", "Music,Playlists,AudioBooks,Podcasts,iTunesU,Movies,TVShows,MusicVideos,HomeVideo,UserStorage")]
        [InlineData("DCM-SHUFFLE", "Music,Playlists,AudioBooks,UserStorage")]
        public void Players_GetAFlatListOfTheirMediaKinds(string serial, string expected)
        {
            List<DeviceCommand> menu = Menu(serial);

            Assert.Equal(expected, Names(menu));
            Assert.All(menu, c => Assert.Equal(MenuItemType.item, c.ItemType));
            Assert.All(menu, c => Assert.Equal(MenuItemCategory.Other, c.ParentCategory));
        }

        [Fact]
        public void Loader_FindsTheSafariEntryItEnablesWithTheBookmarksPage()
        {
            foreach (string serial in new[] { "DCM-IPHONE", "DCM-IPAD", "DCM-TOUCH", "DCM-CLASSIC" })
            {
                List<DeviceCommand> menu = Menu(serial);

                // DeviceManageViewModel's loader builds the bookmarks page when the menu holds
                // Bookmarks, then enables the Safari entry it finds there without a null check.
                if (menu.Find(m => m.Category == MenuItemCategory.Bookmarks) != null)
                {
                    DeviceCommand safari = menu.Find(m => m.Category == MenuItemCategory.Safari);
                    Assert.True(safari != null, serial + " has bookmarks but no Safari entry");
                    // The page switch opens no page for Safari: it is the folder of the browser pages.
                    Assert.Equal(MenuItemType.folder, safari.ItemType);
                    Assert.Equal("Bookmarks,SafariHistory", Names(menu.Where(c => c.ParentCategory == MenuItemCategory.Safari)));
                }
            }
        }

        [Fact]
        public void EnglishTexts_NameEveryEntryOfTheDeviceMenus()
        {
            Dictionary<string, string> english = ShippedResourcesTests.ReadDictionary("Language", "English", "en-US.Resource.xaml");

            foreach (string serial in new[] { "DCM-IPHONE-JB", "DCM-IPAD", "DCM-CLASSIC" })
            {
                foreach (DeviceCommand command in Menu(serial))
                {
                    Assert.True(english.ContainsKey(command.ResourceName), command.Category + " has no text");
                }
            }
        }
    }

    /// <summary>
    /// The device menu under each edition: SoftwareInfo's state is static, so this runs with the
    /// other edition tests.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class DeviceMenuEditionTests : IClassFixture<DeviceFamilyFixture>
    {
        private readonly DeviceFamilyFixture _devices;

        public DeviceMenuEditionTests(DeviceFamilyFixture devices)
        {
            _devices = devices;
        }

        [Theory]
        [InlineData("DCM-IPHONE-JB")]
        [InlineData("DCM-CLASSIC")]
        public void FreeAndPaidEditions_GetTheSameMenu(string serial)
        {
            SoftwareInfoTests.StartAs("PodTrans", false);
            Assert.True(SoftwareInfo.IsFreeProgram());
            string free = DeviceCommandManagerTests.Names(DeviceCommandManagerTests.Menu(_devices, serial));
            SoftwareInfoTests.StartAs("PodTransPro", true);
            string paid = DeviceCommandManagerTests.Names(DeviceCommandManagerTests.Menu(_devices, serial));

            Assert.Equal(paid, free);
        }
    }
}
