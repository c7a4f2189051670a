/*
 * Copies a list of device tracks to a folder on the computer in two passes, with BeforeProgress
 * gating the run and DoProgress doing the copy. BeforeProgress reads this device's stored export
 * and import counts, may show an upgrade or information dialog and stop, then starts a sync
 * session and subscribes to copy progress. DoProgress first resolves the target folder, then
 * builds a map from each device file path to a computer path. It then copies each mapped file
 * while free space allows and reports the totals. The sync session and the progress handler are
 * released at the end of DoProgress, or by WindowCloseToEndSync when the window closes.
 */
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Share;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using ralviTo.Classes.KeyAndMouseHook;
using ralviTo.Classes.ResManager;

namespace ralviTo.Classes.ProgressMessage
{
   /// <summary>
   /// Export run whose counters and events come from AbstractProgress; the folder constructor sets
   /// _exprtFolder and the drop constructor sets _point, and DoProgress works out the folder from
   /// the drop point when _exprtFolder is empty.
   /// </summary>
   public class StandardExporter :AbstractProgress
    {
        
        /// <summary>
        /// 导出目的文件夹
        /// </summary>
        private string _exprtFolder { get; set; }

        /// <summary>
        /// 导出的Track的List
        /// </summary>
        private IList _exTrackList { get; set; }

        private Point _point { get; set; }
        protected DateTime _startTime;
        protected bool _stopFlag = false;
        /// <summary>
        /// The window that opened the job, owner of the upgrade dialog. Kept as an object so the
        /// job itself holds no WPF type; the dialogs are opened by the progress window.
        /// </summary>
       object _window;
        /// <summary>
        /// 弹出窗口构造函数
        /// </summary>
        /// <param name="identify">设备唯一标识</param>
        /// <param name="ExportFolder">目标文件夹</param>
        /// <param name="ExTrackList">需要进行导出的Track集合</param>
        /// <param name="window">弹出窗口</param>
        public StandardExporter(string identify, string ExportFolder, IList ExTrackList,object window)
        {
            // The device is looked up by its key; every later step checks _pod for null, so an
            // unknown key makes the run do nothing.
            _pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this._exprtFolder = ExportFolder;
            this._exTrackList = ExTrackList;
            _window = window;
        }
        /// <summary>
        /// 没有传输路径的构造函数
        /// </summary>
        /// <param name="identify">设备唯一标示</param>
        /// <param name="point">拖放位置</param>
        /// <param name="ExTrackList">需要导出的track集合</param>
        /// <param name="window">弹出窗口</param>
        public StandardExporter(string identify,Point point ,  IList ExTrackList, object window)
        {
            this._pod = CIPodManager.getInstence().GetCIPodByKey(identify);
            this._point = point;
            this._exTrackList = ExTrackList;
            _window = window;
        }
        #region AbstractHandler方法重写

