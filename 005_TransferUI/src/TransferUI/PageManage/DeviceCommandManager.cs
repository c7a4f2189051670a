using System.Collections.Generic;
using CalrivioPodLib;
using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.PageManage
{
    /// <summary>
    /// Builds the menu of categories a connected device offers on its device page. iOS devices get
    /// the Audio, Videos, Photos, file system, tools and Safari folders with their entries and the
    /// information entries beside them; the other players get a flat list of their media kinds.
    /// What a device cannot hold (video, ringtones, podcasts, books, voicemail, a jailbroken file
    /// system) is left out. The menu is the same for every edition.
    /// </summary>
    public class DeviceCommandManager
    {
        /// <summary>
        /// Entries that work without the loaded device data; the others are enabled by the device
        /// page's loader once their data has arrived.
        /// </summary>
        private static readonly List<MenuItemCategory> EnabledBeforeLoad = new List<MenuItemCategory>()
        {
            MenuItemCategory.Message, MenuItemCategory.System, MenuItemCategory.iCloud, MenuItemCategory.Backups,
            MenuItemCategory.FileSystemFolder, MenuItemCategory.SafariHistory, MenuItemCategory.UserStorage,
            MenuItemCategory.Tools, MenuItemCategory.Reboot, MenuItemCategory.ShutDown, MenuItemCategory.CrashLogs
        };

        /// <summary>
        /// The device's menu as the device page shows it, named in the current language.
        /// </summary>
        public List<MenuItemModel> CreateMenuItems(IPod ipod)
        {
            List<MenuItemModel> menuItems = new List<MenuItemModel>();
            if (ipod == null)
            {
                return menuItems;
            }
            foreach (DeviceCommand command in GetDeviceCommands(ipod))
            {
                MenuItemModel item = new MenuItemModel();
                item.SerialNo = ipod.DeviceInfo.SerialNumber;
                item.ItemCategory = command.Category;
                item.ParentItemCategory = command.ParentCategory;
                item.ItemType = command.ItemType;
                item.ResourceName = command.ResourceName;
                item.MenuItemName = LanguageResManager.GetResourceValue(command.ResourceName);
                item.ImagePath = command.ImagePath;
                item.IsPhotos = command.ParentCategory == MenuItemCategory.Photos;
                item.IsBtnEnabled = EnabledBeforeLoad.Contains(command.Category);
                menuItems.Add(item);
            }
            return menuItems;
        }

        /// <summary>
        /// The commands of the device's menu, folders before the entries they hold.
        /// </summary>
        public List<DeviceCommand> GetDeviceCommands(IPod ipod)
        {
            List<DeviceCommand> commands = new List<DeviceCommand>();
            IPodDeviceInfo info = ipod.DeviceInfo;
            if (info.IsIosDevice)
            {
                AddFolder(commands, MenuItemCategory.Audio, "MenuItem_id_28");
                AddItem(commands, MenuItemCategory.Music, MenuItemCategory.Audio, "MenuItem_id_1");
                AddItem(commands, MenuItemCategory.Playlists, MenuItemCategory.Audio, "MenuItem_id_4");
                if (info.IsSupportRingtone)
                {
                    AddItem(commands, MenuItemCategory.RingTones, MenuItemCategory.Audio, "MenuItem_id_2");
                }
                AddItem(commands, MenuItemCategory.AudioBooks, MenuItemCategory.Audio, "MenuItem_id_3");
                if (info.IsSupportiPodcast)
                {
                    AddItem(commands, MenuItemCategory.Podcasts, MenuItemCategory.Audio, "MenuItem_id_15");
                }
                if (info.IsSupportiTunesU)
                {
                    AddItem(commands, MenuItemCategory.iTunesU, MenuItemCategory.Audio, "MenuItem_id_16");
                }
                AddItem(commands, MenuItemCategory.VoiceMemos, MenuItemCategory.Audio, "MenuItem_id_5");

                if (info.IsSupportVideo)
                {
                    AddFolder(commands, MenuItemCategory.Videos, "MenuItem_id_29");
                    AddVideoItems(commands, MenuItemCategory.Videos);
                }

                AddFolder(commands, MenuItemCategory.Photos, "MenuItem_id_9");
                AddItem(commands, MenuItemCategory.CameraRoll, MenuItemCategory.Photos, "MenuItem_id_10");
                AddItem(commands, MenuItemCategory.PhotoStream, MenuItemCategory.Photos, "MenuItem_id_11");
                AddItem(commands, MenuItemCategory.PhotoLibrary, MenuItemCategory.Photos, "MenuItem_id_12");
                AddItem(commands, MenuItemCategory.PhotoVideo, MenuItemCategory.Photos, "MenuItem_id_24");
                AddItem(commands, MenuItemCategory.PhotoShare, MenuItemCategory.Photos, "MenuItem_id_25");
                AddItem(commands, MenuItemCategory.MyAlbums, MenuItemCategory.Photos, "MenuItem_id_26");
                AddItem(commands, MenuItemCategory.PhotoBursts, MenuItemCategory.Photos, "MenuItem_id_47");
                AddItem(commands, MenuItemCategory.PhotoTimeLapse, MenuItemCategory.Photos, "MenuItem_id_48");
                AddItem(commands, MenuItemCategory.Panoramas, MenuItemCategory.Photos, "MenuItem_id_49");
                AddItem(commands, MenuItemCategory.SlowMovie, MenuItemCategory.Photos, "MenuItem_id_50");

                AddFolder(commands, MenuItemCategory.FileSystemFolder, "MenuItem_id_38");
                AddItem(commands, MenuItemCategory.System, MenuItemCategory.FileSystemFolder, "MenuItem_id_39");
                if (ipod.IsJailbreaked)
                {
                    AddItem(commands, MenuItemCategory.JailbreakSystem, MenuItemCategory.FileSystemFolder, "MenuItem_id_40");
                }
                AddItem(commands, MenuItemCategory.UserStorage, MenuItemCategory.FileSystemFolder, "MenuItem_id_41");

                AddFolder(commands, MenuItemCategory.Tools, "MenuItem_id_42");
                AddItem(commands, MenuItemCategory.Reboot, MenuItemCategory.Tools, "MenuItem_id_43");
                AddItem(commands, MenuItemCategory.ShutDown, MenuItemCategory.Tools, "MenuItem_id_44");
                AddItem(commands, MenuItemCategory.CrashLogs, MenuItemCategory.Tools, "MenuItem_id_45");

                AddItem(commands, MenuItemCategory.Apps, MenuItemCategory.Other, "MenuItem_id_14");
                if (info.IsSupportIBook)
                {
                    AddItem(commands, MenuItemCategory.iBooks, MenuItemCategory.Other, "MenuItem_id_13");
                }
                AddItem(commands, MenuItemCategory.Contacts, MenuItemCategory.Other, "MenuItem_id_20");
                AddItem(commands, MenuItemCategory.Message, MenuItemCategory.Other, "MenuItem_id_19");
                AddItem(commands, MenuItemCategory.Notes, MenuItemCategory.Other, "MenuItem_id_17");
                AddItem(commands, MenuItemCategory.Calendar, MenuItemCategory.Other, "MenuItem_id_22");
                // The loader enables the Safari folder once the bookmarks page is built.
                AddFolder(commands, MenuItemCategory.Safari, "MenuItem_id_23");
                AddItem(commands, MenuItemCategory.Bookmarks, MenuItemCategory.Safari, "MenuItem_id_21");
                AddItem(commands, MenuItemCategory.SafariHistory, MenuItemCategory.Safari, "MenuItem_id_37");
                if (info.Family == IPodFamily.iPhone)
                {
                    AddItem(commands, MenuItemCategory.VoiceMail, MenuItemCategory.Other, "MenuItem_id_27");
                }
                AddItem(commands, MenuItemCategory.Backups, MenuItemCategory.Other, "MenuItem_id_35");
                AddItem(commands, MenuItemCategory.iCloud, MenuItemCategory.Other, "MenuItem_id_36");
            }
            else
            {
                AddItem(commands, MenuItemCategory.Music, MenuItemCategory.Other, "MenuItem_id_1");
                AddItem(commands, MenuItemCategory.Playlists, MenuItemCategory.Other, "MenuItem_id_4");
                AddItem(commands, MenuItemCategory.AudioBooks, MenuItemCategory.Other, "MenuItem_id_3");
                if (info.IsSupportiPodcast)
                {
                    AddItem(commands, MenuItemCategory.Podcasts, MenuItemCategory.Other, "MenuItem_id_15");
                }
                if (info.IsSupportiTunesU)
                {
                    AddItem(commands, MenuItemCategory.iTunesU, MenuItemCategory.Other, "MenuItem_id_16");
                }
                if (info.IsSupportVideo)
                {
                    AddVideoItems(commands, MenuItemCategory.Other);
                }
                AddItem(commands, MenuItemCategory.UserStorage, MenuItemCategory.Other, "MenuItem_id_41");
            }
            return commands;
        }

        private static void AddVideoItems(List<DeviceCommand> commands, MenuItemCategory parent)
        {
            AddItem(commands, MenuItemCategory.Movies, parent, "MenuItem_id_6");
            AddItem(commands, MenuItemCategory.TVShows, parent, "MenuItem_id_7");
            AddItem(commands, MenuItemCategory.MusicVideos, parent, "MenuItem_id_8");
            AddItem(commands, MenuItemCategory.HomeVideo, parent, "MenuItem_id_51");
        }

        private static void AddFolder(List<DeviceCommand> commands, MenuItemCategory category, string resourceName)
        {
            commands.Add(new DeviceCommand(category, MenuItemCategory.Other, MenuItemType.folder, resourceName));
        }

        private static void AddItem(List<DeviceCommand> commands, MenuItemCategory category, MenuItemCategory parent, string resourceName)
        {
            commands.Add(new DeviceCommand(category, parent, MenuItemType.item, resourceName));
        }
    }
}
