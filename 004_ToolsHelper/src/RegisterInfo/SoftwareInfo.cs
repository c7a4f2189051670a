/*
 * Holds one shared, static picture of the running edition: its features, the iTunes and iOS
 * version ranges it accepts, where the device libraries live, and whether it is registered. The
 * first getInstence call runs setup in a fixed order. InitProgramInfo maps ProgramAppName and
 * IsProProduct to an edition and feature set, builds the keygen table and reads or creates the
 * registration ini. GetSystemiTunesVersion reads the installed iTunes file version, and
 * LoadMobieMiddleDLL resolves library paths and checks the signatures of bundled copies. The
 * version checks then compare the installed version with the edition's ranges, and the licence
 * lookups turn a register code into the licence string to keep.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Diagnostics;
using System.Collections.Generic;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ToolsHelper.Entity;
using ToolsHelper.KeygenKey;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// Every field is static and the instance properties only read or write those fields, so all
    /// instances and the static members share one state; the private constructor leaves getInstence
    /// as the way to get an instance.
    /// </summary>
    public class SoftwareInfo
    {
        private static SoftwareInfo _instence = null;
        private static LicenseInfoEntity licenseInfo = null;
        /// <summary>
        /// Filled on first use by SearchAndReplaceLicense: edition name, then licence type name,
        /// then the register codes listed for that type.
        /// </summary>
        private static Dictionary<string, Dictionary<string, List<string>>> serialNumberDic = null;
        /// <summary>
        /// Built once by InitProgramInfo and read by GetKeygenLicense; it holds one licence string
        /// per paid type for three of the editions, so lookups for any other edition find nothing.
        /// </summary>
        private static Dictionary<AppNameEnum, Dictionary<ProgramType, string>> serialKeygenDic = null;
        private static string _calrivioDevicePath = "";

        public static string RunIncName = "calriVio";
        public static string ProgramVersion = "";
        public static string ReleaseDate = "";
        public static string RegFilePath = "";
        /// <summary>
        /// InitProgramInfo appends to this list and never clears it, so the list gains five entries
        /// every time that method runs.
        /// </summary>
        private static List<string> _calrivioConfigList = new List<string>();
        private static string _defCigPath = "http://203.0.113.61";
        private static int itunesCigOffset = 0;
        public static bool IsDownloadCig = false;

        /// <summary>
        /// Replaced with a new object each time InitSoftwareFunc runs; its AppType is set
        /// afterwards by InitProgramInfo.
        /// </summary>
        private static ProgramInfo _programBaseInfo = null;
        public static bool IsRegister = false;
        public static bool isOutDate = false;
        public static bool isCustomVersion = false;
        private static string _releaseTime = "";
        private static string _appName = "";
        private static string _productName = "";
        private static string _versionNumber = "";
        private static bool _isSupportFileSystem = false;
        private static bool _isSupportIPod = false;
        private static bool _isSupportWifi = false;
        private static bool _isSupportIOS = false;
        private static bool _isSupportJailbreak = false;
        private static bool _isSupportMultiDevice = false;
        private static bool _isSupportiTunesLib = false;
        private static bool _isSupportStorage = false;
        private static bool _isSupportAth = false;
        private static bool _isSupportConverter = false;
        private static bool _isSupportMedia = false;
        private static bool _isSupportApp = false;
        private static bool _isProSplitFree = false;
        /// <summary>
        /// How many items an unregistered copy may export from, and import to, each device.
        /// </summary>
        private static int _exportNum = 20;
        private static int _importNum = 20;
        private static string _iTunesSupportMaxVersion = "";
        private static string _iTunesSupportMinVersion = "";
        private static string _systemiTunesVersion = "";
        private static string _iosSupportMaxVersion = "";
        private static string _athSetupPath = "";
        /// <summary>
        /// Set by InitSoftwareFunc from IsProProduct, and it decides in InitProgramInfo whether the
        /// edition is treated as Free or Charge.
        /// </summary>
        private static bool _isNeedRegister = false;
        private static bool _isNeedUpgrade = false;
        private static string itunesMobileDeviceDllPath = "";
        private static string coreFoundationDevicePath = "";
        private static string airTrafficHostDllPath = "";
        private static string itunesDllPath = "";
        private static bool selfDll = false;
        private static bool isFull = false;
        private static bool isInstalliTunes = false;
        private static bool isNotWork = true;

        private SoftwareInfo() 
        { 
        }
        /// <summary>
        /// Set ProgramAppName, and IsProProduct where it matters, before the first call:
        /// InitSoftwareFunc calls ToLower on ProgramAppName, which throws on null, and the register
        /// flag is copied from IsProProduct. Later calls return the same instance without redoing
        /// setup.
        /// </summary>
        public static SoftwareInfo getInstence()
        {
            if (_instence == null)
            {
                _instence = new SoftwareInfo();
                // Runs first because it chooses the edition and its version ranges; the two steps
                // after it only gather facts about the machine.
                InitProgramInfo();
                GetSystemiTunesVersion();
                LoadMobieMiddleDLL();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }
        private static void LoadMobieMiddleDLL()
        {
            try
            {
                // Paths come back through out parameters, and any of them may be empty, which the
                // next check allows for.
                CommonTools.GetDigitalSignatureDllPath(out itunesMobileDeviceDllPath, out airTrafficHostDllPath, out itunesDllPath);
                if (!string.IsNullOrEmpty(itunesMobileDeviceDllPath) && System.IO.File.Exists(itunesMobileDeviceDllPath))
                {
                    // The bitness flag follows the folder the library was found in, e.g. a path
                    // under C:\Program Files (x86)\ gives true; when the library file is missing
                    // the flag keeps its earlier value.
                    if (itunesMobileDeviceDllPath.Contains("Program Files (x86)"))
                    {
                        IsProgram32 = true;
                    }
                    else
                    {
                        IsProgram32 = false;
                    }
                }
                // Registry.GetValue returns null when the key or value is absent, so
                // coreFoundationDevicePath can be null rather than empty.
                string mobileDllDir = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Application Support", "InstallDir", null);
                coreFoundationDevicePath = mobileDllDir;
                string selfItunesMobileDevicePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");
                string selfAirTrafficHostPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AirTrafficHost.dll");
                _athSetupPath = GetATHSetupPath();
                // Bundled copies beside the executable count as the tool's own only when both
                // files exist and both carry the expected signer name; if both exist but either
                // signature check fails, isFull is set true instead.
                if (System.IO.File.Exists(selfItunesMobileDevicePath) && System.IO.File.Exists(selfAirTrafficHostPath))
                {
                    selfDll = CommonTools.GetNameOfSigner(selfItunesMobileDevicePath, "calriVio Inc.") && CommonTools.GetNameOfSigner(selfAirTrafficHostPath, "calriVio Inc.");
                    if (!selfDll)
                    {
                        isFull = true;
                    }
                    else
                    {
                        isFull = false;
                    }
                }
                else
                {
                    // With a bundled file missing, isFull is not touched and keeps its earlier
                    // value.
                    selfDll = false;
                }
                // It sits inside the try, so an exception in any step above skips it and leaves
                // the log path as it was.
                SetCalrivioLogPath();
            }
            catch (System.Exception ex)
            {
                LogMessager.WriteInfo("Get iTunesMobileDevice.dll Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Builds the expected ATH.exe path from the Mobile Device Support install folder, mapped
        /// into the 32-bit Program Files tree; the file's existence is not checked.
        /// </summary>
        private static string GetATHSetupPath()
        {
            string ATH_Path = "";
            string iTunesPath32 = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Apple Inc.\Apple Mobile Device Support", "InstallDir", null);
            if (!string.IsNullOrEmpty(iTunesPath32))
            {
                // For example C:\Program Files\Common Files\Apple\Mobile Device Support\ becomes
                // C:\Program Files (x86)\Common Files\Apple\Mobile Device Support\, and ATH.exe is
                // appended to that.
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("CommonProgramFiles(x86)")) && !iTunesPath32.Contains("Program Files (x86)"))
                {
                    iTunesPath32 = iTunesPath32.Replace("Program Files", "Program Files (x86)");
                }
                ATH_Path = Path.Combine(iTunesPath32, "ATH.exe");
            }
            else
            {
                // Without the registry value, the CommonProgramFiles(x86) variable, which 64-bit
                // Windows defines, is tried first and a fixed default path is used last.
                iTunesPath32 = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                if (string.IsNullOrEmpty(iTunesPath32))
                { iTunesPath32 = @"C:\Program Files (x86)\Common Files"; }
                ATH_Path = Path.Combine(iTunesPath32, @"Apple\Mobile Device Support\ATH.exe");
            }
            return ATH_Path;
        }
        /// <summary>
        /// Ensures an ErrorLog folder under the app data path and points CalrivioDevicePath at a log
        /// file in it; if app data is empty or anything throws, the path keeps its earlier value.
        /// </summary>
        private static void SetCalrivioLogPath()
        {
            try
            {
                string appData = CommonTools.GetAPPDATAPath();
                if (!string.IsNullOrEmpty(appData))
                {
                    string calrivioLog =System.IO.Path.Combine(appData, "ErrorLog");
                    if (!System.IO.Directory.Exists(calrivioLog))
                    {
                        System.IO.Directory.CreateDirectory(calrivioLog);
                    }
                    _calrivioDevicePath = System.IO.Path.Combine(calrivioLog,"imobiledevice.log");
                }
            }
            catch (Exception) { }
        }
        public static string CalrivioDevicePath
        {
            get { return _calrivioDevicePath; }
            set { _calrivioDevicePath = value;}
        }
        /// <summary>
        /// Set by LoadMobieMiddleDLL only when the device library is found; false until then.
        /// </summary>
        public static bool IsProgram32 { get;set; }
        public static string StartupPath { get; set; }
        public static List<string> CalrivioConfigList
        {
            get { return _calrivioConfigList; }
            set { _calrivioConfigList = value; }
        }
        public static string DefCigPath
        {
            get { return _defCigPath; }
            set { _defCigPath = value; }
        }
        public static int iTunesCigOffset
        {
            get { return itunesCigOffset; }
            set { itunesCigOffset = value; }
        }
        
        public static string ProgramAppName
        {
            get;
            set;
        }

        /// <summary>
        /// ProgramBaseInfo through IsNotWork are instance properties over static fields, so a
        /// setter on one instance changes the value for every caller.
        /// </summary>
        public ProgramInfo ProgramBaseInfo
        {
            get { return _programBaseInfo; }
        }
        public string ReleaseTime
        {
            get { return _releaseTime; }
        }
        public string AppName
        {
            get { return _appName; }
        }
        public string ProductName
        {
            get { return _productName; }
        }
        
        public string VersionNumber
        {
            get { return _versionNumber; }
        }

        public bool IsSupportFileSystem
        {
            get { return _isSupportFileSystem; }
        }
        public bool IsSupportIPod
        {
            get { return _isSupportIPod; }
        }
        public bool IsSupportWifi
        {
            get { return _isSupportWifi; }
        }

        public bool IsSupportIOS
        {
            get { return _isSupportIOS; }
        }
        public bool IsSupportJailbreak
        {
            get { return _isSupportJailbreak; }
            set { _isSupportJailbreak = value; }
        }
        public bool IsSupportMultiDevice
        {
            get { return _isSupportMultiDevice; }
        }
        public bool IsSupportiTunesLib
        {
            get { return _isSupportiTunesLib; }
        }
        public bool IsSupportStorage
        {
            get { return _isSupportStorage; }
        }
        public bool IsSupportAth
        {
            get { return _isSupportAth; }
            set { _isSupportAth = value; }
        }
        public bool IsSupportConverter
        {
            get { return _isSupportConverter; }
            set { _isSupportConverter = value; }
        }
        public bool IsSupportMedia
        {
            get { return _isSupportMedia; }
        }
        public bool IsSupportApp
        {
            get { return _isSupportApp; }
        }
        public bool IsProSplitFree
        {
            get { return _isProSplitFree; }
            set { _isProSplitFree = value; }
        }
        public int ExportNum
        {
            get { return _exportNum; }
        }
        public int ImportNum
        {
            get { return _importNum; }
        }

       
        public string ITunesSupportMaxVersion
        {
            get { return _iTunesSupportMaxVersion; }
        }
        public string ITunesSupportMinVersion
        {
            get { return _iTunesSupportMinVersion; }
        }
        public string SystemiTunesVersion
        {
            get { return _systemiTunesVersion; }
        }
        public static string IosSupportMaxVersion
        {
            get { return _iosSupportMaxVersion;}
        }

        public bool IsNeedRegister
        {
            get { return _isNeedRegister; }
            set { _isNeedRegister = value; }
        }
        public bool IsNeedUpgrade
        {
            get { return _isNeedUpgrade; }
            set { _isNeedUpgrade = value; }
        }
        public string iTunesMobileDeviceDllPath
        {
            get { return itunesMobileDeviceDllPath; }
            set { itunesMobileDeviceDllPath = value; }
        }
        public string AthSetupPath
        {
            get { return _athSetupPath; }
            set { _athSetupPath = value; }
        }
        public string CoreFoundationDevicePath
        {
            get { return coreFoundationDevicePath; }
            set { coreFoundationDevicePath = value; }
        }
        public string AirTrafficHostDllPath
        {
            get { return airTrafficHostDllPath; }
            set { airTrafficHostDllPath = value; }
        }
        public string iTunesDllPath
        {
            get { return itunesDllPath; }
            set { itunesDllPath = value; }
        }
        public bool SelfDll
        {
            get { return selfDll; }
            set { selfDll = value; }
        }
        public bool IsFull
        {
            get { return isFull; }
            set { isFull = value; }
        }
        public bool IsInstalliTunes
        {
            get { return isInstalliTunes; }
            set { isInstalliTunes = value; }
        }
        public bool IsNotWork
        {
            get { return isNotWork; }
            set { isNotWork = value; }
        }
         private static bool _isInvalidPrgram = false;
         public static bool IsInvalidPrgram
         {
             get { return _isInvalidPrgram; }
             set { _isInvalidPrgram = value; }
         }


         private static bool _isProProduct = false;
         public static bool IsProProduct
         {
             get { return _isProProduct; }
             set { _isProProduct = value; }
         }

         private static bool _toiTunesSetPlayCount = false;
         public static bool ToiTunesSetPlayCount
         {
             get { return _toiTunesSetPlayCount; }
             set { _toiTunesSetPlayCount = value; }
         }


        /// <summary>
        /// _programBaseInfo is null until InitProgramInfo has run, so calling this earlier throws
        /// NullReferenceException.
        /// </summary>
        public static bool IsFreeProgram()
        {
            if (_programBaseInfo.AppType == ProgramType.Free)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The exact inverse of IsFreeProgram: only the Free type is denied.
        /// </summary>
        public static bool IsConvertMedia()
        {
            if (_programBaseInfo.AppType == ProgramType.Free)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// False only for the two editions that GetProductType maps to 2; every other edition,
        /// including an unmatched one, gives true.
        /// </summary>
        public static bool IsConniPhoneiPad()
        {
            if (_programBaseInfo.AppName == AppNameEnum.PodTrans || _programBaseInfo.AppName == AppNameEnum.PodTrans_Pro)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// One code per edition family, with a base edition and its Pro edition sharing the code;
        /// any edition the switch does not list gives 3.
        /// </summary>
        public static int GetProductType()
        {
            int i = 0;
            switch (_programBaseInfo.AppName)
            {
                case AppNameEnum.AnyTrans:
                    i = 0;
                    break;
                case AppNameEnum.PhoneTrans:
                case AppNameEnum.PhoneTrans_Pro:
                    i = 1;
                    break;
                case AppNameEnum.PodTrans:
                case AppNameEnum.PodTrans_Pro:
                    i = 2;
                    break;
                default:
                    i = 3;
                    break;
            }
            return i;
        }

        /// <summary>
        /// Builds the path only; the file may not exist.
        /// </summary>
        public string GetRegPlistFilePath()
        {
            return Path.Combine(CommonTools.GetRegisterFolderPath(), "ConfigReg.plist");
        }
        public string GetRegIniFilePath()
        {
            return Path.Combine(CommonTools.GetRegisterIniFolderPath(), "ConfigReg.ini");
        }

        /// <summary>
        /// Reruns all of InitProgramInfo, which rebuilds ProgramInfo, rereads IsProProduct, may
        /// rewrite the ini and appends the config list again.
        /// </summary>
        public void GetRegisterInfo()
        {
            InitProgramInfo();
        }
        private static void GetSystemiTunesVersion()
        {
            LogMessager.WriteInfo("GetSystemiTunesVersion in:");
            string iTunesFolderPath = CommonTools.iTunesFolderPath(CommonTools.FolderType.ProgramFolder);
            //exp:C:\Program Files (x86)\iTunes 4
            LogMessager.WriteInfo(string.Format("iTunes folder path is {0}", iTunesFolderPath));
            FileVersionInfo fileInfo = null;
            try
            {
                if (!string.IsNullOrEmpty(iTunesFolderPath) && Directory.Exists(iTunesFolderPath))
                {
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists iTunes Path:{0}", iTunesFolderPath));
                    //21--iTunes 9.2.1---version 9.2.1.2
                    //41--iTunes 10.4---version 10.4.1.6
                    //10.7iTunes 目录结构发生变化   \Program Files (x86)\iTunes\iTunes.dll  
                    string filePath = "";
                    filePath = System.IO.Path.Combine(iTunesFolderPath, "iTunes.dll");
                    // iTunes.dll is tried first and iTunes.exe only when it is missing, so when
                    // both exist the version comes from the DLL.
                    if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                    {
                        fileInfo = FileVersionInfo.GetVersionInfo(filePath);
                    }
                    else
                    {
                        filePath = System.IO.Path.Combine(iTunesFolderPath, "iTunes.exe");
                        if (!string.IsNullOrEmpty(filePath) && System.IO.File.Exists(filePath))
                        {
                            fileInfo = FileVersionInfo.GetVersionInfo(filePath);
                        }
                    }
                }
                if (fileInfo != null)
                {
                    // FileVersion is the string from the file's version resource, e.g. 12.5.1.21.
                    // It can be null for a file without one, and the callers' IsNullOrEmpty checks
                    // treat that as no iTunes.
                    _systemiTunesVersion = fileInfo.FileVersion;
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion Exists fileVer;{0}",fileInfo.FileVersion));
                }
                else
                {
                    // Reset to empty when no file was found, so a later call cannot keep a stale
                    // version; an exception instead leaves the previous value in place.
                    _systemiTunesVersion = "";
                    LogMessager.WriteInfo(string.Format("GetSystemiTunesVersion !Exists fileVer;"));
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("GetSystemiTunesVersion Error:" + ex.Message);
            }
        }
        /// <summary>
        /// Returns false whatever the installed version; the actual check is in
        /// CheckSoftwareIsNotSupportiTunesNew.
        /// </summary>
        public bool CheckSoftwareIsNotSupportiTunes()
        {
            bool _isNotSupport = false;
            return _isNotSupport;
        }

        /// <summary>
        /// True means unsupported: either no iTunes version is known, or the version is above the
        /// edition's maximum.
        /// </summary>
        public bool CheckSoftwareIsNotSupportiTunesNew()
        {
            bool _isNotSupport = false;
            if (!string.IsNullOrEmpty(SystemiTunesVersion))
            {
                _isNotSupport = CompareVersion(SystemiTunesVersion, ITunesSupportMaxVersion);
                // A registered copy still accepts the newer version when an iTunes.dll exists in
                // the app-data temp folder.
                if (_isNotSupport && IsRegister)
                {
                    string airTrafficFilePath = System.IO.Path.Combine(CommonTools.GetAppDataTempPath(), "iTunes.dll");
                    if (System.IO.File.Exists(airTrafficFilePath))
                    {
                        _isNotSupport = false;
                    }
                }
            }
            else
            {
                _isNotSupport = true;
            }
            return _isNotSupport;
        }
        //check if the current software can support iTunes
        public bool CheckiTunesIsSupportedBySoftware()
        {
            LogMessager.WriteInfo(string.Format("CheckiTunesIsSupportedBySoftware start"));
            bool result = false;
            LogMessager.WriteInfo(string.Format("SystemiTunesVersion{0}", SystemiTunesVersion));
            if (!string.IsNullOrEmpty(SystemiTunesVersion))
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion1 {0}", SystemiTunesVersion));
                result = CompareVersion(SystemiTunesVersion, ITunesSupportMinVersion);

            }
            else
            {
                LogMessager.WriteInfo(string.Format("SystemiTunesVersion null"));
                result = false;
            }
            LogMessager.WriteInfo(string.Format("CheckiTunesIsSupportedBySoftware end"));
            return result;
        }

        //check if the current software can support the current iOS version
        public bool CheckSoftwareSupportIOS(string iosVersion)
        {
            bool result = false; 
            // With no maximum recorded, every iOS version is reported as unsupported.
            if (!string.IsNullOrEmpty(IosSupportMaxVersion))
            {   
               result = !CompareVersion(iosVersion, IosSupportMaxVersion);
            }
            else
            {
                result = false;
            }
            return result;
        }

        /*
        compare iTunes version and software supportting version.
        If iTunes version is larger than software supporting version, return true; otherwise, return false.
        */
        private bool CompareVersion(string iTunesVer, string SoftwareSupportVer)
        {
            bool flag = false;
            // Both strings must parse as System.Version, two to four dot-separated numbers, or the
            // constructor throws to the caller; equal versions give false.
            flag = new Version(iTunesVer) > new Version(SoftwareSupportVer);
            return flag;
        }

        /// <summary>
        /// Sets the edition and features, builds the keygen table once, makes sure the ini exists,
        /// decides IsRegister, then reads the display name and version from the ini.
        /// </summary>
        private static void InitProgramInfo()
        {
            _productName = ProgramAppName;
            // Has to run before anything below reads _programBaseInfo or _isNeedRegister.
            InitSoftwareFunc();

            // The null guard stops repeated runs from adding the same keys again, which
            // Dictionary.Add would reject with an exception.
            if (serialKeygenDic == null)
            {
                serialKeygenDic = new Dictionary<AppNameEnum, Dictionary<ProgramType, string>>();
                Dictionary<ProgramType, string> AnyTrans = new Dictionary<ProgramType, string>();
                AnyTrans.Add(ProgramType.Charge, "<LICENSE_KEY_ANYTRANS_CHARGE>");
                AnyTrans.Add(ProgramType.Gifts, "<LICENSE_KEY_ANYTRANS_GIFTS>");
                AnyTrans.Add(ProgramType.Giveaway, "<LICENSE_KEY_ANYTRANS_GIVEAWAY>");
                serialKeygenDic.Add(AppNameEnum.AnyTrans, AnyTrans);

                Dictionary<ProgramType, string> PodTransPro = new Dictionary<ProgramType, string>();
                PodTransPro.Add(ProgramType.Charge, "<LICENSE_KEY_PODTRANSPRO_CHARGE>");
                PodTransPro.Add(ProgramType.Gifts, "<LICENSE_KEY_PODTRANSPRO_GIFTS>");
                PodTransPro.Add(ProgramType.Giveaway, "<LICENSE_KEY_PODTRANSPRO_GIVEAWAY>");
                serialKeygenDic.Add(AppNameEnum.PodTrans_Pro, PodTransPro);

                Dictionary<ProgramType, string> PhoneTransPro = new Dictionary<ProgramType, string>();
                PhoneTransPro.Add(ProgramType.Charge, "<LICENSE_KEY_PHONETRANSPRO_CHARGE>");
                PhoneTransPro.Add(ProgramType.Gifts, "<LICENSE_KEY_PHONETRANSPRO_GIFTS>");
                PhoneTransPro.Add(ProgramType.Giveaway, "<LICENSE_KEY_PHONETRANSPRO_GIVEAWAY>");
                serialKeygenDic.Add(AppNameEnum.PhoneTrans_Pro, PhoneTransPro);
            }
            string regIniFolderPath = CommonTools.GetRegisterIniFolderPath();
            // CreateDefaultConfigFile writes to RegFilePath, so the path has to be set before that
            // method is called.
            RegFilePath = Path.Combine(regIniFolderPath, "ConfigReg.ini");
            if (!File.Exists(RegFilePath))
            {
                LogMessager.WriteInfo("ConfigReg.ini File Not Exist.");
                CreateDefaultConfigFile();
            }
            // The ini section is named after the edition enum, so each edition keeps its own keys
            // in the shared file.
            string key_AppName = _programBaseInfo.AppName.ToString();
            // Editions that need no registration are marked Free, and IsRegister becomes false.
            if (!_isNeedRegister)
            {
                IsRegister = _isNeedRegister;
                _programBaseInfo.AppType = ProgramType.Free;
            }
            else
            {
                _programBaseInfo.AppType = ProgramType.Charge;
                try
                {
                    if (File.Exists(RegFilePath))
                    {
                        // ActivateTools is checked first; the serial number in the ini is analysed
                        // only when that check fails.
                        IsRegister = ActivateTools.VerifyIsRegister();
                        if (!IsRegister)
                        {
                            string productName = "";
                            productName = CommonTools.GetIniValue(RegFilePath, key_AppName, RegKeyEnum.AppName.ToString());
                            // A section whose stored edition name differs from the running one is
                            // rewritten with defaults and counts as unregistered. Any exception in
                            // this block is only logged, and IsRegister keeps the value it already
                            // had.
                            if (productName.Equals(_programBaseInfo.AppName.ToString()))
                            {
                                string serialNumber = CommonTools.GetIniValue(RegFilePath, key_AppName, "SerialNumber");
                                if (string.IsNullOrEmpty(serialNumber))
                                {
                                    IsRegister = false;
                                }
                                else
                                {
                                    AnalyzeLincense analyze = AnalyzeLincense.getInstence();
                                    IsRegister = analyze.AnalyzeLicenseInfo(serialNumber);
                                    LogMessager.WriteInfo("Verify SerialNumber 2:" + IsRegister);
                                }
                            }
                            else
                            {
                                IsRegister = false;
                                CreateDefaultConfigFile();
                                LogMessager.WriteInfo("Verify Product Name Not Empty.");
                            }
                        }
                    }
                    else
                    {
                        IsRegister = false;
                        CreateDefaultConfigFile();
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Error ConfigReg.ini:" + ex.Message);
                }
            }

            if (File.Exists(RegFilePath))
            {
                string appnameTemp = CommonTools.GetIniValue(RegFilePath, key_AppName, RegKeyEnum.AppName.ToString()).Trim();
                // Underscores become spaces for display, e.g. an ini value A_B shows as A B; an
                // empty value gives an empty name.
                _appName = string.IsNullOrEmpty(appnameTemp) == true ? "" : appnameTemp.Replace('_', ' ');
                _versionNumber = CommonTools.GetIniValue(RegFilePath, key_AppName, RegKeyEnum.VersionNumber.ToString()).Trim();
                if (string.IsNullOrEmpty(_versionNumber))
                {
                    // Falls back to the version held in ProgramInfo when the ini has none.
                    _versionNumber = _programBaseInfo.AppVersion;
                }
                // Records the current IsProProduct as True or False in the edition's section on
                // every run.
                Win32API.WritePrivateProfileString(key_AppName, "IsProProduct", IsProProduct.ToString(), RegFilePath);
            }
            else
            {
                // If no ini file exists after the steps above, the copy counts as unregistered.
                IsRegister = false;
            }

            // These are appended on every run, so repeated calls add duplicate entries.
            CalrivioConfigList.Add("http://203.0.113.61");
            CalrivioConfigList.Add("http://site1.hosting.example/");
            CalrivioConfigList.Add("http://vendor.example");
            CalrivioConfigList.Add("http://cal.vendor.example");
            CalrivioConfigList.Add("http://mirror.vendor.example");
        }

        private static void InitSoftwareFunc()
        {
            _programBaseInfo = new ProgramInfo();
            // Case, surrounding spaces and inner spaces are ignored, e.g. " Ab Cd " becomes abcd.
            string appName = ProgramAppName.ToLower().Trim().Replace(" ", "");
            // Three spellings map to the first edition. A name that matches no case leaves AppName
            // at ProgramInfo's initial value, and if that value is not one of the listed editions,
            // none of the branches below runs and the flags keep their earlier values.
            switch (appName)
            {
                case "anytrans":
                case "anytrans-jp":
                case "anytrans-chipversion":
                    _programBaseInfo.AppName = AppNameEnum.AnyTrans;
                    break;
                case "phonetrans":
                    _programBaseInfo.AppName = AppNameEnum.PhoneTrans;
                    break;
                case "podtrans":
                    _programBaseInfo.AppName = AppNameEnum.PodTrans;
                    break;
                case "phonetranspro":
                    _programBaseInfo.AppName = AppNameEnum.PhoneTrans_Pro;
                    break;
                case "podtranspro":
                    _programBaseInfo.AppName = AppNameEnum.PodTrans_Pro;
                    break;
            }
            if (_programBaseInfo.AppName == AppNameEnum.AnyTrans)
            {
                _isSupportIOS = true;
                _isSupportIPod = true; ;
                _isSupportJailbreak = true;
                _isSupportMultiDevice = true;
                _isSupportiTunesLib = true;
                _isSupportWifi = false;
                _isSupportAth = true;
                _isSupportConverter = true;
                _isSupportMedia = true;
                _isSupportApp = true;
                _isSupportFileSystem = true;
                _isSupportStorage = true;
                _iTunesSupportMaxVersion = "12.9.9.0";
                _iTunesSupportMinVersion = "9.0.0.0";
                _iosSupportMaxVersion = "9.9.9.0";
                // Registration is required only for the Pro build, which must be flagged through
                // IsProProduct before this runs.
                _isNeedRegister = IsProProduct;
            }
            else if (_programBaseInfo.AppName == AppNameEnum.PodTrans || _programBaseInfo.AppName == AppNameEnum.PodTrans_Pro)
            {
                _isSupportIOS = true;
                _isSupportIPod = true;
                _isSupportJailbreak = true;
                _isSupportMultiDevice = true;
                _isSupportiTunesLib = true;
                _isSupportWifi = false;
                _isSupportAth = true;
                _isSupportConverter = true;
                _isSupportMedia = true;
                _isSupportApp = false;
                _isSupportFileSystem = true;
                _isSupportStorage = true;
                _iTunesSupportMaxVersion = "12.9.9.0";
                _iTunesSupportMinVersion = "9.0.0.0";
                _iosSupportMaxVersion = "9.9.9.0";
                _isNeedRegister = IsProProduct;
            }
            else if (_programBaseInfo.AppName == AppNameEnum.PhoneTrans || _programBaseInfo.AppName == AppNameEnum.PhoneTrans_Pro)
            {
                _isSupportIOS = true;
                _isSupportIPod = false;
                _isSupportJailbreak = true;
                _isSupportMultiDevice = true;
                _isSupportiTunesLib = false;
                _isSupportWifi = false;
                _isSupportAth = true;
                _isSupportMedia = true;
                _isSupportApp = true;
                _isSupportFileSystem = true;
                _isSupportStorage = true;
                _iTunesSupportMaxVersion = "12.9.9.0";
                _iTunesSupportMinVersion = "9.0.0.0";
                _iosSupportMaxVersion = "9.9.9.0";
                // In this family the Pro flag also turns the converter on; the other two families
                // enable the converter in every case.
                if (IsProProduct)
                {
                    _isNeedRegister = true;
                    _isSupportConverter = true;
                }
                else
                {
                    _isNeedRegister = false;
                    _isSupportConverter = false;
                }
            }
        }

        /// <summary>
        /// Resets registration and writes a fresh section for the running edition: its name, the
        /// current time encrypted, and a use count of zero. WritePrivateProfileString creates the
        /// file when it is missing, but not its folder.
        /// </summary>
        private static void CreateDefaultConfigFile()
        {
            IsRegister = false;
            // The key is taken from the hard disk ID, so the stored time only decrypts with the
            // key from the same disk.
            CustomDESEncode.Key = RegisterInfo.OperatingRegister.GetHardDiskID();
            string softData = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
            string AppName = _programBaseInfo.AppName.ToString();
            Win32API.WritePrivateProfileString(AppName, RegKeyEnum.AppName.ToString(), _programBaseInfo.AppName.ToString(), RegFilePath);
            Win32API.WritePrivateProfileString(AppName, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(softData), RegFilePath);
            // The counter goes back to 0 whenever the default section is written, including after
            // an edition-name mismatch.
            Win32API.WritePrivateProfileString(AppName, "UsingTimesCount", "0", RegFilePath);
        }

        /// <summary>
        /// Looks up a register code in the edition's lists and returns the licence string to store,
        /// or an empty string when no list holds the code.
        /// </summary>
        public static string SearchAndReplaceLicense(AppNameEnum productName, string registerCode)
        {
            string licenseTypeStr = "";
            if (serialNumberDic == null)
            {
                // Loaded once and kept for later calls.
                serialNumberDic = AppLicenseKey.GetAppLicenseKey();
            }
            foreach (KeyValuePair<string, Dictionary<string, List<string>>> kv in serialNumberDic)
            {
                if (kv.Key == productName.ToString())
                {
                    foreach (KeyValuePair<string, List<string>> kvs in kv.Value)
                    {
                        List<string> registerArr = kvs.Value;
                        // The match is exact and case-sensitive, and the first type whose list
                        // holds the code wins.
                        string findStr = registerArr.Find(p => p == registerCode);
                        if (!string.IsNullOrEmpty(findStr))
                        {
                            // A Charge match is swapped for that edition's keygen string. Other
                            // types, and editions with no keygen entry, return the register code
                            // itself. serialKeygenDic is built only by InitProgramInfo, so this
                            // path needs that method to have run.
                            if (kvs.Key.Equals(ProgramType.Charge.ToString()))
                            {
                                licenseTypeStr = GetKeygenLicense(kv.Key, kvs.Key);
                            }
                            if (string.IsNullOrEmpty(licenseTypeStr))
                            {
                                licenseTypeStr = findStr;
                            }
                            break;
                        }
                    }
                    break;
                }
            }
            return licenseTypeStr;
        }

        /*
        根据产品名称和产品类型来获取注册码
        AppName : 产品名称
        AppType : 产品类型
        */
        public static string GetKeygenLicense(string AppName, string AppType)
        {
            // Both keys are matched by their enum names as strings, so the arguments must be
            // spelled exactly as AppNameEnum and ProgramType print them, e.g. Charge. No match at
            // either level returns an empty string.
            string registerCode = "";
            foreach (KeyValuePair<AppNameEnum, Dictionary<ProgramType, string>> kv in serialKeygenDic)
            {
                if (kv.Key.ToString().Equals(AppName))
                {
                    foreach (KeyValuePair<ProgramType, string> kvs in kv.Value)
                    {
                        if (kvs.Key.ToString().Equals(AppType))
                        {
                            registerCode = kvs.Value;
                            break;
                        }
                    }
                    break;
                }
            }
            return registerCode;
        }

    }

    
}