        protected override bool BeforeProgress()
        {
            if (_pod != null)
            {
                ToolsHelper.RegisterInfo.DeviceRegInfo regInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                // These counts are stored per device serial number and feed the trial limit checks
                // here and in the DoProgress loop.
                this.DeviceExportNum = regInfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, ToolsHelper.RegisterInfo.RegKeyEnum.ExportNum);
                this.DeviceImportNum = regInfo.CheckUsedTime(_pod.DeviceInfo.SerialNumber, ToolsHelper.RegisterInfo.RegKeyEnum.ImportNum);
                //检查软件是否是试用版或者注册版，如果是新版本 ，判断是否存在局域网内
                if (software.ProgramBaseInfo.AppType==ToolsHelper.RegisterInfo.ProgramType.PodTransNew)
                {
                    //软件不支持连接周围环境iTunnes
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        ShowUpdateProduct();
                        // The run is ended here by reporting completion and returning false, so
                        // DoProgress does not start.
                        this.CompletedEvt(Convert.ToBoolean(true), "");
                        return false;
                    }
                }
                //通过判断是否已经达到导出最大数目则弹出信息使函数不往下执行
                else if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                        //判断是否已经达到导出上限
                        // The progress window shows the Information dialog for the job's device
                        // and returns when it is closed.
                        if (this.successcount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                        {
                            ProductLimitShowEvt(_pod, "Information");
                            this.CompletedEvt(Convert.ToBoolean(true), "");
                            return false;
                        }

                        // Below the limit, an unregistered copy still shows the information
                        // dialog, and then the export goes on.
                        ProductLimitShowEvt(_pod, "Information");
                    
                }
                // The sync session opened here is closed by EndSync in DoProgress or in
                // WindowCloseToEndSync.
                _pod.StartSync();
                _pod.FileSystem.FileCopyProgress += new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
            }
            return true;

        }

        /// <summary>
        /// Opens the upgrade dialog over the window that opened the job. Kept apart from
        /// BeforeProgress so that only this method needs the WPF windows.
        /// </summary>
        private void ShowUpdateProduct()
        {
            UpdateProduct updateForm = new UpdateProduct();
            StatisticsTool.SetWindowOwner(updateForm, _window as System.Windows.Window);
            updateForm.ShowDialog();
        }

        #region  进度方法



        protected override void DoProgress()
        {

           

            //如果没有传路径就求出文件管理器打开的文件夹路径
            if (string.IsNullOrEmpty(_exprtFolder))
            {
         
                 Point point=_point;
                 if (!point.IsEmpty)
                 {
                     // Takes the window under the drop point and asks UnitTool for the folder it
                     // shows. If _point is empty, _exprtFolder stays empty and the guard below
                     // skips the whole export, including the completion report and EndSync.
                     IntPtr window = Win32API.WindowFromPoint(_point.X, _point.Y);
                     _exprtFolder = UnitTool.GetWinFolderPath(window);

                 }
 

            }

            if (_pod != null && _exTrackList != null && !string.IsNullOrEmpty(_exprtFolder))
            {

                int firstLevelNum = 0;
                int secondLevelNum = 0;

                if (_exTrackList.Count > 0)
                {

                    ProcessMessageEvt(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM001"));
                    FileMessageToTextBoxEvt(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM013"));
                    // Maps each full device path to its computer target. Only entries in this map
                    // are counted, sized and copied in the second pass.
                    Dictionary<string, string> diract = new Dictionary<string, string>();

                    string newPath = "";
                    int totalItem = _exTrackList.Count;
                    int currentItem = 0;
                    // The drive is taken from the target folder's root, so the free space check
                    // measures the disk that receives the files.
                    DriveInfo _driverInfo = new DriveInfo(new DirectoryInfo(_exprtFolder).Root.ToString());
                    long freeSpace = 0;
                    FileMessageToTextBoxEvt(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM010"));

                    //过滤文件，判断格式，判断目的路径下是否存在重复文件名，如果重复则重命名
                    int total = 0;
                    // First pass: no data is copied here. It only picks targets, and it can stop
                    // early on ThreadBreak or on the trial limit.
                    foreach (Track file in _exTrackList)
                    {
                        #region  判断中途是否停止
                        if (ThreadBreak)
                        {
                            break;
                        }
                        #endregion
                        currentItem++;
                        ProcessMessageEvt(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM006", new string[] { file.Title, currentItem.ToString(), totalItem.ToString() }));
       
                        try
                        {
                            // Tracks whose file is missing on the device are skipped without
                            // adding to faildcount.
                            if (_pod.FileSystem.FileExists(Path.Combine(_pod.FileSystem.DriveLetter,file.FilePath)))
                            {
                                string filePath = file.FilePath;
                                // Keeps the extension with its dot, so "ABCD.mp3" gives ".mp3". A
                                // path without a dot makes Substring(-1) throw, and the catch
                                // below counts it as failed.
                                string str = filePath.Substring(filePath.LastIndexOf('.'));
                                string songName = ToolsHelper.Tool.FileValidate.getInstence().ReplaceSpecialChar(file.Title) + str;
                                if (!Directory.Exists(_exprtFolder))
                                {
                                    Directory.CreateDirectory(_exprtFolder);
                                }
                                // The target name is the cleaned title plus the device extension.
                                // The final path comes from GetAvailablePath in the export folder.
                                newPath = ToolsHelper.Tool.CommonTools.GetAvailablePath(Path.Combine(_exprtFolder, songName));
                                FilePath.Add(newPath);
                                // Dictionary.Add throws on a device path already in the map, so a
                                // track listed twice goes to the catch and is counted as failed.
                                diract.Add(Path.Combine(_pod.FileSystem.DriveLetter,file.FilePath), newPath);
                                total++;
                               
                            }
                        }
                        catch (Exception ex)
                        {
                            //对方法添加try...catch捕捉操作异常，做各种异常日志处理
                            ToolsHelper.SysLog.LogMessager.Init();
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            faildcount++;
                        }
                        // The limit is checked again after each file. Here total counts only the
                        // files queued in this run.
                        if (software.ProgramBaseInfo.AppType== ToolsHelper.RegisterInfo.ProgramType.PodTransNew)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                ProductLimitShowEvt(null, "Upgrade");
                                break;
                            }
                        }
                        else if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            //判断是否已经达到导出上限
                            if (total + DeviceExportNum >= software.ExportNum)
                            {
                                ProductLimitShowEvt(_pod, "InformationDuplicate");
                                break;
                            }
                        }
                    }

                    // TotalItem and transTotalSize are set from the map, not from _exTrackList, so
                    // progress covers only files that will really be copied.
                    secondLevelNum = diract.Count;
                    TotalItem = secondLevelNum;
                    transTotalSize = diract.Sum(i => _pod.FileSystem.GetFileLength(Path.Combine(_pod.FileSystem.DriveLetter, i.Key.ToString())));

                    CalculateTimer.Start();
                    foreach (var file in diract)
                    {
                        #region  判断中途是否停止
                        if (ThreadBreak)
                        {
                            break;
                        }
                        #endregion

                        #region  执行核心传输
                        //导出过程中记录剩余磁盘空间
                        freeSpace = _driverInfo.AvailableFreeSpace;
                        // Free space is read again before each file. A file is copied only when
                        // the space is strictly larger than its length.
                        long fileSize = _pod.FileSystem.GetFileLength(Path.Combine(_pod.FileSystem.DriveLetter,file.Key.ToString()));
                        firstLevelNum++;
                        if (freeSpace > fileSize)
                        {
                            string sname = new FileInfo(file.Value.ToString()).Name;

                            StringBuilder statment = new StringBuilder();
                            string templateStr = ResourceHelper.getInstence().GetMessage("IIMP001");
                            statment.Append(string.Format(templateStr, sname, firstLevelNum.ToString(), secondLevelNum.ToString()));

                            ProcessMessageEvt(statment.ToString());

                            // The copy is guarded by a further existence check on the map key.
                            // successcount and CurrentItem are raised after the guard whether or
                            // not the copy ran.
                            if (_pod.FileSystem.FileExists(file.Key.ToString()))
                                _pod.CopyFileFromDevice(file.Key.ToString(), file.Value.ToString());

                            successcount++;
                            CurrentItem = firstLevelNum;
                        }
                        else
                        {
                            ProgressPopupEvt(string.Format(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ITIP030"), _driverInfo.Name));
                            // When space runs out, every mapped file not yet counted as copied is
                            // added as failed. For example, with 10 mapped and 6 copied, 4 are
                            // added.
                            faildcount += (secondLevelNum - successcount);
                            break;
                        }
                        #endregion

                    }
                   
                }
                // For unregistered copies, this run's successcount is written against the device
                // serial number for the next limit check.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ToolsHelper.RegisterInfo.DeviceRegInfo regInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
                    regInfo.WriteExportNumByKey(this._pod.DeviceInfo.SerialNumber, this.successcount);
                }

                FileMessageToTextBoxEvt(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM009"));
                // The summary message shows the success, existing and failed counts.
                CompletedEvt(Convert.ToBoolean(false), string.Format(ralviTo.Classes.ResManager.ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), this.exsitcount.ToString(), this.faildcount.ToString()));
                // Unsubscribing with a new delegate works because delegates to the same method on
                // the same instance compare equal.
                _pod.FileSystem.FileCopyProgress -= new CalrivioPodLib.IPodDevice.FileSystems.FileCopyProgressHandler(OnFileCopyProgress);
                if (_pod != null)
                {
                    _pod.EndSync();
                }
            }
     

        }
        public override bool WindowCloseToEndSync()
        {
            // Ends the sync session when the window closes, before the base close handling.
            _pod.EndSync();
            return base.WindowCloseToEndSync();
        }
        #endregion
        #endregion


    }
}
