/*
 * Runs the driver installer window: it fetches a remote XML that lists ad images and
 * per-architecture installer packages, and then installs either a local installer the user picks
 * or one it downloads. On a background thread, the constructor clears the cache folders and loads
 * the XML and ad images. After the user accepts the agreement, the Download command resolves the
 * package URL list, starts a DownloadWebFile, and its completion events check the publisher
 * signature and MD5. The Install command skips the download and checks the signature and file
 * version. Both paths end in DecompressAndInstall, which extracts the package and runs the MSI
 * installers in a fixed order. Worker threads report every status and progress change through the
 * application dispatcher into bound properties.
 */
using System;
using System.IO;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Management;
using System.ServiceProcess;
using System.Windows.Threading;

using DriverInstall.Utilities;
using ToolsHelper.Tool;

using System.Windows.Forms;
using System.Collections.Generic;
using IOPath = System.IO.Path;
using System.Linq;

namespace DriverInstall.ViewModel
{
    /// <summary>
    /// View model behind MainWindow. Its fields hold state shared between the UI thread, the
    /// startup worker thread, download worker threads and the ad timer thread. Any code that writes
    /// a bound property from one of the worker threads wraps the write in
    /// Application.Current.Dispatcher.Invoke, so a new worker-side update should follow the same
    /// pattern.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        #region Definition

        /// <summary>
        /// The downloader for the current installer package. DownloadFileFromWeb replaces it on
        /// each call. Both completion handlers detach their handlers from it and set it to null, so
        /// the Cancel button only reaches a download that is still running.
        /// </summary>
        private DownloadWebFile dowloadTool;
        /// <summary>
        /// A locally chosen installer passes only if its file version is strictly greater than this
        /// value. A file reporting exactly 10.0.0 is rejected with the old-version message, while
        /// 12.1 passes.
        /// </summary>
        private System.Version lowestVersion = new System.Version("10.0.0");
        /// <summary>
        /// Maps the expected MD5 of each package to its download URL, filled from the Pack elements
        /// of the matching Packs node. Downloads walk it by position through
        /// ElementAt(downloadUrlStep), so the entry order decides which URL is tried next. If two
        /// Pack elements share an Md5 value, Dictionary.Add throws, and the callers' catch blocks
        /// reset it to null.
        /// </summary>
        private Dictionary<string,string> UrlDics;
        /// <summary>
        /// Counts package download attempts that have finished. It is reset to 0 before the first
        /// attempt and incremented at the start of DownLoadPackCompleted. After that increment,
        /// step-1 indexes the file just downloaded and step indexes the next candidate URL.
        /// </summary>
        private int downloadUrlStep;

        #region Specific Methods Path
        
        /// <summary>
        /// Filled through out parameters by CheckDllPathAndSigner after an install. Each path must
        /// be non-empty and carry the expected signer before the install counts as complete.
        /// </summary>
        private string iTunesMobileDeviceDllPath = "";
        private string AirTrafficHostDllPath = "";
        private string AppleMobileBackupExePath = "";
        private string CoreFoundationDllPath = "";

        #endregion

        /// <summary>
        /// Taken from the constructor argument with an as cast. The window passed in must be a
        /// MainWindow, because the commands read its agreement checkbox and progress bar and call
        /// its service check and Close.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Ads parsed from the remote XML. ADID is the 1-based position in the XML and names the
        /// cached image file, so IDs, and therefore image paths, are unique within one parse.
        /// </summary>
        private List<ADInfo> ADList;
        /// <summary>
        /// Ad rotation timer. DownloadADImage replaces this instance with a started one when every
        /// ad image is available.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();

        #region Button Command

        /// <summary>
        /// Backing fields that only the command setters write. Each command getter below builds a
        /// fresh RelayCommand on every read instead of using these fields.
        /// </summary>
        private ICommand _okCommand;
        private ICommand _backCommand;
        private ICommand _cancelCommand;
        private ICommand _installFile;
        private ICommand _downloadFile;
        private ICommand _readAgreementCommand;

        #endregion

        #region Visbility Property

        /// <summary>
        /// Initial layout: the progress view starts collapsed and the download details hidden. Ok
        /// and Back start collapsed. Fields without an initializer take the default enum value
        /// Visible, so the function view and the Cancel button start shown.
        /// </summary>
        Visibility _prosessViewVisibility = Visibility.Collapsed;
        private Visibility _functionViewVisbility;
        Visibility _downloadDetailVisbility = System.Windows.Visibility.Hidden;
        Visibility _installDetailVisbility;
        private Visibility _cancelVisibility;
        private Visibility _okVisibility = System.Windows.Visibility.Collapsed;
        private Visibility _backVisibility = System.Windows.Visibility.Collapsed;

        /// <summary>
        /// Cancel stays clickable during a download. DecompressAndInstall turns it off once
        /// extraction and installation begin.
        /// </summary>
        private bool _isCancelBtEnable = true;
        /// <summary>
        /// Download text fields start with zero placeholders, but ShowProgressPage resets all of
        /// them whenever a progress page opens.
        /// </summary>
        private string _downloadCompletedTx = "";
        private string _downloadSpeedTx = "0 k/s";
        private string _downloadRatioTx = "0%";
        private double _downLoadCompletedWidth;
        private string _progressMessageTx = "";
        /// <summary>
        /// Set by the Cancel button and cleared at the start of DownloadFileMethod. It is checked
        /// once, just before the first package download would start, so a cancel pressed while the
        /// URL list is still resolving prevents the download.
        /// </summary>
        bool isprepareCancel;

        /// <summary>
        /// The bound ad image path is a local cached file, not a URL. currentAdPicIndex is the
        /// ADList position the rotation timer shows next.
        /// </summary>
        private string _aDPictruePath = "";
        private int currentAdPicIndex =0;

        #endregion

