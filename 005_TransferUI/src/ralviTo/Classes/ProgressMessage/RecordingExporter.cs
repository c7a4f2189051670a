/*
 * Copies the chosen voice memos of a device to a folder on the computer. BeforeProgress applies the
 * export allowance of an unregistered copy as the other exporters do, through the progress window's
 * Information dialog, and opens the device's sync session. DoProgress copies each memo under a free
 * name in the folder while the disk has room, counts the results and writes the export count back.
 */
using System;
using System.Collections;
using System.IO;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Recordings;
using ralviTo.Classes.ResManager;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace ralviTo.Classes.ProgressMessage
{
    public class RecordingExporter : AbstractProgress
    {
        private string _exportFolder;
        private IList _records;

        /// <summary>
        /// The window is the page's parent window; the dialogs of this job are opened by the
        /// progress window, so it is not kept.
        /// </summary>
        public RecordingExporter(string identify, string ExportFolder, IList Records, object window)
        {
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            _exportFolder = ExportFolder;
            _records = Records;
        }

        protected override bool BeforeProgress()
        {
            if (_pod != null)
            {
                DeviceRegInfo regInfo = DeviceRegInfo.getInstence();
                DeviceExportNum = regInfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.ExportNum);
                DeviceImportNum = regInfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, RegKeyEnum.ImportNum);
                if (!SoftwareInfo.IsRegister)
                {
                    // At the allowance the dialog shows and the run ends; below it the dialog shows
                    // and the export goes on.
                    ProductLimitShowEvt(_pod, "Information");
                    if (successcount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                    {
                        CompletedEvt(true, "");
                        return false;
                    }
                }
                _pod.StartSync();
            }
            return true;
        }

        protected override void DoProgress()
        {
            if (_pod != null && _records != null && !string.IsNullOrEmpty(_exportFolder))
            {
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                if (!Directory.Exists(_exportFolder))
                {
                    Directory.CreateDirectory(_exportFolder);
                }
                DriveInfo driveInfo = new DriveInfo(new DirectoryInfo(_exportFolder).Root.ToString());
                TotalItem = _records.Count;
                foreach (RecordingEntry record in _records)
                {
                    if (_pod.FileSystem.FileExists(record.Path))
                    {
                        transTotalSize += _pod.FileSystem.GetFileLength(record.Path);
                    }
                }
                _pod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                CalculateTimer.Start();
                int index = 0;
                foreach (RecordingEntry record in _records)
                {
                    if (ThreadBreak)
                    {
                        break;
                    }
                    index++;
                    // The memo's path is a device path, as the device's recording list gives it.
                    string devicePath = record.Path;
                    string name = Path.GetFileName(record.Path);
                    ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), name, index.ToString(), TotalItem.ToString()));
                    try
                    {
                        if (!_pod.FileSystem.FileExists(devicePath))
                        {
                            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("IFile001", name));
                            faildcount++;
                        }
                        else if (driveInfo.AvailableFreeSpace <= _pod.FileSystem.GetFileLength(devicePath))
                        {
                            ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP030"), driveInfo.Name));
                            faildcount += TotalItem - index + 1;
                            break;
                        }
                        else
                        {
                            string newPath = ToolsHelper.Tool.CommonTools.GetAvailablePath(Path.Combine(_exportFolder, name));
                            _pod.CopyFileFromDevice(devicePath, newPath);
                            FilePath.Add(newPath);
                            successcount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        faildcount++;
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                    CurrentItem = index;
                    if (!SoftwareInfo.IsRegister && successcount + DeviceExportNum >= software.ExportNum)
                    {
                        if (index < TotalItem)
                        {
                            ProductLimitShowEvt(_pod, "InformationDuplicate");
                        }
                        break;
                    }
                }
                _pod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                if (!SoftwareInfo.IsRegister)
                {
                    DeviceRegInfo.getInstence().WriteExportNumByKey(_pod.DeviceInfo.SerialNumber, successcount);
                }
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), exsitcount.ToString(), faildcount.ToString()));
            }
            if (_pod != null)
            {
                _pod.EndSync();
            }
        }

        public override bool WindowCloseToEndSync()
        {
            if (_pod != null)
            {
                _pod.EndSync();
            }
            return base.WindowCloseToEndSync();
        }
    }
}
