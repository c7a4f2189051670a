/*
 * Tracks Windows portable devices and deletes named files from one of them, chosen by serial
 * number. InitWindowsPortableDevics rebuilds the shared collection and, through
 * GetProDeviceContent, connects to each device to read its tag info and, for Apple devices only,
 * cache its folder tree in DeviceFolder. DeleteFiles finds the device by serial, which stores it
 * in the static _portableDevice field, flattens the cached tree, matches the requested names,
 * deletes them over one connection and reloads the tree. Lookups search only DeviceCollection,
 * which starts empty.
 */
using System;
using System.Collections.Generic;
using PortableDeviceApiLib;

namespace TransferUI.DataAccess.Photo.PhotoFromWin7
{
    public static class DeviceManager
    {
        private static PortableDeviceCollection _deviceCollection = new PortableDeviceCollection();

        public static PortableDeviceCollection DeviceCollection
        {
            get { return _deviceCollection; }
            set { _deviceCollection = value; }
        }

        public static void InitWindowsPortableDevics()
        {
            // The collection is emptied before Refresh so that devices from an earlier scan are
            // dropped; an empty result is only logged, not treated as an error.
            if (DeviceCollection.Count > 0)
            {
                DeviceCollection.Clear();
            }
            _deviceCollection.Refresh();
            if (_deviceCollection.Count == 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Loading Windows PortableDevice Failed!");
            }

            for (int i = 0; i < DeviceCollection.Count; i++)
            {
                GetProDeviceContent(DeviceCollection[i]);
            }
        }

        private static void GetProDeviceContent(PortableDevice device)
        {
            if (device.Connect())
            {
                try
                {
                    // Each read is wrapped on its own, so a failed tag read still lets the folder
                    // tree load, and Disconnect below runs whenever Connect succeeded.
                    device.ReadWindowPortableDeviceTagInfo();
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }

                // Only Apple devices get their folder tree loaded here; for other devices, a retry
                // through this method cannot fill DeviceFolder.
                if (device.IsAppleDevice)
                {
                    try
                    {
                        device.DeviceFolder = device.GetContents();
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                }
                device.Disconnect();
            }
            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Portable Device Connection Error!");
            }
        }

        /// <summary>
        /// Depth-first walk that appends every file under the folder, in listing order, to the
        /// caller's list; folder entries themselves are not added and other object kinds are
        /// skipped.
        /// </summary>
        private static void TraversalFolderContents(PortableDeviceFolder folder, List<PortableDeviceFile> deviceFilesList)
        {
            foreach (PortableDeviceObject pdoFileOrFolder in folder.Files)
            {
                if (pdoFileOrFolder is PortableDeviceFile)
                {
                    deviceFilesList.Add((PortableDeviceFile)pdoFileOrFolder);
                }
                else if (pdoFileOrFolder is PortableDeviceFolder)
                {
                    TraversalFolderContents((PortableDeviceFolder)pdoFileOrFolder, deviceFilesList);
                }
            }
        }

        /// <summary>
        /// Returns an empty list, not null, when the object is not a folder.
        /// </summary>
        private static List<PortableDeviceFile> GetDeviceFiles(PortableDeviceObject portableDeviceObject)
        {
            List<PortableDeviceFile> filesList = new List<PortableDeviceFile>();
            if (portableDeviceObject is PortableDeviceFolder)
            {
                TraversalFolderContents((PortableDeviceFolder)portableDeviceObject, filesList);
            }
            return filesList;
        }

