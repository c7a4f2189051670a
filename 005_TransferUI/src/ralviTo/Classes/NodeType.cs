/*
 * Builds the device tree's nodes. BindingGenre makes the top-level category nodes, keeping only
 * the categories allowed by both the software's enabled features and the connected device's
 * capabilities. Each node's text and icon name are looked up in resources under the category's
 * enum name. File-system nodes are filled on demand by listing folders on the device, and every
 * folder node gets the shared folder icon. An expand refresh clears a node's children and rebuilds
 * them from a fresh listing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using ralviTo.Classes.ResManager;
using SymeVex.TreeModel;
using System.Windows.Input;
using System.Drawing;
using TreeItemContextMenu = System.Windows.Controls.ContextMenu;
using System.Drawing.Drawing2D;
using System.Windows.Markup;
using System.IO;
using IPhoneConnector;
using CalrivioPodLib.CPod;
using System.Windows.Forms;
using ralviTo.Classes.ProcedureCtrl;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;

namespace ralviTo.Classes
{
    public static class NodeType
    {
        /// <summary>
        /// Each category key is added at most once, because the conditions fall in separate blocks,
        /// so Dictionary.Add never throws on a duplicate here. For example, an iOS device connected
        /// with the ipod connect type, with media and app support enabled, gets Music and Voice
        /// Memos but no Applications node. Returns an empty list when no feature flag is enabled.
        /// </summary>
        public static List<PropertyNodeItem> BindingGenre(string serialnumber, CIPod ipod, string PageName)
        {
            List<PropertyNodeItem> item = new List<PropertyNodeItem>();

            ResourceHelper reshelper = ResourceHelper.getInstence();
       
            SoftwareInfo  softinfo = SoftwareInfo.getInstence();
            Dictionary<string, string> keyValuePairs = new Dictionary<string, string>();

            if (softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_AllMedia.ToString(), reshelper.GetKeyValues(Nodes.Category_AllMedia.ToString()));
                keyValuePairs.Add(Nodes.Category_Music.ToString(), reshelper.GetKeyValues(Nodes.Category_Music.ToString()));
                
            }
            if (ipod.DeviceInfo.IsSupportVideo && softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_Movies.ToString(), reshelper.GetKeyValues(Nodes.Category_Movies.ToString()));
                keyValuePairs.Add(Nodes.Category_TVShow.ToString(), reshelper.GetKeyValues(Nodes.Category_TVShow.ToString()));
                keyValuePairs.Add(Nodes.Category_MusicVideo.ToString(), reshelper.GetKeyValues(Nodes.Category_MusicVideo.ToString()));
            }

            //添加PodCast选项
            if (ipod.DeviceInfo.IsSupportiPodcast && softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_PodCasts.ToString(), reshelper.GetKeyValues(Nodes.Category_PodCasts.ToString()));
            }

            //添加iTunesU因该只有设备用DeviceInfo.IsSupportiTunesU来区分，因为对应的playlist有新旧导入方式，而不是通过版本进行判断。
            if (ipod.DeviceInfo.IsSupportiTunesU && softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_iTunesU.ToString(), reshelper.GetKeyValues(Nodes.Category_iTunesU.ToString()));
            }

            //add iBooks node
            if (ipod.DeviceInfo.IsIosDevice && softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_iBooks.ToString(),reshelper.GetKeyValues(Nodes.Category_iBooks.ToString()));
            }


            if (softinfo.IsSupportMedia)
            {
                keyValuePairs.Add(Nodes.Category_Audiobook.ToString(), reshelper.GetKeyValues(Nodes.Category_Audiobook.ToString()));
                //ios不支持铃声
                if (ipod.DeviceInfo.IsSupportRingtone)
                {
                    keyValuePairs.Add(Nodes.Category_Ringtone.ToString(), reshelper.GetKeyValues(Nodes.Category_Ringtone.ToString()));
                }
            }

            if (ipod.DeviceInfo.IsIosDevice)
            {
                if (softinfo.IsSupportMedia)
                {
                    keyValuePairs.Add(Nodes.Category_VoiceMemos.ToString(), reshelper.GetKeyValues(Nodes.Category_VoiceMemos.ToString()));
                }
                if (softinfo.IsSupportFileSystem)
                {
                    keyValuePairs.Add(Nodes.Category_FileSystem.ToString(), reshelper.GetKeyValues(Nodes.Category_FileSystem.ToString()));
                }
                if (softinfo.IsSupportApp)
                {
                    // Applications depends on the connection type as well as the device kind, so
                    // it is left out for ipod connections even when apps are supported.
                    if (ipod.iPod.PodConnectType != IPhoneConnector.ConnetTypeEnum.ipod)
                    {
                        keyValuePairs.Add(Nodes.Category_Applications.ToString(), reshelper.GetKeyValues(Nodes.Category_Applications.ToString()));
                    }
                }
            }

            if (ipod.DeviceInfo.IsIosDevice && softinfo.IsSupportStorage)
            {
                keyValuePairs.Add(Nodes.Category_Storage.ToString(), reshelper.GetKeyValues(Nodes.Category_Storage.ToString()));
            }

            if (keyValuePairs != null && keyValuePairs.Count > 0)
            {
                // Only the file system key, which uses the device's drive letter, and the
                // applications key, which uses "/", assign a root path.
                string rootpath = "";
                foreach (var key in keyValuePairs)
                {
                    rootpath = "";
                    if (key.Key == Nodes.Category_FileSystem.ToString())
                    {
                        rootpath = ipod.FileSystem.DriveLetter;
                    }
                    else if (key.Key == Nodes.Category_Applications.ToString())
                    {
                        rootpath = "/";
                    }
                     // Depth 1 marks a top-level category. DisplayName and Name both hold the
                     // localized text, while KeyName keeps the enum name for later lookups such as
                     // EnumConvert.GetCategoryKey.
                     PropertyNodeItem tnode = new PropertyNodeItem
                     {
                         DisplayName = key.Value,
                         Name = key.Value,
                         Icon = ReturnIconAllPath(reshelper.GetIconKeyValues(key.Key), PageName),
                         KeyName = key.Key,
                         DeviceIndentify = serialnumber,
                         IsExpanded = true,
                         Path = rootpath,
                         Depth = 1
                     };
                        
                    item.Add(tnode);
                }
            }
            return item;
        }
        /// <summary>
        ///  获取applications父节点。
        /// </summary>
        /// <param name="PageName">页面的名称。</param>
        /// <param name="serialnumber">设备的序列号。</param>
        /// <returns></returns>
        public static PropertyNodeItem AddApplicationsNode(string PageName, string serialnumber)
        {
            ResourceHelper reshelper = ResourceHelper.getInstence();
            string applicationsKey = Nodes.Category_Applications.ToString();
            string applicationsValue = reshelper.GetKeyValues(Nodes.Category_Applications.ToString());
            PropertyNodeItem tnode = new PropertyNodeItem
            {
                DisplayName = applicationsValue,
                Name = applicationsValue,
                Icon = ReturnIconAllPath(reshelper.GetIconKeyValues(applicationsKey), PageName),
                KeyName = applicationsKey,
                DeviceIndentify = serialnumber,
                IsExpanded = true,
                Path = "/",
                Depth = 1
            };
            return tnode;
        }

        /// <summary>
        /// 获取节点图标的路径
        /// </summary>
        /// <param name="IconPath"></param>
        /// <param name="pageName"></param>
        /// <returns></returns>
        public static string ReturnIconAllPath(string IconPath, string pageName)
        {
            string sAssemblyVersion = "";

            if (pageName == "NoDevice")//在没有连接的时候 图标的路径是当前程序的路径
            {
                sAssemblyVersion = string.Format("/Resource/Image/Tree/{0}", IconPath);
            }
            else
            {
                sAssemblyVersion = string.Format("../Resource/DeviceImg/LinkImg/D_{0}", IconPath);
            }

            return sAssemblyVersion;
        }

        /// <summary>
        /// 要去查看设备的文件系统节点
        /// </summary>
        /// <param name="Pod"></param>
        /// <param name="FileSystemNode"></param>
        /// <param name="path"></param>
        /// <param name="DeviceIndentify"></param>
        /// <returns></returns>
        public static PropertyNodeItem AddFileSystem(CIPod Pod, PropertyNodeItem FileSystemNode, string path, string DeviceIndentify)
        {
            PropertyNodeItem item = null;
            object p = null;
            if (FileSystemNode.IsJailbroken)
            {
                p = Pod.iPod.JailbreakFileSystem.GetProvider();
            }
            else
            {
                p = Pod.iPod.FileSystem.GetProvider();
            }
            if (p != null)
            {
                item = IosFileSystem((IPhone)p, FileSystemNode, path, DeviceIndentify);
            }
            return item;
        }
        /// <summary>
        /// 要去查看设备的文件系统节点
        /// </summary>
        /// <param name="iphone"></param>
        /// <param name="FileSystemNode"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static PropertyNodeItem QueryIsExpandedNode(IPhone iphone, PropertyNodeItem FileSystemNode, string path, string DeviceIndentify)
        {
            if (FileSystemNode != null && !string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(DeviceIndentify))
            {
                RecursiveNode(FileSystemNode, iphone, DeviceIndentify, path);
            }
            return FileSystemNode;
        }

        /// <summary>
        /// Works only one level down. A node with children refreshes each child that is expanded
        /// and already has children, and a node without children lists its own Path. Deeper levels
        /// are not visited.
        /// </summary>
        public static void RecursiveNode(PropertyNodeItem FileSystemNode, IPhone iphone, string DeviceIndentify, string path)
        {
            if (FileSystemNode != null)
            {
                if (FileSystemNode.Children != null && FileSystemNode.Children.Count > 0)
                {
                    foreach (var item in FileSystemNode.Children)
                    {
                        if (item.IsExpanded && item.Children != null && item.Children.Count > 0)
                        {
                            IosFileSystem(iphone, item, item.Path, DeviceIndentify);
                        }
                    }
                }
                else
                {
                    IosFileSystem(iphone, FileSystemNode, FileSystemNode.Path, DeviceIndentify);
                }
            }
        }
       
        /// <summary>
        /// Get pod file system
        /// </summary>
        /// <param name="FileSystemNode"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        static PropertyNodeItem GetPodFileSystem(PropertyNodeItem FileSystemNode, string path, string Indentify)
        {
            DirectoryInfo[] rootFolders = new DirectoryInfo(path).GetDirectories();
             foreach (var item in rootFolders)
             {
                 PropertyNodeItem _treeNode = SetPropertyNode(item.Name, NodeType.Nodes.Category_FileSystem.ToString(), _foldericonPath, item.FullName, Indentify, FileSystemNode.IsJailbroken);

                 FileSystemNode.Children.Add(_treeNode);
             }
             return FileSystemNode;
        }

        /// <summary>
        /// get ios file system
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static PropertyNodeItem IosFileSystem(IPhone iphone, PropertyNodeItem FileSystemNode, string path, string Indentify)
        {
            ResourceHelper reshelper = ResourceHelper.getInstence();
            string storageValue = "";
            if (reshelper != null)
            {
                storageValue = reshelper.GetKeyValues("FileSytem_Storage");
            }

            List<IPhoneFileInfo> rootFolders = iphone.GetItemsInDirectory(path, DirectoryItems.Folders);
            FileSystemNode.Children.Clear();
            if (rootFolders != null)
            {
                foreach (var item in rootFolders)
                {
                    // Folders whose name equals the localized "FileSytem_Storage" text are hidden
                    // from the tree.
                    if (item.Type == FileType.Folder && item.Name != storageValue)
                    {
                        PropertyNodeItem _treeNode = SetPropertyNode(item.Name, Nodes.Category_FileSystem.ToString(), _foldericonPath, item.Path, Indentify, FileSystemNode.IsJailbroken);

                        FileSystemNode.Children.Add(_treeNode);
                    }
                }

            }

            return FileSystemNode;
        }

        /// <summary>
        /// The child copies the parent's jailbroken flag, so expanding it later uses the same
        /// provider in AddFileSystem. Name and KeyName both hold the category key, and DisplayName
        /// holds the folder name.
        /// </summary>
        static PropertyNodeItem SetPropertyNode(string FileName, string Key, string IconStr, string Path, string Indentify,bool IsJail)
        {
            PropertyNodeItem _treeNode = new PropertyNodeItem
            {
                DisplayName = FileName,
                Name = Key,
                Icon = IconStr,
                Path = Path,
                KeyName = Key,
                DeviceIndentify = Indentify,
                IsJailbroken = IsJail
            };
            return _treeNode;
        }

        /// <summary>
        /// Returns true when the device lists at least one folder item under path, and false for
        /// both a null and an empty listing.
        /// </summary>
        public static bool CheckIsExistChiled(IPhone iphone, string path)
        {
            List<IPhoneFileInfo> rootFolders = iphone.GetItemsInDirectory(path, DirectoryItems.Folders, true);
            if (rootFolders != null && rootFolders.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The member names double as resource keys for texts and icons, and as the KeyName of tree
        /// nodes.
        /// </summary>
        public enum Nodes
        {
            Category_iBooks,
            Category_Movies,
            Category_Music,
            Category_MusicVideo,
            Category_PodCasts,
            Category_Ringtone,
            Category_TVShow,
            Category_VoiceMemos,
            Category_Audiobook,
            Category_FileSystem,
            Category_Applications,
            Category_iTunesLib,
            Category_iTunesU,
            Category_AllMedia,
            Category_Storage,
        }

        

        #region 获取目录图标的路径
        /// <summary>
        /// 获取目录图标的路径
        /// </summary>
        public static string _foldericonPath = @"../Resource/SystemIcon/folder.ico";
        public static string storageImg = @"../Resource/Image/Tree/general_storage.png";
        
        #endregion
    }
}
