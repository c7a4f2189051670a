/*
 * Gathers diagnostic data into a zip archive and sends it to support by email. The send command
 * opens a loading window, and that window's load event starts a background thread. The thread runs
 * CreateZipPackage, which appends software, system and per-device text to the shared builder,
 * writes that text to a file, copies log and device files into a working LogFile folder, zips the
 * folder into a temp location stored in _zipPath, and then deletes the folder. A second thread
 * tries the native SendMail export; if that does not report success, it opens a mail link and the
 * archive through ShellExecute. Meanwhile the first thread closes both windows on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using TransferUI.Utilities;
using System.IO;
using Microsoft.Win32;
using System.Security.Principal;

using CalrivioPodLib.Entity;
using ToolsHelper.SysLog;
using System.Collections.ObjectModel;
using System.Threading;
using TransferUI.View.Windows;
using System.Diagnostics;
using CalrivioPodLib;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// View model for the send-log window, built with that window's handle. The handle is kept as
    /// the parent window for the ShellExecute fallback. OnPropertyChanged comes from ViewModelBase,
    /// and each setter below passes its own property name as a string, so renaming a property means
    /// changing that string too.
    /// </summary>
    public class SendLogWinViewModel : ViewModelBase
    {
        #region private string 

        /// <summary>
        /// Paths of files put into the working folder (the text report and copied logs). The
        /// archive is only built when this list is non-empty, but the zipped files come from the
        /// folder, not from this list.
        /// </summary>
        private List<string> ZipList = new List<string>();

        #endregion
        #region private properties
        /// <summary>
        /// Native handle of the send-log window, passed as the owner to both ShellExecute calls.
        /// </summary>
        IntPtr _windowIntPtr = IntPtr.Zero;
        /// <summary>
        /// File-name lists keyed by the string names of DBFileBackUp.BackUpFileEnum members. It is
        /// refreshed for each device in CopyDeviceDataFiles, and each Read* method looks up its own
        /// key.
        /// </summary>
        private Dictionary<string, List<string>> BDFileDictionary;
        /// <summary>
        /// Progress dialog shown by SendLog. The background thread closes it through the dispatcher
        /// once the archive step is done.
        /// </summary>
        private LoadingWindow _loadWindow;

        /// <summary>
        /// Public so the owning window can be stored here and closed together with the loading
        /// window once the archive step is done.
        /// </summary>
        public SendLogWindow sendLogWindow = null;
        Visibility _sendLogBtnVisible;
        /// <summary>
        /// Margin of the send button. The constructor sets it to zero and collapses the button for
        /// the free program, so the button takes no layout space.
        /// </summary>
        Thickness _sendLogBtnThickness = new Thickness(14, 14, 0, 0);
        string _productInfo = "";

        bool _isSendSoftwareInfo = false;
        /// <summary>
        /// System info is the only section selected by default; software and library info start
        /// unchecked.
        /// </summary>
        bool _isSendSystemInfo = true;
        bool _isSendItunesLibraryInfo = false;

        ICommand _sendLogCommand;

        /// <summary>
        /// Wrappers for the devices connected when the view model was built. Each wrapper's
        /// IsSendDeviceInfo flag decides whether GetDeviceInfo collects that device.
        /// </summary>
        ObservableCollection<DeviceWrapper> _allConnectedDevice = new ObservableCollection<DeviceWrapper>();
        #endregion

        #region 外部方法
        /// <summary>
        /// Win32 ShellExecute is used to open the mail link and the archive with their default
        /// handlers. The last argument 1 is the normal-window show command.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// Native mail export taking recipient, subject, body and attachment path, with cdecl
        /// calling convention. A true result means sent; false or an exception sends control to the
        /// mailto fallback.
        /// </summary>
        [DllImport("SendMail.dll", EntryPoint = "SendMail", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SendMail(string address, string subject, string head, string attach);
        #endregion

        #region public properties
        /// <summary>
        /// Bound to the send button's Visibility; collapsed for the free program in the
        /// constructor.
        /// </summary>
        public Visibility SendLogBtnVisible
        {
            get { return _sendLogBtnVisible; }
            set
            {
                _sendLogBtnVisible = value;
                this.OnPropertyChanged("SendLogBtnVisible");
            }
        }

        public System.Windows.Thickness SendLogBtnThickness
        {
            get { return _sendLogBtnThickness; }
            set
            {
                _sendLogBtnThickness = value;
                this.OnPropertyChanged("SendLogBtnThickness");
            }
        }


        /// <summary>
        /// Header text, built in the constructor by formatting a resource string with the product
        /// name.
        /// </summary>
        public string ProductInfo
        {
            get { return _productInfo; }
            set
            {
                _productInfo = value;
                this.OnPropertyChanged("ProductInfo");
            }
        }

       
        /// <summary>
        /// When true, CreateZipPackage adds the software section (name, version, release date,
        /// install path).
        /// </summary>
        public bool IsSendSoftwareInfo
        {
            get { return _isSendSoftwareInfo; }
            set
            {
                _isSendSoftwareInfo = value;
                this.OnPropertyChanged("IsSendSoftwareInfo");
            }
        }

        /// <summary>
        /// When true, CreateZipPackage adds the system section read from the registry, CPU address
        /// width and admin role.
        /// </summary>
        public bool IsSendSystemInfo
        {
            get { return _isSendSystemInfo; }
            set
            {
                _isSendSystemInfo = value;
                this.OnPropertyChanged("IsSendSystemInfo");
            }
        }

        /// <summary>
        /// When true, CreateZipPackage adds the library version line and copies the library .itl
        /// file into the working folder.
        /// </summary>
        public bool IsSendItunesLibraryInfo
        {
            get { return _isSendItunesLibraryInfo; }
            set
            {
                _isSendItunesLibraryInfo = value;
                this.OnPropertyChanged("IsSendItunesLibraryInfo");
            }
        }

        /// <summary>
        /// Replacing the collection raises change notification, so bindings follow the new
        /// instance.
        /// </summary>
        public ObservableCollection<DeviceWrapper> AllConnectedDevice
        {
            get { return _allConnectedDevice; }
            set
            {
                _allConnectedDevice = value;
                this.OnPropertyChanged("AllConnectedDevice");
            }
        }

        public ICommand SendLogCommand
        {
            get
            {
                // Each read creates a new RelayCommand that calls SendLog. The setter's value is
                // stored but never returned here.
                return new RelayCommand(param => this.SendLog());
            }
            set
            {
                _sendLogCommand = value;
            }
        }
        #endregion
        #region 构造函数
        public SendLogWinViewModel(IntPtr logWinHandle)
        {
            // Stored before anything else so that any later send uses this window as the
            // ShellExecute parent.
            _windowIntPtr = logWinHandle;
            // Free edition: collapse the send button and clear its margin so the button takes no
            // space.
            if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                this.SendLogBtnThickness = new Thickness(0);
                this.SendLogBtnVisible = Visibility.Collapsed;
            }
            
            string productName = ToolsHelperView.GetProductName();
            // Resource SendLogWindow_id_3 is a format string whose {0} receives the product name.
            this.ProductInfo = string.Format(LanguageResManager.GetResourceValue("SendLogWindow_id_3"),productName);

            // Devices are read once here; devices plugged in later do not appear in
            // AllConnectedDevice. A null result leaves the collection empty.
            List<CalrivioPodLib.IPod> allDevice = CalrivioPodLib.CPod.CIPodManager.getInstence().GetAllCIPod();
            if (allDevice != null)
            {
                foreach (CalrivioPodLib.IPod device in allDevice)
                {
                    DeviceWrapper tempDeviceWrapper = new DeviceWrapper(device);
                    this._allConnectedDevice.Add(tempDeviceWrapper);
                }
            }
           
        }
        #endregion

        #region 发送日志
        /// <summary>
        /// Runs when the loading window raises LoadDataEvent. All work happens off the UI thread so
        /// the dialog stays responsive. The order is: build the archive, compose subject and body,
        /// start the mail thread, then close the windows.
        /// </summary>
        private void OnDeleteDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // A failed archive step clears _zipPath, so SendMail receives an empty attachment
                // and the fallback skips opening the archive.
                if (!CreateZipPackage())
                {
                    _zipPath = "";
                }

                ToolsHelper.RegisterInfo.SoftwareInfo sfwInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                string productName = ToolsHelperView.GetProductName();
                // For product "X" and AppVersion "2.1" the subject is "X LogFile[2.1]".
                string subject = productName + " LogFile[" + sfwInfo.ProgramBaseInfo.AppVersion + "]";
                // The resource body contains a {0} placeholder that receives a CRLF line break.
                string bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Success_body"), "\r\n");
                // The mail attempt runs on its own thread, and this outer thread does not wait for
                // it. The windows close right after it starts, even while SendMail or the fallback
                // is still running.
                Thread anotherThread = new Thread(new ThreadStart(() =>
                {
                    bool result = false;
                    try
                    {
                        result = SendMail("logfile@mail.example", subject, bodyContent, _zipPath);
                    }
                    catch (Exception ex)
                    {
                        // SendMail.dll must lie beside the program; without it the mail is sent the other way below.
                        LogMessager.WriteInfo("send mail error:" + ex.Message);
                    }
                    // This branch runs both when SendMail returns false and when it throws,
                    // because result keeps its initial false.
                    if (result == false)
                    {
                        // The body switches to the failure text, which asks the user to attach the
                        // archive by hand.
                        bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Fail_body"), "\r\n");
                        string affiliateUrl = "";
                        // An affiliate build may supply its own support link. Subject and body are
                        // added as query parameters only when that link is a mailto: URI.
                        if (AffiliateManage.IsAffiliate)
                        {
                            affiliateUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                            if (!string.IsNullOrEmpty(affiliateUrl) && affiliateUrl.StartsWith("mailto:"))
                            {
                                // Uri.EscapeDataString percent-encodes, so "A B" becomes "A%20B"
                                // and the CRLF in the body becomes "%0D%0A", which keeps the
                                // mailto query intact.
                                affiliateUrl = affiliateUrl + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(bodyContent);
                            }
                        }
                        if (string.IsNullOrEmpty(affiliateUrl))
                        {
                            // Default route: the Logfile_Email_Url resource takes the escaped
                            // subject in {0}, and the escaped body is appended as &body=.
                            affiliateUrl = string.Format(LanguageResManager.GetResourceValue("Logfile_Email_Url"), Uri.EscapeDataString(subject)) + "&body=" + Uri.EscapeDataString(bodyContent);
                        }
                        // Opens the mail link with the default handler; _zipPath is passed as the
                        // parameter string.
                        ShellExecute(_windowIntPtr, "open", affiliateUrl, _zipPath, null, 1);
                        if (!string.IsNullOrEmpty(_zipPath))
                        {
                            // Opening the archive itself shows the user the file to attach
                            // manually. It is skipped when the archive step failed and _zipPath
                            // was cleared.
                            ShellExecute(_windowIntPtr, "open", _zipPath, null, null, 1);
                        }
                    }
                }));
                anotherThread.Start();
                // WPF windows can only be closed on the thread that owns them, so Close is
                // marshalled to the application dispatcher. Invoke blocks this thread until both
                // closes have run.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_loadWindow != null)
                    {
                        _loadWindow.Close();
                    }
                    if (sendLogWindow != null)
                    {
                        sendLogWindow.Close();
                    }
                }), new object[0]);

            }));
            thread.Start();
        }
        #endregion

        /// <summary>
        /// Entry point for SendLogCommand. The dialog must be modal and owned by the main window,
        /// and its LoadDataEvent drives the whole send through OnDeleteDataEvent.
        /// </summary>
        private void SendLog()
        {
            string message = LanguageResManager.GetResourceValue("Common_id_5") + "...";

            _loadWindow = new LoadingWindow(message);
            MainWindowViewModel mainWindowViewMode = MainViewManager.getInstence().MainWindowVM;
            // Each link of the chain is checked, so the serial number becomes the dialog's Tag
            // only when a current device exists.
            if (mainWindowViewMode != null && mainWindowViewMode.CurrDeviceVM != null && mainWindowViewMode.CurrDeviceVM.iPod != null)
            {
                _loadWindow.Tag = mainWindowViewMode.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
            }
            _loadWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
            _loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The handler is attached before ShowDialog, because ShowDialog blocks until the
            // dialog closes and the event is raised from inside it.
            _loadWindow.LoadDataEvent += new TransferUI.View.Windows.LoadingWindow.LoadDataHandler(this.OnDeleteDataEvent);
            _loadWindow.ShowDialog();
        }

        /// <summary>
        /// 发送日志也发送 system info 日志
        /// </summary>
        private bool CreateZipPackage()
        {
            // Working layout: <app data>\ErrorLog holds the program logs, and <app
            // data>\ErrorLog\LogFile is the temporary folder that becomes the archive. An empty
            // app-data path stops here with false.
            string applicationDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            string calriVioLog = "";
            if (string.IsNullOrEmpty(applicationDataPath))
            {
                return false;
            }
            else
            {
                calriVioLog = Path.Combine(applicationDataPath, "ErrorLog");
            }

            string folderPath = "";
            if (string.IsNullOrEmpty(calriVioLog))
            {
                return false;
            }
            folderPath = Path.Combine(calriVioLog, "LogFile");
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // The report file is written inside the working folder, so it is zipped with
            // everything else.
            string filePath = Path.Combine(folderPath, "SoftwareData.txt");
            if (IsSendSoftwareInfo)
            {
                GetSoftWareInfo();
            }
            // The order matters. Every section, including per-device lines from GetDeviceInfo,
            // must be in the builder before WriteInFile writes it out; the report is written
            // before the program logs are copied.
            if (IsSendSystemInfo)
            {
                GetWindowInfo();
            }

            if (IsSendItunesLibraryInfo)
            {
                GetiTunesLibraryInfo(folderPath);
            }
            GetDeviceInfo(folderPath);
            WriteInFile(filePath);

            // Only the top-level files of ErrorLog are copied. The LogFile subfolder is a
            // directory and is not picked up by Directory.GetFiles.
            GetLogFile(folderPath, calriVioLog);

            // The result of the zip step is the result of the whole package step, and it decides
            // whether _zipPath is kept.
            return ZipFileOutPut(folderPath);
        }

        #region 压缩文件

        /// <summary>
        /// Zips the working folder into &lt;TEMP subfolder&gt;\LogFile\logfile.zip and stores that
        /// path in _zipPath. With ZipList empty, no archive is made, _zipPath is not touched and
        /// the result stays true. The working folder is deleted on every path.
        /// </summary>
        private bool ZipFileOutPut(string folderPath)
        {
            bool result = true;
            if (ZipList != null && ZipList.Count > 0)
            {
                try
                {
                    // If the TEMP variable is missing, the environment lookup yields null and
                    // GetTempFolderPath throws. The catch below then turns that into false.
                    string tempPath = GetTempFolderPath();
                    if (!string.IsNullOrEmpty(tempPath))
                    {
                        string tempFolder = Path.Combine(tempPath, "LogFile");
                        if (!Directory.Exists(tempFolder))
                        {
                            Directory.CreateDirectory(tempFolder);
                        }
                        tempPath = tempFolder;
                        _zipPath = Path.Combine(tempFolder, "logfile.zip");
                        // Any archive from an earlier send is deleted first, so the new archive
                        // never mixes with old content.
                        if (File.Exists(_zipPath))
                        {
                            File.Delete(_zipPath);
                        }
                        string[] listFiles = ToolsHelper.ZipClass.GetFiles(folderPath);
                        // Compression level 6 is passed to ZipClass.MakeZipFile, with null for its
                        // last two arguments.
                        ToolsHelper.ZipClass.MakeZipFile(listFiles, _zipPath, 6, null, null);
                    }
                }
                catch (Exception ex)
                {
                    result = false;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
              
            }
            try
            {
                // Removes the collected copies even when zipping failed. Errors here, such as a
                // file still in use, are ignored, so the method's result does not depend on
                // cleanup.
                Directory.Delete(folderPath,true);
            }
            catch { }

            return result;
        }
        #endregion

        #region 获取日志数据

        /// <summary>
        /// Copies each top-level file of errorLog into folderPath, overwriting same-named copies,
        /// and records it in ZipList. A missing folder or a failed copy is logged, and the files
        /// not yet copied are skipped.
        /// </summary>
        private void GetLogFile(string folderPath, string errorLog)
        {
            try
            {
                string[] fileList = Directory.GetFiles(errorLog);
                if (fileList == null)
                {
                    return;
                }
                foreach (string file in fileList)
                {
                    string fileName = Path.GetFileName(file);
                    string pcFolderPath = Path.Combine(folderPath, fileName);
                    File.Copy(file, pcFolderPath, true);
                    ZipList.Add(pcFolderPath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        
        #endregion

        #region 获取备份的陕北或者语音邮件
        /// <summary>
        /// 获取备份的语音邮件
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="voicemail"></param>
        private void GetVoiceMailFile(string folderPath, string voicemail)
        {
            // Copies the top-level files of the backup voicemail folder into a device folder and
            // records them in ZipList. Any exception stops the loop and is logged.
            try
            {
                string[] fileList = Directory.GetFiles(voicemail);
                if (fileList == null)
                {
                    return;
                }
                foreach (string file in fileList)
                {
                    string fileName = Path.GetFileName(file);
                    string pcFolderPath = Path.Combine(folderPath, fileName);
                    File.Copy(file, pcFolderPath, true);
                    ZipList.Add(pcFolderPath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 短信
        /// </summary>
        private void GetMessageFile(string folderPath, string messageDB)
        {
            // Same as GetVoiceMailFile but for the backup message folder. Files already copied
            // stay in ZipList when a later copy fails.
            try
            {
                string[] fileList = Directory.GetFiles(messageDB);
                if (fileList == null)
                {
                    return;
                }
                foreach (string file in fileList)
                {
                    string fileName = Path.GetFileName(file);
                    string pcFolderPath = Path.Combine(folderPath, fileName);
                    File.Copy(file, pcFolderPath, true);
                    ZipList.Add(pcFolderPath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }
        #endregion

        #region 生成一个txt文本
        /// <summary>
        /// Full path of the archive that is built. It is cleared by OnDeleteDataEvent on failure
        /// and read by the mail thread as the attachment.
        /// </summary>
        string _zipPath = "";
        /// <summary>
        /// 生成一个txt文本--
        /// </summary>
        /// <param name="writePath"></param> 
        private void WriteInFile(string writePath)
        {
            try
            {
                // The target is deleted first because FileMode.CreateNew throws if the file
                // already exists.
                if ((builder != null) && !string.IsNullOrEmpty(writePath))
                {
                    if (File.Exists(writePath))
                    {
                        File.Delete(writePath);
                    }
                    string content = builder.ToString();
                    FileStream fileStream = new FileStream(writePath, FileMode.CreateNew, FileAccess.ReadWrite);
                    StreamWriter sw = new StreamWriter(fileStream);
                    // WriteLine adds a final line break after the builder's text. Closing the
                    // writer flushes it before the stream is closed.
                    sw.WriteLine(content);
                    sw.Close();
                    fileStream.Close();
                    fileStream.Dispose();
                    // The report is added to ZipList only after a successful write, so a write
                    // failure alone does not make the archive step produce a file.
                    ZipList.Add(writePath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

        }
        #endregion

        #region 获取软件信息
        /// <summary>
        /// Appends the software section to the builder. Version and release date come from language
        /// resources, and the install path is the app domain's base directory.
        /// </summary>
        private void GetSoftWareInfo()
        {
            builder.Append("--------------------------------------SoftWare Info--------------------------------------\r\n");
            string productName = ToolsHelperView.GetProductName();
            builder.Append(string.Format("Product Name:{0}\r\n", productName));
            string version = LanguageResManager.GetResourceValue("Product_Version");
            builder.Append(string.Format("Product Version:{0}\r\n", version));
            string releaseTime = LanguageResManager.GetResourceValue("Product_ReleaseDate");
            builder.Append(string.Format("Release Time:{0}\r\n", releaseTime));
            string creatPath = AppDomain.CurrentDomain.BaseDirectory;
            builder.Append(string.Format("Install Path:{0}\r\n", creatPath));
            // The registration line always records the literal false.
            builder.Append(string.Format("IsRegister:{0}\r\n", false));
        }
        #endregion

        #region 获取系统信息

        /// <summary>
        /// Reads the OS name, version, build, system root and registered owner from HKLM. If
        /// OpenSubKey returns null, the first GetValue throws and the catch logs it, leaving only
        /// the section header in the report.
        /// </summary>
        private void GetWindowInfo()
        {
            try
            {
                RegistryKey info = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
                builder.Append("--------------------------------------System Info--------------------------------------\r\n");
                builder.Append("System Name：" + info.GetValue("ProductName") + "\r\n");
                builder.Append("System Version：" + info.GetValue("CurrentVersion") + "   " + info.GetValue("CurrentBuildNumber") + "\r\n");
                builder.Append("System Path：" + info.GetValue("SystemRoot") + "\r\n");
                builder.Append("System User：" + info.GetValue("RegisteredOwner") + "\r\n");
                // Produces text such as "Windows 64" from the processor address width, or just
                // "Windows " when the WMI query fails.
                builder.Append("Windows " + Distinguish64or32System() + "\r\n");
                builder.Append("IsAdministrator: " + IsAdministrator() + "\r\n");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

        }
        #endregion

        #region 获取iTunes库信息
        /// <summary>
        /// Appends the library version line, then copies the library .itl file from the user's
        /// Music folder into the working folder with overwrite. That copy is zipped with the folder
        /// but is not added to ZipList.
        /// </summary>
        private void GetiTunesLibraryInfo(string folderPath)
        {
            try
            {
                builder.Append("--------------------------------------itunes library Info--------------------------------------\r\n");
                ToolsHelper.RegisterInfo.SoftwareInfo sfwInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                builder.Append("iTunes Version:" + sfwInfo.SystemiTunesVersion + "\r\n");

                string userPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                string itlFilePath = userPath + @"\iTunes\iTunes Library.itl";
                string pcFolderPath = Path.Combine(folderPath, "iTunes Library.itl");
                File.Copy(itlFilePath, pcFolderPath, true);
            }
            catch (Exception ex)
            {
                // A missing library file is expected on some machines, so it is only logged as
                // info.
                LogMessager.WriteInfo("get itunes library error" + ex.ToString());
            }
        }
        #endregion

        #region 获取设备信息
        /// <summary>
        /// 获取所有连接设备的相关数据
        /// </summary>
        private void GetDeviceInfo(string folderPath)
        {
            // Only wrappers whose IsSendDeviceInfo flag is set are collected. For each one, the
            // text lines are appended before that device's files are copied.
            foreach (DeviceWrapper tempDeviceWrapper in AllConnectedDevice)
            {
                if (tempDeviceWrapper.IsSendDeviceInfo)
                {
                    GetSingleDeviceInfo(tempDeviceWrapper.Ipod);
                    CopyDeviceDataFiles(tempDeviceWrapper.Ipod, folderPath);
                }
            }
        }

        /// <summary>
        /// Builds a folder named after the device serial number inside the working folder,
        /// recreating it empty each time, and fills it with backup files and device database files.
        /// Each Read* call adds its own file group.
        /// </summary>
        private void CopyDeviceDataFiles(CalrivioPodLib.IPod ipod, string folderPath)
        {
            string currDevicePathName = ipod.DeviceInfo.SerialNumber;
            string currDevicePath = Path.Combine(folderPath, currDevicePathName);
            if (!Directory.Exists(currDevicePath))
            {
                Directory.CreateDirectory(currDevicePath);
            }
            else
            {
                // Deleting and recreating the folder removes leftovers from an earlier run, so
                // only this run's files are zipped.
                Directory.Delete(currDevicePath, true);
                Directory.CreateDirectory(currDevicePath);
            }
            string CalriVioDataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            mobieBackup = Path.Combine(CalriVioDataPath, "Backup");
            string voicemailPath = Path.Combine(mobieBackup, "VoiceMail");
            // The backup folders are created when missing, so the copy helpers below find an
            // existing, possibly empty, folder instead of throwing.
            if (!Directory.Exists(voicemailPath))
            {
                Directory.CreateDirectory(voicemailPath);
            }
            string messageDB = Path.Combine(mobieBackup, "Message");
            if (!Directory.Exists(messageDB))
            {
                Directory.CreateDirectory(messageDB);
            }
            // The same voicemail and message files are copied into the folder of every selected
            // device.
            GetVoiceMailFile(currDevicePath, voicemailPath);
            GetMessageFile(currDevicePath, messageDB);

            // The name lists are rebuilt by DBFileBackUp for each device before the Read* methods
            // look up their keys.
            BDFileDictionary = DBFileBackUp.getInstence().CreateFileNameDirectory();

            ReadiTunesCDBFile(ipod, currDevicePath);
            ReadiTunesDB(ipod, currDevicePath);
            ReadIOS5SqliteDB(ipod, currDevicePath);
            ReadArtworkDB(ipod, currDevicePath);
            ReadRingtone(ipod, currDevicePath);
            ReadiTunesSD(ipod, currDevicePath);
            ReadSqliteDB(ipod, currDevicePath);
            ReadiBooks(ipod, currDevicePath);
            ReadPhotoDB(ipod, currDevicePath);

            // The backup log goes into the device folder. The device file system is not used for
            // it.
            ReadBackupLogFile(currDevicePath);

            string deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter,"Purchases");
            deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
            // The device library folder serves as both the source path and the relative name for
            // the copy on the PC. ReadPlayCountsAndContainPlaylistFile normalises that name before
            // combining it with the device folder.
            ReadPlayCountsAndContainPlaylistFile(ipod, deviceITunesAndDirectories, deviceITunesAndDirectories, currDevicePath);
        }

        /// <summary>
        /// Looks in roaming app data for a DeviceLink log folder and copies only the first file
        /// whose name contains "AppleMobileBackup".
        /// </summary>
        private void ReadBackupLogFile(string deviceFolder)
        {
            string winlogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Apple Computer\\Logs\\DeviceLink");

            if (Directory.Exists(winlogFolder))
            {
                string[] fileList = Directory.GetFiles(winlogFolder);
                string sourcefile = null;
                foreach (string file in fileList)
                {
                    if (Path.GetFileName(file).Contains("AppleMobileBackup")) 
                    {
                        sourcefile = Path.GetFileName(file);
                        break;
                    }
                }
                if (!String.IsNullOrEmpty(sourcefile))
                {
                    string sourcepath = Path.Combine(winlogFolder, sourcefile);
                    string destpath = Path.Combine(deviceFolder, sourcefile);
                    try
                    {
                        // The copy does not overwrite. An existing target raises IOException,
                        // which is logged; other exception types are not caught here.
                        File.Copy(sourcepath, destpath);
                    }
                    catch (IOException iox)
                    {
                        LogMessager.WriteInfo("copy apple backup log file while send log fail:" + iox.Message.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Copies the Photo name list from the device's PhotoData folder when it exists. This
        /// method has no try block, so a missing dictionary key or a device error propagates to the
        /// caller.
        /// </summary>
        private void ReadPhotoDB(CalrivioPodLib.IPod iPod, string deviceFolder)
        {
            List<string> photoDBfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.Photo.ToString()];
            string photoDB = Path.Combine(iPod.FileSystem.DriveLetter, "PhotoData");
            if (iPod.FileSystem.DirectoryExists(photoDB))
            {
                CopyFileToPcFolder(photoDBfileNameList, photoDB, deviceFolder,iPod);
            
            }
        }

        private void ReadPurchasesFile(CalrivioPodLib.IPod ipod, string deviceFolderPath, string folderName, string DirectoryFolderPath)
        {
            string iTunesFolderPath = Path.Combine(DirectoryFolderPath, folderName);
            string pcFilePath = "";
            if (ipod.FileSystem.DirectoryExists(deviceFolderPath))
            {
                List<CalrivioPodLib.Entity.FileInfoEntity> fileInfoEntityList = ipod.FileSystem.GetAllFiles(deviceFolderPath);
             
                if (fileInfoEntityList != null && fileInfoEntityList.Count > 0)
                {
                    if (!Directory.Exists(iTunesFolderPath))
                    {
                        Directory.CreateDirectory(iTunesFolderPath);
                    }
                    foreach (CalrivioPodLib.Entity.FileInfoEntity tempFile in fileInfoEntityList)
                    {
                        pcFilePath = Path.Combine(iTunesFolderPath, tempFile.FileName);
                        ipod.FileSystem.CopyFileFromDevice(tempFile.FilePath, pcFilePath);
                    }
                }
                List<CalrivioPodLib.Entity.FileInfoEntity> temDirectories = ipod.FileSystem.GetAllFolders(deviceFolderPath);
                if (temDirectories != null && temDirectories.Count > 0)
                {
                    foreach (CalrivioPodLib.Entity.FileInfoEntity fileInfo in temDirectories)
                    {
                        ReadPurchasesFile(ipod, fileInfo.FilePath, fileInfo.FileName, iTunesFolderPath);
                    }
                }
            }
        }

        /// <summary>
        /// Walks a device folder tree and copies play-count and playlist files into a mirrored
        /// folder on the PC. For example, "PlayCounts.plist" is copied and "Playlist.itdb.cig" is
        /// skipped. Folders named backup or artwork, in any case, are not entered.
        /// </summary>
        private void ReadPlayCountsAndContainPlaylistFile(CalrivioPodLib.IPod ipod, string deviceFolderPath, string folderName, string DirectoryFolderPath)
        {
            // Converts device separators so the name can be a relative Windows path:
            // "/iTunes_Control/iTunes" becomes "\iTunes_Control\iTunes", then
            // "iTunes_Control\iTunes".
            folderName = folderName.Replace("/", "\\");
            if (folderName.StartsWith("\\"))
            {
                // Without removing the leading separator, Path.Combine would treat the name as
                // rooted and ignore DirectoryFolderPath.
                folderName = folderName.Substring(1);
            }
            string iTunesFolderPath = Path.Combine(DirectoryFolderPath, folderName);

            string pcFilePath = "";
            if (ipod.FileSystem.DirectoryExists(deviceFolderPath))
            {
                List<CalrivioPodLib.Entity.FileInfoEntity> fileInfoEntityList = ipod.FileSystem.GetAllFiles(deviceFolderPath);

                if (fileInfoEntityList != null && fileInfoEntityList.Count > 0)
                {
                    foreach (CalrivioPodLib.Entity.FileInfoEntity tempFile in fileInfoEntityList)
                    {
                        //  ?playCounts?.plist, ?playList?.itdb
                        if (tempFile.FileName.ToLower().StartsWith("playcounts") || tempFile.FileName.ToLower().Contains("playlist"))

                        {
                            if (tempFile.FileName.ToLower().EndsWith("cig")==false)
                            {
                                // The PC folder is created only when a matching file is found, so
                                // branches without matches leave no empty folders.
                                if (!Directory.Exists(iTunesFolderPath))
                                {
                                    Directory.CreateDirectory(iTunesFolderPath);
                                }
                                pcFilePath = Path.Combine(iTunesFolderPath, tempFile.FileName);
                               
                                ipod.FileSystem.CopyFileFromDevice(tempFile.FilePath, pcFilePath);
                            }
                        }
                    }
                }
                List<CalrivioPodLib.Entity.FileInfoEntity> temDirectories = ipod.FileSystem.GetAllFolders(deviceFolderPath);
                if (temDirectories != null && temDirectories.Count > 0)
                {
                    foreach (CalrivioPodLib.Entity.FileInfoEntity fileInfo in temDirectories)
                    {
                        if (fileInfo.FileName.ToLower() != "backup" && fileInfo.FileName.ToLower() != "artwork")
                        {
                            // The recursion passes the child's own name and this level's PC
                            // folder, so the PC tree mirrors the device tree one level at a time.
                            ReadPlayCountsAndContainPlaylistFile(ipod, fileInfo.FilePath, fileInfo.FileName, iTunesFolderPath);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 复制CDB文件
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadiTunesCDBFile(CalrivioPodLib.IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> cdbFileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.CDB.ToString()];
                string deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(cdbFileNameList, deviceITunesAndDirectories, DirectoryFolderPath,ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 读取iOS5的库文件夹
        /// </summary>
        private void ReadIOS5SqliteDB(CalrivioPodLib.IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> sqliteiOS5DBfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.SqliteLibraryiOS5.ToString()];
                string deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(sqliteiOS5DBfileNameList, deviceITunesAndDirectories, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 拷贝ArtwrokDB库
        /// </summary>
        private void ReadArtworkDB(CalrivioPodLib.IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> ArtworkDBfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.ArtworkDBFile.ToString()];
                string deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(ArtworkDBfileNameList, deviceITunesAndDirectories, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 拷贝库文件
        /// </summary>
        private void ReadiTunesDB(CalrivioPodLib.IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> iTunesDBfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.ITunesDB.ToString()];
                string deviceITunesAndDirectories = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(iTunesDBfileNameList, deviceITunesAndDirectories, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 拷贝铃声
        /// </summary>
        private void ReadRingtone(CalrivioPodLib.IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                List<string> ringtonesfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.Ringtone.ToString()];
                string deviceITunesAndDirectories = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(ringtonesfileNameList, deviceITunesAndDirectories, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 拷贝iTunes_Control/iTunes/Sonc History下面的文件 iTunesSD 可播放歌曲的总时长
        /// </summary>
        private void ReadiTunesSD(CalrivioPodLib.IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                List<string> iTunesSDfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesSD.ToString()];
                string deviceITunesAndDirectories = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
                {
                    CopyFileToPcFolder(iTunesSDfileNameList, deviceITunesAndDirectories, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// 拷贝库itlp文件夹
        /// </summary>
        private void ReadSqliteDB(CalrivioPodLib.IPod iPod, string DirectoryFolderPath)
        {
            List<string> sqliteDBfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.SqliteLibrary.ToString()];

            string deviceITunesAndDirectories = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(deviceITunesAndDirectories))
            {
                string deviceItlpPath = Path.Combine(deviceITunesAndDirectories, "iTunes Library.itlp");
                // The PC subfolder is created only when the device actually has the .itlp folder.
                if (iPod.FileSystem.DirectoryExists(deviceItlpPath))
                {
                    string pcItlpPath = Path.Combine(DirectoryFolderPath, "iTunes Library.itlp");
                    if (!Directory.Exists(pcItlpPath))
                    {
                        Directory.CreateDirectory(pcItlpPath);
                    }
                    CopyFileToPcFolder(sqliteDBfileNameList, deviceItlpPath, pcItlpPath, iPod);
                }
            }            
        }

        /// <summary>
        /// 拷贝电子书相关数据库
        /// </summary>
        private void ReadiBooks(CalrivioPodLib.IPod iPod, string DirectoryFolderPath)
        {
            // Copies the iBooks name list from the device's Books folder into a Books subfolder on
            // the PC. This method has no try block of its own.
            List<string> ibooksfileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.iBooks.ToString()];

            string booksFolder = Path.Combine(iPod.FileSystem.DriveLetter, "Books");
            if (iPod.FileSystem.DirectoryExists(booksFolder))
            {
                string pcBooksFolder = Path.Combine(DirectoryFolderPath, "Books");
                if (!Directory.Exists(pcBooksFolder))
                {
                    Directory.CreateDirectory(pcBooksFolder);
                }
                CopyFileToPcFolder(ibooksfileNameList, booksFolder, pcBooksFolder, iPod);
            }
        }

        /// <summary>
        /// 拷贝给定设备focder下面的数据到pc文件夹
        /// </summary>

        private void CopyFileToPcFolder(List<string> fileNameList, string folderPath, string PcFolderPath, CalrivioPodLib.IPod iPod)
        {
            // One try surrounds the whole loop, so the first failed copy ends the method and the
            // remaining names in the list are skipped. Missing device files are skipped without an
            // error.
            try
            {
                if (!string.IsNullOrEmpty(folderPath) && !string.IsNullOrEmpty(PcFolderPath))
                {
                    string deviceFolder = "";
                    string pcFolder = "";
                    foreach (string fileName in fileNameList)
                    {
                        // Each name is joined to both roots, so a name like "Sub\file.db" keeps
                        // its relative path on both sides.
                        deviceFolder = Path.Combine(folderPath, fileName);
                        pcFolder = Path.Combine(PcFolderPath, fileName);
                        if (iPod.FileSystem.FileExists(deviceFolder))
                        {
                            iPod.FileSystem.CopyFileFromDevice(deviceFolder, pcFolder);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }
        /// <summary>
        /// 获取单个设备的信息
        /// </summary>
        private void GetSingleDeviceInfo(CalrivioPodLib.IPod ipod)
        {
            // The device lines are appended only for a non-null device, but the blank separator
            // line at the end is appended either way.
            if (ipod != null)
            {
                builder.Append("Device Name:" + ipod.DeviceInfo.DeviceName);
                builder.Append("\r\n");
                builder.Append("SerialNumber:" + ipod.DeviceInfo.SerialNumber);
                builder.Append("\r\n");
                builder.Append("SerialNumberForHashing:" + ipod.DeviceInfo.SerialNumberForHashing);
                builder.Append("\r\n");
                builder.Append("Family:" + ipod.DeviceInfo.Family);
                builder.Append("\r\n");
                // Version and AirSync lines are written only for iOS devices.
                if (ipod.DeviceInfo.IsIosDevice)
                {
                    builder.Append("Ios Version:" + ipod.DeviceInfo.Version);
                    builder.Append("\r\n");
                    builder.Append("AirSync:" + ipod.DeviceInfo.IsAirSync);
                    builder.Append("\r\n");
                }
                builder.Append("Jailbreaked:" + ipod.IsJailbreaked);
                builder.Append("\r\n");
            }
            builder.Append("\r\n");
        }
        #endregion

        /// <summary>
        /// Report text shared by all the Get* methods and written out by WriteInFile. Because it is
        /// a field, it lives as long as this view model.
        /// </summary>
        StringBuilder builder = new StringBuilder();

        /// <summary>
        /// Backup root under app data, set in CopyDeviceDataFiles and used there to find the
        /// voicemail and message folders.
        /// </summary>
        private string mobieBackup = "";

        /// <summary>
        /// Checks whether the current Windows identity is in the built-in Administrators role. Any
        /// exception gives false and is logged.
        /// </summary>
        private bool IsAdministrator()
        {
            bool isAdmin = false;
            try
            {
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch(Exception ex)
            {
                isAdmin = false;
                LogMessager.WriteInfo("Check Admin Login Is Failed.Exception:" + ex.Message);
            }
            return isAdmin;

        }

        /// <summary>
        /// Queries WMI for Win32_Processor.AddressWidth on the local machine. With several
        /// processors the loop keeps the last value, for example "64". Any failure returns an empty
        /// string.
        /// </summary>
        private string Distinguish64or32System()
        {
            try
            {
                string addrwidth = String.Empty;
                System.Management.ConnectionOptions oconncetOptions = new System.Management.ConnectionOptions();
                System.Management.ManagementScope mscope = new System.Management.ManagementScope("\\\\localhost", oconncetOptions);
                System.Management.ObjectQuery oquery = new System.Management.ObjectQuery("select AddressWidth from Win32_Processor");
                System.Management.ManagementObjectSearcher moSearcher = new System.Management.ManagementObjectSearcher(mscope, oquery);
                System.Management.ManagementObjectCollection moc = moSearcher.Get();
                foreach (System.Management.ManagementObject mo in moc)
                {
                    addrwidth = mo["AddressWidth"].ToString();
                }
                return addrwidth;//addrwidth相应的装置里CPU位数，如64代表着是64这CPU 
            }
            catch (System.Exception e)
            {
                Console.WriteLine(e.ToString());
                return String.Empty;
            }    
        }

        private string GetTempFolderPath()
        {
            // Indexing the environment table with a missing TEMP key yields null, and ToString
            // then throws. Otherwise the path is always non-empty, so the empty-string return is
            // not reached.
            string folderPath = Path.Combine(Environment.GetEnvironmentVariables()["TEMP"].ToString(), "PhoneRescue");
            if (!string.IsNullOrEmpty(folderPath))
            {
                if (!Directory.Exists(folderPath))
                {
                    // Created when missing, so ZipFileOutPut can add its LogFile subfolder right
                    // away.
                    Directory.CreateDirectory(folderPath);
                }
                return folderPath;
            }
            return "";
        }
    }
}