        /// <summary>
        /// Names the three footer buttons. SetButtonVisibility uses it to show exactly one of them,
        /// and ButtonMethod uses it to pick the click action.
        /// </summary>
        private enum ButtonType
        {
            Ok,
            Cancel,
            Back
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The XML and ad images are fetched on a worker thread so window creation does not wait on
        /// the network. ClearAllCachePath runs first because DownWebXML writes into one of the
        /// folders it empties. The thread is a foreground thread, so the process stays alive until
        /// it finishes.
        /// </summary>
        public MainWindowViewModel(Window window)
        {
            mainWindow = window as MainWindow;
            Thread thread = new Thread(delegate()
            {
                ClearAllCachePath();
                DownWebXML();
            });
            thread.Start();
        }

        #endregion

        #region ICommand 

        /// <summary>
        /// Every command getter wraps its action in a new RelayCommand, whose parameter is ignored,
        /// and routes it to one handler method. The setters never affect what the getter returns.
        /// </summary>
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       ButtonMethod(ButtonType.Ok);
                                   }));
            }
            set { _okCommand = value; }
        }
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       ButtonMethod(ButtonType.Back);
                                   }));
            }
            set { _backCommand = value; }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       ButtonMethod(ButtonType.Cancel);
                                   }));
            }
            set { _cancelCommand = value; }
        }

        public ICommand InstallFile
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       InstallFileMethod();
                                   }));
            }
            set { _installFile = value; }
        }

        public ICommand DownloadFile
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       DownloadFileMethod();
                                   }));
            }
            set { _downloadFile = value; }
        }

        public ICommand ReadAgreementCommand
        {
            get
            {
                return new RelayCommand(
                                   new System.Action<object>(delegate(object param)
                                   {
                                       ReadAgreementMethod();
                                   }));
            }
            set { _readAgreementCommand = value; }
        }

        #endregion

        #region Ui Properties

        /// <summary>
        /// Shows the agreement text as a modal dialog owned by the main window. It returns only
        /// after the dialog closes.
        /// </summary>
        private void ReadAgreementMethod()
        {
            AgreementWindow ag = new AgreementWindow() { Owner = mainWindow };
            ag.ShowDialog();
        }
        /// <summary>
        /// Every bound property setter below stores the value and raises PropertyChanged with the
        /// property's exact name, even when the value is unchanged. The name string must match the
        /// XAML binding path as spelled, including the existing misspellings.
        /// </summary>
        public Visibility ProsessViewVisibility
        {
            get
            {
                return _prosessViewVisibility;
            }
            set
            {
                _prosessViewVisibility = value;
                OnPropertyChanged("ProsessViewVisibility");
            }
        }
        public Visibility FunctionViewVisbility
        {
            get
            {
                return _functionViewVisbility;
            }
            set
            {
                _functionViewVisbility = value;
                OnPropertyChanged("FunctionViewVisbility");
            }
        }

        public Visibility DownloadDetailVisbility
        {
            get
            {
                return _downloadDetailVisbility;
            }
            set
            {
                _downloadDetailVisbility = value;
                OnPropertyChanged("DownloadDetailVisbility");
            }
        }
        public Visibility InstallDetailVisbility
        {
            get
            {
                return _installDetailVisbility;
            }
            set
            {
                _installDetailVisbility = value;
                OnPropertyChanged("InstallDetailVisbility");
            }
        }
        public Visibility CancelVisibility
        {
            get
            {
                return _cancelVisibility;
            }
            set
            {
                _cancelVisibility = value;
                OnPropertyChanged("CancelVisibility");
            }
        }
        public Visibility OkVisibility
        {
            get
            {
                return _okVisibility;
            }
            set
            {
                _okVisibility = value;
                OnPropertyChanged("OkVisibility");
            }
        }
        public Visibility BackVisibility
        {
            get
            {
                return _backVisibility;
            }
            set
            {
                _backVisibility = value;
                OnPropertyChanged("BackVisibility");
            }
        }

        /// <summary>
        /// 监听取消按钮可点击性属性
        /// </summary>
        public bool IsCancelBtEnable
        {
            get
            {
                return _isCancelBtEnable;
            }
            set
            {
                _isCancelBtEnable = value;
                OnPropertyChanged("IsCancelBtEnable");
            }
        }

        public string DownloadCompletedTx
        {
            get
            {
                return _downloadCompletedTx;
            }
            set
            {
                _downloadCompletedTx = value;
                OnPropertyChanged("DownloadCompletedTx");
            }
        }

        public string DownloadSpeedTx
        {
            get
            {
                return _downloadSpeedTx;
            }
            set
            {
                _downloadSpeedTx = value;
                OnPropertyChanged("DownloadSpeedTx");
            }
        }
        
        public string DownloadRatioTx
        {
            get
            {
                return _downloadRatioTx;
            }
            set
            {
                _downloadRatioTx = value;
                OnPropertyChanged("DownloadRatioTx");
            }
        }

        /// <summary>
        /// Pixel width of the filled part of the progress bar. GetDownloadedValue computes it from
        /// the percentage and the bar's ActualWidth.
        /// </summary>
        public double DownLoadCompletedWidth
        {
            get
            {
                return _downLoadCompletedWidth;
            }
            set
            {
                _downLoadCompletedWidth = value;
                OnPropertyChanged("DownLoadCompletedWidth");
            }
        }

        public string ProgressMessageTx
        {
            get
            {
                return _progressMessageTx;
            }
            set
            {
                _progressMessageTx = value;
                OnPropertyChanged("ProgressMessageTx");
            }
        }

        /// <summary>
        /// 广告图地址
        /// </summary>
        public string ADPictruePath
        {
            get
            {
                return _aDPictruePath;
            }
            set
            {
                _aDPictruePath = value;
                OnPropertyChanged("ADPictruePath");
            }
        }
        
        #endregion

        #region InstallFile

        /// <summary>
        /// Installs from a local file. It requires the agreement checkbox to be ticked, then lets
        /// the user pick one .exe. A worker thread checks the file's signer, then its version, then
        /// extracts and installs it. Every outcome ends in AfterInstall, which shows Ok on success
        /// and Back otherwise.
        /// </summary>
        private void InstallFileMethod()
        {
            // IsChecked is a nullable bool, so comparing it with true treats both unchecked and
            // indeterminate as not agreed.
            if (mainWindow.agreementcheckbox.IsChecked != true)
            {
                MessageWindow message = new MessageWindow() { WindowText = { Text = LanguageResManager.GetResourceValue("Msg_NeedAgree") }, Owner = mainWindow };
                message.ShowDialog();
            }
            else
            {
                // The file dialog runs on the UI thread before any worker thread starts, so the
                // chosen file name is fixed before the checks begin.
                System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                openFileDialog.Multiselect = false;
                openFileDialog.Filter = ".exe|*.exe";
                System.Windows.Forms.DialogResult result = openFileDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Switches to the install progress layout while still on the UI thread. The
                    // worker thread below only reports messages.
                    ShowProgressPage(false);
                    ThreadStart start = delegate
                    {
                        // Stays false unless the signer check, the version check and
                        // DecompressAndInstall all succeed. Each failed check leaves its own
                        // message in ProgressMessageTx.
                        bool Success = false;
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                                {
                                                                                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Analyzing");
                                                                                                }));
                        //比对签名与文件版本==>解压==>安装
                        if (CommonTools.GetNameOfSigner(openFileDialog.FileName, "Apple Inc."))
                        {
                            // A file that fails this version comparison shows the old-version
                            // message. A file signed by a different name shows the damaged-file
                            // message instead.
                            if (CommonTools.GetFileVersion(openFileDialog.FileName) > lowestVersion)
                            {
                                if (DecompressAndInstall(openFileDialog.FileName))
                                {
                                    Success = true;
                                }
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                    {
                                                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Version_Old");
                                                                    }));
                            }
                        }
                        else
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                                    {
                                                                                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_LoacalFile_Damaged");
                                                                                                    }));
                        }
                        AfterInstall(Success);
                    };
                    // The check and install run here so the window stays responsive during
                    // extraction and the MSI installs.
                    Thread thread = new Thread(start);
                    thread.Start();
                }
            }
        }

        /// <summary>
        /// 安装结束
        /// </summary>
        /// <param name="success">安装是不是成功了</param>
        private void AfterInstall(bool success)
        {
            // Called from worker threads after an install attempt. It marshals to the UI thread to
            // switch the footer. On success it sets the window's InstallOk flag and runs its
            // service verification. Any exception from those two calls is swallowed, and the Ok
            // button is already shown before they run.
            if (success)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    SetButtonVisibility(ButtonType.Ok);
                    try
                    {
                        //成功安装之后，启动iTunesMobileDeviceService.exe服务
                        mainWindow.InstallOk = true;
                        mainWindow.VerifyiTunesMobileDeviceService();
                    }
                    catch (Exception) { }
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    SetButtonVisibility(ButtonType.Back);
                }));
            }
        }
        #endregion

        #region DownloadFile

        /// <summary>
        /// Resets the download details once a download finishes or fails. On failure it shows Back,
        /// blanks the speed text, and clears the completed-size text only while it still holds the
        /// loading placeholder from ShowProgressPage, so a real byte count stays visible. On
        /// success it only blanks the speed, and AfterInstall decides the buttons later.
        /// </summary>
        private void AfterDownload(bool success)
        {
            if (!success)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    SetButtonVisibility(ButtonType.Back);
                    DownloadSpeedTx = "";
                    if (DownloadCompletedTx == LanguageResManager.GetResourceValue("Msg_Loading"))
                    {
                        DownloadCompletedTx = "";
                    }
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    DownloadSpeedTx = "";
                }));
            }
        }

        /// <summary>
        /// Starts the online install after the agreement is accepted. A worker thread builds the
        /// package URL list by trying, in order, the in-memory UrlDics, the XML cached at startup,
        /// and a freshly downloaded copy. Then, on the UI thread and only if Cancel was not pressed
        /// meanwhile, it downloads the first listed package, or falls back to the fixed
        /// per-architecture URL when no list was obtained.
        /// </summary>
        private void DownloadFileMethod()
        {
            // Clears any cancel left from an earlier run, so that run's cancel does not block this
            // new download.
            isprepareCancel = false;
            if (mainWindow.agreementcheckbox.IsChecked != true)
            {
                MessageWindow message = new MessageWindow() { WindowText = { Text = LanguageResManager.GetResourceValue("Msg_NeedAgree") }, Owner = mainWindow };
                message.ShowDialog();
            }
            else
            {
                ShowProgressPage(true);
                ThreadStart start = delegate
                {
                    string XMLCachPath = CommonTools.GetiMobieXMLCachePath();//XML缓存文件夹地址
                    string LocalXMLPath = IOPath.Combine(XMLCachPath, "DownLoadXML.xml");//本地XML地址
                    bool UrlDicsOk = false;
                    // The startup thread parses the XML only for ads, so on the first click
                    // UrlDics is still null and the cached-file branch below fills it.
                    if (UrlDics != null && UrlDics.Count >0)
                    {
                        UrlDicsOk = true;
                    }
                    else
                    {
                        // DownLoadXML.xml is the copy DownWebXML saved at startup. It is parsed
                        // here in package mode.
                        if (File.Exists(LocalXMLPath))
                        {
                            //解析XML 下载URL
                            try
                            {
                                // ParseWebXml throws on a missing element or attribute, or on a
                                // duplicate Md5 key. The catch resets the list so the fixed-URL
                                // fallback is used.
                                if (ParseWebXml(LocalXMLPath, false) && UrlDics != null && UrlDics.Count > 0)
                                {
                                    UrlDicsOk = true;
                                }
                            }
                            catch
                            {
                                UrlDics = null;
                                UrlDicsOk = false;
                            }
                        }
                        else
                        {
                            // No cached XML exists, for example because the startup download
                            // failed. The cache folder is emptied and the XML is fetched again
                            // under a second file name.
                            DownloadWebFile downloadXML = new DownloadWebFile();
                            System.GC.Collect();
                            CommonTools.ClearDirectoryContent(XMLCachPath, false);
                            LocalXMLPath = IOPath.Combine(XMLCachPath, "DownLoadXML2.xml");
                            // The parse is attempted only when DownlodToPC reports success and the
                            // file actually exists on disk.
                            if (downloadXML.DownlodToPC(LocalXMLPath, LanguageResManager.GetResourceValue("Url_Xml_imobile")) && File.Exists(LocalXMLPath))
                            {
                                try
                                {
                                    if (ParseWebXml(LocalXMLPath, false) && UrlDics != null && UrlDics.Count > 0)
                                    {
                                        UrlDicsOk = true;
                                    }
                                }
                                catch
                                {
                                    UrlDics = null;
                                    UrlDicsOk = false;
                                }
                            }
                        }
                    }
                    // The first package download is attempt index 0. DownLoadPackCompleted
                    // advances the index as each attempt finishes.
                    downloadUrlStep = 0;
                    // The download is started from the UI thread after the list is resolved.
                    // DownloadFileFromWeb starts its own worker thread, so this Invoke returns
                    // quickly.
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (!isprepareCancel)
                        {
                            if (UrlDicsOk)
                            {
                                // The first entry of the dictionary is the same one ElementAt(0)
                                // would return, which keeps it consistent with the step-based
                                // retry in DownLoadPackCompleted.
                                DownloadFileFromWeb(UrlDics.First().Value, false);
                            }
                            else
                            {
                                DownloadByFixedURL();
                            }
                        }
                    }));
                };
                Thread thread = new Thread(start);
                thread.Start();
            }
        }

        /// <summary>
        /// Runs once on the startup thread. It empties the XML cache folder, downloads the remote
        /// XML to DownLoadXML.xml, parses only its ad section, and then downloads the ad images. If
        /// the download fails, nothing is parsed and no ads are shown. If the parse throws, ADList
        /// becomes null and DownloadADImage does nothing.
        /// </summary>
        private void DownWebXML()
        {
            DownloadWebFile downloadXML = new DownloadWebFile();
            System.GC.Collect();
            string XMLCachPath = CommonTools.GetiMobieXMLCachePath();//XML缓存文件夹地址
            string LocalXMLPath = IOPath.Combine(XMLCachPath, "DownLoadXML.xml");//本地XML地址
            CommonTools.ClearDirectoryContent(XMLCachPath, false);
            if (downloadXML.DownlodToPC(LocalXMLPath, LanguageResManager.GetResourceValue("Url_Xml_imobile")) && File.Exists(LocalXMLPath))
            {
                try
                {
                    ParseWebXml(LocalXMLPath,true);
                }
                catch
                {
                    ADList = null;
                }
                DownloadADImage();
            }
        }

        /// <summary>
        /// Parses the remote XML in one of two modes. With needAD true it rebuilds ADList from
        /// Root/Ad/pic and still returns false, because that branch has no true return. With needAD
        /// false it picks the first Packs element whose visitor attribute matches the OS bitness,
        /// fills UrlDics with Md5→Url pairs from its Pack children, and returns true if there was
        /// at least one. A missing element or attribute raises NullReferenceException, which
        /// callers catch.
        /// </summary>
        private bool ParseWebXml(string filepath,bool needAD)
        {
            if (File.Exists(filepath))
            {
                XDocument doc = XDocument.Load(filepath);
                if (needAD)
                {
                    if (ADList == null)
                    {
                        ADList = new List<ADInfo>();
                    }
                    else
                    {
                        ADList.Clear();
                    }
                    // Counts from 1, so three pic elements get ADIDs 1, 2 and 3 and later cache as
                    // 1.png, 2.png and 3.png.
                    int i = 0;
                    foreach (var item in doc.Root.Element("Ad").Elements("pic"))
                    {
                        i = i + 1;
                        ADInfo ad = new ADInfo() { ADID = i, ADPictrueUrl = item.Element("Url").Value.Trim(), ADProductUrl = item.Element("Des").Value.Trim() };
                        ADList.Add(ad);
                    }
                }
                else
                {
                    // The 64-bit branch clears and reuses an existing dictionary, while the 32-bit
                    // branch always allocates a new one. Either way the list holds only the
                    // entries from this parse.
                    if (Win32API.Is64Bit())
                    {
                        var pack = from e in doc.Root.Elements("Packs")
                                   where (e.Attribute("visitor").Value.Trim() == "64systembit")
                                   select e;
                        // Only the first matching Packs element is used. Later Packs elements with
                        // the same visitor value are ignored.
                        if (pack != null && pack.Count() > 0)
                        {
                            var files = from ee in pack.First().Elements("Pack")
                                        select ee;
                            if (files != null && files.Count() > 0)
                            {
                                if (UrlDics == null)
                                {
                                    UrlDics = new Dictionary<string, string>();
                                }
                                else
                                {
                                    UrlDics.Clear();
                                }
                                foreach (var file in files)
                                {
                                    UrlDics.Add(file.Element("Md5").Value.Trim(), file.Element("Url").Value.Trim());
                                }
                                return true;
                            }
                        }
                    }
                    else
                    {
                        var pack = from e in doc.Root.Elements("Packs")
                                   where (e.Attribute("visitor").Value.Trim() == "32systembit")
                                   select e;
                        if (pack != null && pack.Count() > 0)
                        {
                            var files = from ee in pack.First().Elements("Pack")
                                        select ee;
                            if (files != null && files.Count() > 0)
                            {

                                UrlDics = new Dictionary<string, string>();
                                foreach (var file in files)
                                {
                                    UrlDics.Add(file.Element("Md5").Value.Trim(), file.Element("Url").Value.Trim());
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            // Returned when the file is missing, in ad mode, or when no matching Packs element
            // with Pack children exists.
            return false;
        }

        /// <summary>
        /// 下载广告图
        /// </summary>
        private void DownloadADImage()
        {
            if (ADList != null && ADList.Count() > 0)
            {
                string cachePicPath = CommonTools.GetAdPictrueCachePath();
                foreach (var item in ADList)
                {
                    DownloadWebFile picDownloadTool = new DownloadWebFile();
                    System.GC.Collect();
                    string picLocalPath = IOPath.Combine(cachePicPath, item.ADID.ToString() + ".png");
                    if (picDownloadTool.DownlodToPC(picLocalPath, item.ADPictrueUrl) && File.Exists(picLocalPath))
                    {
                        item.ADPictruePath = picLocalPath;
                    }
                }
                if (ADList.Count == 1)
                {
                    if (!string.IsNullOrEmpty(ADList.First().ADPictruePath))
                    {
                        ADPictruePath = ADList.First().ADPictruePath;
                    }
                }
                else if (ADList.Where(ad => !string.IsNullOrEmpty(ad.ADPictruePath)).Count() == ADList.Count())
                {

                    // Starts at the first ad, so the first timer tick moves to index 1.
                    currentAdPicIndex = 0;
                    ADPictruePath = ADList.First().ADPictruePath;
                    // The 3000 ms interval on System.Timers.Timer raises Elapsed on a thread-pool
                    // thread every three seconds, calling timer_Elapsed.
                    timer = new System.Timers.Timer();
                    timer.Start();
                    timer.Interval = 3000;
                    timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                }
            }
        }

        /// <summary>
        /// Advances the ad index cyclically and shows that ad's cached image. With three ads the
        /// index goes 1, 2, then wraps to 0. Any exception, for example from ADList changing
        /// underneath, is swallowed so the timer keeps running.
        /// </summary>
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if (ADList != null && ADList.Count() > 0)
                {
                    currentAdPicIndex = currentAdPicIndex + 1;

                    if (currentAdPicIndex == ADList.Count())
                    {
                        currentAdPicIndex = 0;
                    }
                    ADPictruePath = ADList[currentAdPicIndex].ADPictruePath;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Performs the same package parsing as ParseWebXml with needAD false, but always allocates
        /// a new UrlDics. It returns true when the Packs element matching the OS bitness has at
        /// least one Pack child.
        /// </summary>
        private bool ParseXml(string filepath)
        {
            if (File.Exists(filepath))
            {
                XDocument doc = XDocument.Load(filepath);
                if (Win32API.Is64Bit())
                {
                    var pack =from e in doc.Root.Elements("Packs")
                              where (e.Attribute("visitor").Value.Trim() == "64systembit")
                              select e;
                    if (pack != null && pack.Count() > 0)
                    {
                        var files = from ee in pack.First().Elements("Pack")
                                    select ee;
                        if (files != null && files.Count() > 0)
                        {
                            UrlDics = new Dictionary<string, string>();
                            foreach (var file in files)
                            {
                                UrlDics.Add(file.Element("Md5").Value.Trim(), file.Element("Url").Value.Trim());
                            }
                            return true;
                        }
                    }
                }
                else
                {
                    var pack = from e in doc.Root.Elements("Packs")
                               where (e.Attribute("visitor").Value.Trim() == "32systembit")
                               select e;
                    if (pack != null && pack.Count() > 0)
                    {
                        var files = from ee in pack.First().Elements("Pack")
                                    select ee;
                        if (files != null && files.Count() >0)
                        {
                            UrlDics = new Dictionary<string, string>();
                            foreach(var file in files)
                            {
                                UrlDics.Add(file.Element("Md5").Value.Trim(),file.Element("Url").Value.Trim());
                            }
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fallback when no usable URL list exists. It takes the 32-bit or 64-bit installer URL
        /// from the language resources and passes fixeURL true, so completion goes to
        /// FixedDownLoadCompleted, which checks the MD5 against a resource value instead of
        /// UrlDics.
        /// </summary>
        private void DownloadByFixedURL()
        {
            if (!Win32API.Is64Bit())//32位系统
            {
                DownloadFileFromWeb(LanguageResManager.GetResourceValue("Url_SetupFile_itunes32"), true);
            }
            else
            {
                DownloadFileFromWeb(LanguageResManager.GetResourceValue("Url_SetupFile_itunes64"), true);
            }
        }

        /// <summary>
        /// Starts one package download. It empties the download cache folder, detaches and cancels
        /// any previous downloader, creates a new one wired to the completion handler chosen by
        /// fixeURL and to the progress handlers, and downloads into the cache on a new thread under
        /// the name GetNameByPath derives from the URL. An empty or null URL does nothing, leaving
        /// the progress page unchanged.
        /// </summary>
        private void DownloadFileFromWeb(string url, bool fixeURL)
        {
            if (!string.IsNullOrEmpty(url))
            {
                string localDirector = CommonTools.GetDownloadFileCachePath();
                CommonTools.ClearDirectoryContent(localDirector, false);
                // Both completion handlers are removed before Cancel, so a cancelled previous
                // download cannot re-enter the completion logic or touch the new attempt.
                if (dowloadTool != null)
                {
                    try
                    {
                        dowloadTool.progressCompleted -= new DownloadWebFile.ProgressCompleted(DownLoadPackCompleted);
                        dowloadTool.progressCompleted -= new DownloadWebFile.ProgressCompleted(FixedDownLoadCompleted);
                        dowloadTool.progressRate -= new DownloadWebFile.ProgressRate(GetDownloadRate);
                        dowloadTool.progressValue -= new DownloadWebFile.ProgressValue(GetDownloadedValue);
                        dowloadTool.progressMessage -= new DownloadWebFile.ProgressMessage(GetDownloadMessage);
                        dowloadTool.Cancel();
                        dowloadTool = null;
                    }
                    catch { }
                }
                dowloadTool = new DownloadWebFile();
                if (fixeURL)
                {
                    dowloadTool.progressCompleted += new DownloadWebFile.ProgressCompleted(FixedDownLoadCompleted);
                }
                else
                {
                    dowloadTool.progressCompleted += new DownloadWebFile.ProgressCompleted(DownLoadPackCompleted);
                }
                dowloadTool.progressRate += new DownloadWebFile.ProgressRate(GetDownloadRate);
                dowloadTool.progressValue += new DownloadWebFile.ProgressValue(GetDownloadedValue);
                dowloadTool.progressMessage += new DownloadWebFile.ProgressMessage(GetDownloadMessage);

                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Downloading");
                }));
                // DownlodToPC blocks this worker thread for the whole transfer. Results arrive
                // only through the progress and completion events subscribed above.
                Thread thread = new Thread(delegate()
                {
                    dowloadTool.DownlodToPC(IOPath.Combine(localDirector, CommonTools.GetNameByPath(url)), url);
                });
                thread.Start();
            }
        }

        /// <summary>
        /// 文件size格式化
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        private string RateConvert(long rate)
        {
            if (rate >= 1048576 * 1024)
            {
                double value = Convert.ToDouble(rate) / Convert.ToDouble(1048576 * 1024);
                return value.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_Gbs");
            }
            if (rate >= 1048576)
            {
                double value = Convert.ToDouble(rate) / Convert.ToDouble(1048576);
                return value.ToString("0.00") + " " + LanguageResManager.GetResourceValue("Capacity_Mbs");
            }
            else if (rate >= 1024)
            {
                double value = Convert.ToDouble(rate) / Convert.ToDouble(1024);
                return value.ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_Kbs");
            }
            else
            {
                return Convert.ToDouble(rate).ToString("0") + " " + LanguageResManager.GetResourceValue("Capacity_bs");
            }
        }

        /// <summary>
        /// 监听download速度
        /// </summary>
        /// <param name="rate"></param>
        private void GetDownloadRate(long rate)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                DownloadSpeedTx = RateConvert(rate);
            }));
        }
        /// <summary>
        /// 监听是否加载完成
        /// </summary>
        /// <param name="value"></param>
        private void GetDownloadedValue(double value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                DownLoadCompletedWidth = (value * mainWindow.progressBar.ActualWidth) / 100;
                DownloadRatioTx = ((int)value).ToString() + "%";
            }));
        }
        /// <summary>
        /// 监听已经下载的大小
        /// </summary>
        /// <param name="value"></param>
        private void GetDownloadMessage(string value)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                DownloadCompletedTx = value;
            }));
        }

        /// <summary>
        /// Completion handler for list-based downloads. If the result is not a valid web file, it
        /// tries the next URL by position. If the file is valid but the download broke, it reports
        /// an interruption. If both succeeded, a worker thread checks the signer, then compares the
        /// MD5 with the key at index step-1, then installs. Example with two URLs: the first
        /// attempt makes step 1, and since the count 2 is greater than 1, URL index 1 is tried
        /// next. That attempt makes step 2, and since 2 &gt; 2 is false, it ends with the
        /// download-failed message.
        /// </summary>
        private void DownLoadPackCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath)
        {
            // Incremented before anything else, so step-1 below names the file that just finished
            // and step names the next candidate.
            downloadUrlStep = downloadUrlStep + 1;
            // Detaching and clearing the field right away means a Cancel click during verification
            // finds no downloader. It also means DownloadFileFromWeb will not cancel this finished
            // instance.
            dowloadTool.progressCompleted -= new DownloadWebFile.ProgressCompleted(DownLoadPackCompleted);
            dowloadTool.progressRate -= new DownloadWebFile.ProgressRate(GetDownloadRate);
            dowloadTool.progressValue -= new DownloadWebFile.ProgressValue(GetDownloadedValue);
            dowloadTool.progressMessage -= new DownloadWebFile.ProgressMessage(GetDownloadMessage);
            dowloadTool = null;
            if (checkedWebFileSuccess)//下載的是否是有效文件
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (downloadSuccess)
                    {
                        // Dispatcher.Invoke called from the UI thread runs at once. The hashing
                        // and installing still move to a separate worker thread so the window
                        // stays responsive.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Thread thread = new Thread(delegate()
                            {
                                bool downAndInstall = false;
                                if (System.IO.File.Exists(filepath))
                                {
                                    if (UrlDics != null)
                                    {
                                        // Guards the step-1 index into UrlDics. A list that is
                                        // shorter than expected counts as a damaged download.
                                        if (UrlDics.Count() > downloadUrlStep - 1)
                                        {

                                            // The signer check runs before the MD5 comparison. An
                                            // unsigned or wrongly signed file never reaches
                                            // hashing.
                                            if (!CommonTools.GetNameOfSigner(filepath, "Apple Inc."))
                                            {
                                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                {
                                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                                }));
                                            }
                                            else if (CommonTools.GetFileMd5(filepath).Trim().ToLower().Equals(UrlDics.ElementAt(downloadUrlStep - 1).Key.ToString().Trim().ToLower()))
                                            {
                                                // Reached when the file's MD5, trimmed and
                                                // lowercased, matches the expected key compared the
                                                // same way. AfterDownload(true) clears the speed
                                                // text, and DecompressAndInstall then switches to
                                                // the install layout.
                                                downAndInstall = true;
                                               
                                                AfterDownload(true);
                                                if (DecompressAndInstall(filepath))
                                                {
                                                    AfterInstall(true);
                                                }
                                                else
                                                {
                                                    AfterInstall(false);
                                                }
                                              
                                            }
                                            else//比对MD5
                                            {
                                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                                                        {
                                                                                                                            ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_MD5_NotMached");
                                                                                                                        }));
                                            }
                                        }
                                        else
                                        {
                                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                            {
                                                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                        {
                                            ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                        }));
                                    }
                                }
                                else
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                    }));
                                }
                                // Every path that did not reach installation ends here, so a
                                // failed check always leaves the Back button visible next to its
                                // specific message.
                                if (!downAndInstall)
                                    AfterDownload(false);
                            });
                            thread.Start();
                        }));


                           
                    }
                    else
                    {
                        // The server answered with a valid file, but the transfer did not
                        // complete, so no other URL is tried.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ProgressMessageTx = ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Download_Interrupted");
                        }));
                        AfterDownload(false);
                    }
                }));
            }
            else
            {
                // A download that was not a valid web file moves on to the next URL in the list,
                // if any remains. Otherwise the whole download fails.
                if (UrlDics != null && UrlDics.Count > downloadUrlStep)
                {
                    DownloadFileFromWeb(UrlDics.ElementAt(downloadUrlStep).Value, false);

                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                            {
                                                                                                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Download_Failed");
                                                                                            }));
                    AfterDownload(false);
                }
            }
            
        }
        //监听下载是否完成
        //true==》MD5 ==》true==》下载成功 
        //                |==》false==》失败
        //      |==》false==》失败
        private void FixedDownLoadCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath)
        {
            // Handles completion of a fixed-URL download the same way as the list-based handler.
            // There is no retry list, so an invalid web file fails immediately.
            dowloadTool.progressCompleted -= new DownloadWebFile.ProgressCompleted(FixedDownLoadCompleted);
            dowloadTool.progressRate -= new DownloadWebFile.ProgressRate(GetDownloadRate);
            dowloadTool.progressValue -= new DownloadWebFile.ProgressValue(GetDownloadedValue);
            dowloadTool.progressMessage -= new DownloadWebFile.ProgressMessage(GetDownloadMessage);
            dowloadTool = null;
            if (checkedWebFileSuccess)//下載的是否是有效文件
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (downloadSuccess)
                    {

                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                        Thread thread = new Thread(delegate()
                        {
                            bool downAndInstall = false;
                            if (System.IO.File.Exists(filepath))
                            {
                                //比对MD5
                                string expectedMd5 = LanguageResManager.GetResourceValue("MD5_itunes32");
                                // The expected hash defaults to the 32-bit resource value and is
                                // replaced on 64-bit systems, matching the URL choice in
                                // DownloadByFixedURL.
                                if (Win32API.Is64Bit())
                                {
                                    expectedMd5 = LanguageResManager.GetResourceValue("MD5_itunes64");
                                }
                                if (!CommonTools.GetNameOfSigner(filepath, "Apple Inc."))
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                    }));
                                }
                                else if (CommonTools.GetFileMd5(filepath).Trim().ToLower().Equals(expectedMd5.Trim().ToLower()))
                                {
                                    downAndInstall = true;
                                    
                                    AfterDownload(true);
                                    if (DecompressAndInstall(filepath))
                                    {
                                        AfterInstall(true);
                                    }
                                    else
                                    {
                                        AfterInstall(false);
                                    }
                                    
                                }
                                else//比对MD5
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_MD5_NotMached");
                                    }));
                                }
                            }
                            else
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DownloadFile_Damaged");
                                }));
                            }
                            // Reached after a signer failure, an MD5 mismatch or a missing file.
                            // Each has already set its own message, and this only switches the
                            // footer to Back.
                            if (!downAndInstall)
                                AfterDownload(false);
                        });
                        thread.Start();
                    }));

                    }
                    else
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Download_Interrupted");
                        }));
                        AfterDownload(false);
                    }
                }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Download_Failed");
                }));
                AfterDownload(false);
            }
        }

        #endregion

        #region Decompress

        /// <summary>
        /// Called on worker threads. It switches the UI to the install layout and disables Cancel,
        /// since MSI installs cannot be stopped. It extracts the package into an emptied cache
        /// folder and runs the MSI files in a fixed order. It returns true only when one of the two
        /// complete install sequences succeeds. Every false return leaves a message explaining
        /// which stage failed.
        /// </summary>
        private bool DecompressAndInstall(string filepath)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                    {
                                                                                        ShowProgressPage(false);
                                                                                        IsCancelBtEnable = false;
                                                                                    }));

            // The file can disappear between the download check and here. If it does, the
            // not-exist message is shown.
            if (System.IO.File.Exists(filepath))
            {
                string decompressPath = CommonTools.GetDecompressCachePath();
                CommonTools.ClearDirectoryContent(decompressPath, false);
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Extracting");
                }));

                string[] decompressFilesPath = null;

                try
                {
                    Com7zHelpers.getInstence().DeCompress(filepath,decompressPath,1);
                    // Directory.GetFiles lists only the top level of the folder and returns full
                    // paths, so the Contains checks below require the MSI files at the top level
                    // with exactly these names, compared case-sensitively.
                    decompressFilesPath = System.IO.Directory.GetFiles(decompressPath);
                }
                catch { decompressFilesPath = null; }
                if (decompressFilesPath != null && decompressFilesPath.Count() > 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Extract_Completed");
                    }));

                    string AppleApplicationSupport = IOPath.Combine(decompressPath, "AppleApplicationSupport.msi");
                    string AppleApplicationSupport64 = IOPath.Combine(decompressPath, "AppleApplicationSupport64.msi");
                    string AppleMobileDeviceSupport = IOPath.Combine(decompressPath, "AppleMobileDeviceSupport.msi");

                    // On 64-bit systems both application-support MSIs must be present. The plain
                    // one is installed, then the 64 variant, and their results only change
                    // messages. Success here needs the extra 6464-named device MSI to install, and
                    // this path skips CheckDllPathAndSigner. Otherwise control falls through to
                    // the general sequence below using the 64-named device MSI.
                    if (Win32API.Is64Bit())
                    {
                        AppleMobileDeviceSupport = IOPath.Combine(decompressPath, "AppleMobileDeviceSupport64.msi");
                        string AppleMobileDeviceSupport64 = IOPath.Combine(decompressPath, "AppleMobileDeviceSupport6464.msi");

                        if (decompressFilesPath.Contains(AppleApplicationSupport64) && decompressFilesPath.Contains(AppleApplicationSupport))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Application");
                            }));
                            if (CommonTools.Install(AppleApplicationSupport))
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Application");
                                }));
                            }
                            if (CommonTools.Install(AppleApplicationSupport64))
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_MobieDevice");
                                }));
                            }

                            if (decompressFilesPath.Contains(AppleMobileDeviceSupport64))
                            {
                                if (CommonTools.Install(AppleMobileDeviceSupport64))
                                {
                                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                    {
                                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Success");
                                    }));
                                    return true;
                                }
                            }
                        }
                    }

                    // General sequence: the device-support MSI must exist and so must the
                    // application-support MSI. The device MSI installs first, then application
                    // support, and finally the installed DLLs must pass the signer check. A
                    // failure at any step shows the install-failed message.
                    if (decompressFilesPath.Contains(AppleMobileDeviceSupport))
                    {
                        if (decompressFilesPath.Contains(AppleApplicationSupport))
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_MobieDevice");
                            }));
                            if (CommonTools.Install(AppleMobileDeviceSupport))
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Application");
                                }));
                                if (CommonTools.Install(AppleApplicationSupport))
                                {
                                    if (CheckDllPathAndSigner())
                                    {
                                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                        {
                                            ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Success");
                                        }));

                                        return true;
                                    }
                                }
                            }

                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Install_Failed");
                            }));
                        }
                        else
                        {
                            // The device MSI is present but application support is missing, so the
                            // package counts as damaged.
                            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                             {
                                 ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DriverFile_Damaged");
                             }));
                        }
                    }
                    else
                    {
                        // Without the device MSI for this OS bitness, the package is reported as
                        // built for the other architecture.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                if (Win32API.Is64Bit())
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_NotMatch_64");
                                }
                                else
                                {
                                    ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_NotMatch_32");
                                }
                            }));
                    }
                }
                else
                {
                    // Extraction threw, or it produced no files at the top level of the cache
                    // folder.
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Extract_Failed");
                    }));
                }
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                                                        {
                                                                                            ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_DriverFile_NotExist");
                                                                                        }));
            }
            return false;
        }
        #endregion

        #region Public Utilities

        /// <summary>
        /// 显示进度条界面
        /// </summary>
        /// <param name="download">true==》显示下載進度，false==》顯示安裝進度</param>
        private void ShowProgressPage(bool download)
        {
            SetButtonVisibility(ButtonType.Cancel);

            DownloadCompletedTx = "";
            DownloadSpeedTx = "";
            DownloadRatioTx = "";
            ProgressMessageTx = "";
            DownLoadCompletedWidth = 0;
            IsCancelBtEnable = true;

            FunctionViewVisbility = System.Windows.Visibility.Collapsed;
            ProsessViewVisibility = System.Windows.Visibility.Visible;

            if (download)
            {
                ProgressMessageTx = LanguageResManager.GetResourceValue("Msg_Download_Prepare");
                DownloadSpeedTx = LanguageResManager.GetResourceValue("Msg_Loading");
                DownloadCompletedTx = LanguageResManager.GetResourceValue("Msg_Loading");
                DownloadDetailVisbility = System.Windows.Visibility.Visible;
                InstallDetailVisbility = System.Windows.Visibility.Hidden;
            }
            else
            {
                DownloadDetailVisbility = System.Windows.Visibility.Hidden;
                InstallDetailVisbility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// 监测dll是否完整，是否被破坏
        /// </summary>
        /// <returns></returns>
        private bool CheckDllPathAndSigner()
        {
            bool success = false;
            try
            {
                CommonTools.GetiTunesDllsPath(out iTunesMobileDeviceDllPath, out AirTrafficHostDllPath, out AppleMobileBackupExePath, out CoreFoundationDllPath);
                string SignerName = "Apple Inc.";
                if (string.IsNullOrEmpty(iTunesMobileDeviceDllPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(AirTrafficHostDllPath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(AppleMobileBackupExePath))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CoreFoundationDllPath))
                {
                    return false;
                }

                if (!CommonTools.GetNameOfSigner(iTunesMobileDeviceDllPath, SignerName))
                {
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(AirTrafficHostDllPath, SignerName))
                {
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(AppleMobileBackupExePath, SignerName))
                {
                    return false;
                }
                if (!CommonTools.GetNameOfSigner(CoreFoundationDllPath, SignerName))
                {
                    return false;
                }

                success = true;
            }
            catch
            {
                success = false;
            }

            return success;
        }
        #endregion

        /// <summary>
        /// Opens the product link of the ad currently shown. It matches on the cached image path,
        /// which is unique per ad because the file is named by ADID. It does nothing when no image
        /// is shown or no ad matches.
        /// </summary>
        public void AdClick()
        {
            if (!string.IsNullOrEmpty(ADPictruePath))
            {
                if (ADList != null && ADList.Count() > 0)
                {
                    var ads = from ad in ADList
                              where ad.ADPictruePath == ADPictruePath
                              select ad;
                    if (ads != null && ads.Count() > 0)
                    {
                        CommonTools.OpenURL(ads.First().ADProductUrl);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the five cache folders: ad images, extraction, XML, library resources and
        /// downloads. The startup thread calls it before the XML is fetched.
        /// </summary>
        public void ClearAllCachePath()
        {
            //清理所有缓存路径
            CommonTools.ClearDirectoryContent(CommonTools.GetAdPictrueCachePath(), false);
            CommonTools.ClearDirectoryContent(CommonTools.GetDecompressCachePath(), false);
            CommonTools.ClearDirectoryContent(CommonTools.GetiMobieXMLCachePath(), false);
            CommonTools.ClearDirectoryContent(CommonTools.GetLibResourceCachePath(), false);
            CommonTools.ClearDirectoryContent(CommonTools.GetDownloadFileCachePath(), false);
        }
        #region 按钮点击事件
        /// <summary>
        /// 底部按钮系列方法
        /// </summary>
        /// <param name="type"></param>
        private void ButtonMethod(ButtonType type)
        {
            if (type == ButtonType.Back)
            {
                FunctionViewVisbility = System.Windows.Visibility.Visible;
                ProsessViewVisibility = System.Windows.Visibility.Hidden;
            }
            else if (type == ButtonType.Ok)
            {
                mainWindow.Close();
            }
            else
            {
                isprepareCancel = true;
                FunctionViewVisbility = System.Windows.Visibility.Visible;
                ProsessViewVisibility = System.Windows.Visibility.Hidden;
                if (dowloadTool != null)
                {
                    dowloadTool.Cancel();
                }
            }
        }

        /// <summary>
        /// 更改按鈕狀態
        /// </summary>
        /// <param name="type"></param>
        private void SetButtonVisibility(ButtonType type)
        {
            if (type == ButtonType.Back)
            {
                OkVisibility = System.Windows.Visibility.Collapsed;
                CancelVisibility = System.Windows.Visibility.Collapsed;
                BackVisibility = System.Windows.Visibility.Visible;
            }
            else if (type == ButtonType.Ok)
            {
                CancelVisibility = System.Windows.Visibility.Collapsed;
                BackVisibility = System.Windows.Visibility.Collapsed;
                OkVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                BackVisibility = System.Windows.Visibility.Collapsed;
                OkVisibility = System.Windows.Visibility.Collapsed;
                CancelVisibility = System.Windows.Visibility.Visible;
            }
        }

        #endregion

    }
}