        /// <summary>
        /// Returns the device-side names of the files actually deleted. The result is null for an
        /// empty serial or list, an unknown device, a tree that cannot be loaded, or no matching
        /// file; it is an empty list when the device will not connect.
        /// </summary>
        public static List<string> DeleteFiles(string currSerialNumber, List<string> DeleteFileList)
        {
            if (string.IsNullOrEmpty(currSerialNumber))
                return null;
            if (DeleteFileList == null || DeleteFileList.Count == 0)
                return null;
            // A failed lookup leaves _portableDevice as it was, so it is reset here to avoid
            // acting on a device found by an earlier call.
            bool isExistDev = GetProtableDeviceObject(currSerialNumber);
            if (!isExistDev)
                _portableDevice = null;
            if (_portableDevice == null)
                return null;
            List<string> deletesEdList = null;
            if (_portableDevice.DeviceFolder == null)
            {
                GetProDeviceContent(_portableDevice);
            }
            if (_portableDevice.DeviceFolder != null)
            {
                List<PortableDeviceFile> DeviceFilesList = GetDeviceFiles(_portableDevice.DeviceFolder);
                if (DeviceFilesList != null && DeviceFilesList.Count > 0)
                {
                    List<PortableDeviceFile> DelFilesList = FilterDeleteFiles(DeviceFilesList, DeleteFileList);
                    if (DelFilesList != null && DelFilesList.Count > 0)
                    {
                        deletesEdList = new List<string>();
                        // All deletions share one connection; a file whose DeleteFile returns
                        // false is left out of the result.
                        if (_portableDevice.Connect())
                        {
                            foreach (var file in DelFilesList)
                            {
                                if (_portableDevice.DeleteFile(file))
                                {
                                    deletesEdList.Add(file.Name);
                                }
                            }
                            _portableDevice.Disconnect();
                            // Rebuilds DeviceFolder after the deletions so later calls match
                            // against the current contents; GetProDeviceContent opens its own
                            // connection.
                            GetProDeviceContent(_portableDevice);
                        }
                        else
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Connect Device Lost!");
                        }
                    }
                    else
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Filter Delete File Is Null!");
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Device Content Data Is Null!");
                }
            }
            else
                return null;
            return deletesEdList;
        }

        /// <summary>
        /// Sets _portableDevice to the first device whose serial matches after both sides are
        /// trimmed and lower-cased, so " abc1 " matches "ABC1"; with no match it leaves the field
        /// unchanged and returns false.
        /// </summary>
        private static bool GetProtableDeviceObject(string currSerialNumber)
        {
            bool isExistDev = false;
            if (string.IsNullOrEmpty(currSerialNumber))
                return false;
            if (_deviceCollection != null && _deviceCollection.Count > 0)
            {
                foreach (PortableDevice dev in DeviceCollection)
                {
                    if (!string.IsNullOrEmpty(dev.SerialNumber) && dev.SerialNumber.Trim().ToLower() == currSerialNumber.Trim().ToLower())
                    {
                        isExistDev = true;
                        _portableDevice = dev;
                        break;
                    }
                }
            }
            return isExistDev;
        }

        public static bool CheckedIsExistDevice(string currSerialNumber)
        {
            return GetProtableDeviceObject(currSerialNumber);
        }

        /// <summary>
        /// Device chosen by the last successful serial lookup, shared by all static calls,
        /// including CheckedIsExistDevice.
        /// </summary>
        private static PortableDevice _portableDevice = null;

        /// <summary>
        /// Matches names case-insensitively against the flattened list. Find takes the first file
        /// with that name, so a name present in several folders selects only one, and a name listed
        /// twice adds the same file twice.
        /// </summary>
        private static List<PortableDeviceFile> FilterDeleteFiles(List<PortableDeviceFile> DeviceFileList, List<string> DeleteFileList)
        {
            List<PortableDeviceFile> delFilelist = new List<PortableDeviceFile>();
            if (DeleteFileList == null || DeleteFileList.Count == 0)
                return null;
            foreach (var file in DeleteFileList)
            {
                var currFile = DeviceFileList.Find(d => d.Name.ToLower() == file.ToLower());
                if (currFile != null)
                {
                    delFilelist.Add(currFile);
                }
            }
            return delFilelist;
        }
    }
}
