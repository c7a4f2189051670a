/*
 * Decides whether an unregistered copy may still transfer items, keeping all trial state under one
 * application-named section of a profile (INI-style) config file through Win32 profile-string
 * reads and writes. VerifyProgramValid must run first: it sets the path and section, then either
 * records a first-use time on a fresh install or loads the stored limits through
 * ReadConfigFileData, which in time-limited mode calls ComputerFreeDays to derive the days left
 * from firstUseTime. AutoUpdateProgramConfig later takes limits from an update view model and, on
 * first use only, writes the initial counters. OpenRegisterWindow and the CheckImport methods read
 * FreeDays and FreeItems before a transfer, and RecordTransFreeCount stores a new item count and
 * reloads everything. Every caller shares one instance from getInstance, so these properties are
 * process-wide state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;
using System.IO;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.View.Windows;
using TransferUI.ViewModel;

namespace TransferUI.Utilities
{
    /// <summary>
    /// Holds the trial state as plain mutable properties; no member takes a lock, and several
    /// methods both read and rewrite the same config keys.
    /// </summary>
    public class ProgramValidTools
    {
        private string _configIniPath = "";
        private string _sectionName = "";

        /// <summary>
        /// Starts at the construction time and is replaced either by the stored RunTime
        /// (CheckReadWebTimeOrlocalTime) or by the server or local time on first use
        /// (VerifyProgramValid); ComputerFreeDays measures elapsed days from this value.
        /// </summary>
        private DateTime firstUseTime = DateTime.Now;

        /// <summary>
        /// Null until AutoUpdateProgramConfig runs; kept so the completion handler can detach
        /// itself and read UpdateData, and so OpenUpdateWindow has a window to show.
        /// </summary>
        private UpdateViewModel _updateVm;
        //计算免费天数执行次数
        int ComputeFreeDays = 0;

        public string ConfigIniPath
        {
            get { return _configIniPath; }
            set { _configIniPath = value; }
        }

        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }

        private static ProgramValidTools _instance;

        //单例模式访问
        public static ProgramValidTools getInstance()
        {
            // Creates the instance on the first call and hands back that same object afterwards,
            // so all callers see one set of trial values.
            if (_instance == null)
            {
                _instance = new ProgramValidTools();
                return _instance;
            }
            else
            {
                return _instance;
            }
        }

        #region 属性定义
        /// <summary>
        /// Once true, ReadConfigFileData zeroes LimitDays and FreeItems and ComputerFreeDays forces
        /// FreeDays to 0, so the trial cannot count up again.
        /// </summary>
        bool _isExpiredForever = false;
        /// <summary>
        /// 是否永远过期
        /// </summary>
        public bool IsExpiredForever
        {
            get { return _isExpiredForever; }
            set { _isExpiredForever = value; }
        }

        /// <summary>
        /// True only when VerifyProgramValid found no usable RunTime; updateVm_UpdateCompleteEvent
        /// writes the initial limits only in that case.
        /// </summary>
        bool _initialUse = false;
        /// <summary>
        /// 初次使用
        /// </summary>
        public bool InitialUse
        {
            get { return _initialUse; }
            set { _initialUse = value; }
        }
        /// <summary>
        /// 试用版本是时间限制
        /// </summary>
        bool _isTimeLimit = false;
        /// <summary>
        /// 是否限制时间
        /// </summary>
        public bool IsTimeLimit
        {
            get { return _isTimeLimit; }
            set { _isTimeLimit = value; }
        }
        /// <summary>
        /// 限制时间天数
        /// </summary>
        private int _limitDays = 0;
        /// <summary>
        /// Trial length in days; an unreadable stored value falls back to 7, and ComputerFreeDays
        /// subtracts elapsed whole days from it.
        /// </summary>
        public int LimitDays
        {
            get { return _limitDays; }
            set { _limitDays = value; }
        }
        /// <summary>
        /// 限制转移条目数
        /// </summary>
        private int _limitItems = 0;
        /// <summary>
        /// Item quota of the trial; an unreadable stored value falls back to 50, and it is copied
        /// into FreeItems whenever the counters are refilled.
        /// </summary>
        public int LimitItems
        {
            get { return _limitItems; }
            set { _limitItems = value; }
        }

        /// <summary>
        /// VerifyProgramValid sets this false on a first run and true when stored trial data is
        /// loaded instead.
        /// </summary>
        bool _isStartupLitmit = false;
        /// <summary>
        /// 开启使用程序限制
        /// </summary>
        public bool IsStartupLitmit
        {
            get { return _isStartupLitmit; }
            set { _isStartupLitmit = value; }
        }

        /// <summary>
        /// Days left in the trial; ComputerFreeDays never lets it go below 0.
        /// </summary>
        int _freeDays = 0;
        /// <summary>
        /// 剩余的天数
        /// </summary>
        public int FreeDays
        {
            get { return _freeDays; }
            set { _freeDays = value; }
        }
        /// <summary>
        /// Transfers left; the CheckImport methods cut their input down to this many entries.
        /// </summary>
        int _freeItems = 0;
        /// <summary>
        /// 剩余的条目数
        /// </summary>
        /// <value>默认：0条</value>
        public int FreeItems
        {
            get { return _freeItems; }
            set { _freeItems = value; }
        }
        /// <summary>
        /// 是否超过免费转移条目上线
        /// </summary>
        bool _isExceedLimit = false;
        /// <summary>
        ///超过上线
        /// </summary>
        public bool IsExceedLimit
        {
            // Set by every CheckImport call: true only when that call had to drop entries.
            get { return _isExceedLimit; }
            set { _isExceedLimit = value; }
        }
        /// <summary>
        /// 关闭时间计时
        /// </summary>
        bool _isCloseTimeCount = false;

        /// <summary>
        /// When true, the next register dialog gets LimitCount 0; OpenRegisterWindow clears it
        /// after the dialog closes, so it affects one dialog only.
        /// </summary>
        public bool IsCloseTimeCount
        {
            get { return _isCloseTimeCount; }
            set { _isCloseTimeCount = value; }
        }

        /// <summary>
        /// Derived from FreeDays in time-limited mode and from FreeItems otherwise;
        /// OpenRegisterWindow passes it to the register view model.
        /// </summary>
        bool _isExpired = false;
        /// <summary>
        ///程序是否已经过期
        /// </summary>
        public bool IsExpired
        {
            get { return _isExpired; }
            set { _isExpired = value; }
        }
        /// <summary>
        /// 记录程序使用次数
        /// </summary>
        private int _usingTimesCount = 0;
        /// <summary>
        /// 记录程序使用次数
        /// </summary>
        public int UsingTimesCount
        {
            // Loaded from the UsingTimesCount key as plain, unencrypted text.
            get { return _usingTimesCount; }
            set { _usingTimesCount = value; }
        }
        #endregion

        #region 验证使用时间
        /// <summary>
        /// 验证程序是否到使用时间
        /// </summary>
        public void VerifyProgramValid()
        {
            // Path and section must be set before any profile read, since every key in this class
            // lives under the section named after the application.
            ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            SoftwareInfo info = SoftwareInfo.getInstence();
            SectionName = info.ProgramBaseInfo.AppName.ToString();
            // True means no usable stored start time: file or key missing, empty decryption, or a
            // date that fails to parse; all of these count as a first run.
            bool readTimeFlag = CheckReadWebTimeOrlocalTime();
            if (readTimeFlag)
            {
                InitialUse = true;
                IsStartupLitmit = false;
                // First run: the start time comes from a time server when one answers, otherwise
                // from the local clock, and is stored encrypted as RunTime so later runs measure
                // from it.
                DateTime runTimeTmp = ReadTimeAlsoRecordTime();
                firstUseTime = runTimeTmp;
                // Formatted with the current culture and parsed back the same way in
                // CheckReadWebTimeOrlocalTime; a value that no longer parses makes the next start
                // a first run again.
                string runTime = EncryptDateTime(runTimeTmp);
                if (!string.IsNullOrEmpty(runTime))
                {
                    ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "RunTime", runTime, ConfigIniPath);
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Encrypt Run DateTime Is Error.");
                }

                // Only the permanent-expiry flag is reset here; the limits and counters are
                // written later by WriteInitialUseLimitInfo once the update check has finished.
                string EncryptExpiredForever = AESManage.AESEncrypt("false", true);
                if (!string.IsNullOrEmpty(EncryptExpiredForever))
                {
                    ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "IsExpiredForever", EncryptExpiredForever, ConfigIniPath);
                }

            }
            else
            {
                // Existing trial: load the stored limits and the remaining days and items.
                InitialUse = false;
                IsStartupLitmit = true;
                ReadConfigFileData();
            }
        }

        /// <summary>
        /// 读取配置文件的试用数据
        /// </summary>
        public void ReadConfigFileData()
        {
            // Each key is read into a fresh 2000-character buffer; a missing key gives empty text,
            // which leaves the property at its current value instead of a default.
            StringBuilder stringBuilder = new StringBuilder(2000);
            // IsTimeLimit is stored as plain bool text, not encrypted; text that does not convert
            // falls back to false.
            ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "IsTimeLimit", null, stringBuilder, 2000, ConfigIniPath);
            try
            {
                if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    IsTimeLimit = Convert.ToBoolean(stringBuilder.ToString());
                }
            }
            catch
            {
                IsTimeLimit = false;
            }
            stringBuilder = new StringBuilder(2000);
            ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "LimitDays", null, stringBuilder, 2000, ConfigIniPath);
            try
            {
                if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    // Decrypt then parse; an exception from either step gives the default of 7
                    // days.
                    string Define_LimitDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                    LimitDays = Convert.ToInt32(Define_LimitDays);
                }
            }
            catch
            {
                LimitDays = 7;
            }

            stringBuilder = new StringBuilder(2000);
            ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "IsExpiredForever", null, stringBuilder, 2000, ConfigIniPath);
            try
            {
                if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    string DecryptExpiredForever = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                    if (!string.IsNullOrEmpty(DecryptExpiredForever))
                    {
                        // Any decrypted text other than the exact string "false" counts as expired
                        // for good; the FreeItems zero set here lasts only if the FreeItems read
                        // further down finds nothing, because that read overwrites it.
                        IsExpiredForever = DecryptExpiredForever == "false" ? false : true;
                        if (IsExpiredForever)
                        {
                            FreeItems = 0;
                            LimitDays = 0;
                        }
                    }
                }
            }
            catch
            {
                IsExpiredForever = false;
            }
            stringBuilder = new StringBuilder(2000);
            ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "LimitItems", null, stringBuilder, 2000, ConfigIniPath);
            try
            {
                if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    string Define_LimitItems = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                    LimitItems = Convert.ToInt32(Define_LimitItems);
                }
            }
            catch
            {
                // An exception from decryption or parsing gives the default quota of 50 items.
                LimitItems = 50;
            }
            //计算剩余天数
            if (IsTimeLimit)
            {
                ComputerFreeDays();
            }
            else
            {
                stringBuilder = new StringBuilder(2000);
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "FreeItems", null, stringBuilder, 2000, ConfigIniPath);
                try
                {
                    if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                    {
                        string Define_LimitDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                        FreeItems = Convert.ToInt32(Define_LimitDays);
                    }
                }
                catch
                {
                    FreeItems = 0;
                }
                // Item-only mode: e.g. a stored count of 0, or one that fails to decrypt, marks
                // the trial expired.
                if (FreeItems <= 0)
                {
                    IsExpired = true;
                }
                else
                {
                    IsExpired = false;
                }
            }


            //获取使用次数
            stringBuilder = new StringBuilder(2000);
            ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "UsingTimesCount", null, stringBuilder, 2000, ConfigIniPath);
            if (!string.IsNullOrEmpty(stringBuilder.ToString()))
            {
                // Not inside a try block, so non-numeric text here throws out of
                // ReadConfigFileData to its caller.
                UsingTimesCount = Convert.ToInt32(stringBuilder.ToString());
            }
            GC.Collect();
        }

        /// <summary>
        /// The full computation runs once per instance, guarded by ComputeFreeDays; later calls
        /// only reload the stored FreeDays and FreeItems.
        /// </summary>
        private void ComputerFreeDays()
        {
            try
            {
                // 读取配置文件
                //读取剩下的天数
                if (ComputeFreeDays == 0)
                {
                    StringBuilder stringBuilder = new StringBuilder(2000);
                    ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "FreeDays", null, stringBuilder, 2000, ConfigIniPath);
                    // tempDays is the FreeDays value saved by the previous computation, or 0 when
                    // it is missing or unreadable.
                    int tempDays = 0;
                    try
                    {
                        if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                        {
                            string Define_FreeDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                            tempDays = Convert.ToInt32(Define_FreeDays);
                        }
                    }
                    catch
                    {
                        tempDays = 0;
                    }

                    DateTime currTime = DateTime.Now;
                    TimeSpan _currSpan = new TimeSpan(currTime.Ticks);
                    TimeSpan _fitstSpan = new TimeSpan(firstUseTime.Ticks);
                    // Duration makes the span absolute, so a clock set before the first-use time
                    // still counts as elapsed days; e.g. first use day 1 at 10:00, now day 4 at
                    // 09:00 gives 2 days 23 hours, Days 2, and with LimitDays 7 FreeDays becomes
                    // 5.
                    TimeSpan _subSpan = _currSpan.Subtract(_fitstSpan).Duration();
                    int _days = _subSpan.Days;
                    FreeDays = LimitDays - _days;
                    if (IsExpiredForever)
                    {
                        FreeDays = 0;
                    }
                    // Reaching zero is permanent: the encrypted "true" flag makes every later
                    // ReadConfigFileData zero the limits even if the clock or stored days change.
                    if (FreeDays <= 0)
                    {
                        FreeDays = 0;
                        IsExpired = true;

                        string _EncryptExpiredForever = AESManage.AESEncrypt("true", true);
                        if (!string.IsNullOrEmpty(_EncryptExpiredForever))
                        {
                            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "IsExpiredForever", _EncryptExpiredForever, ConfigIniPath);
                        }
                    }
                    //如果时间重置，则转移条目也重置
                    if (tempDays != FreeDays && tempDays > 0)
                    {
                        // Runs when the stored day count is positive and differs from the computed
                        // one, which includes a normal new day: stored 5, computed 4, so FreeItems
                        // is refilled to LimitItems and saved.
                        FreeItems = LimitItems;

                        string _Encrypt = AESManage.AESEncrypt(FreeItems.ToString(), true);
                        ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "FreeItems", _Encrypt, ConfigIniPath);
                    }
                    else //未重置转移条目
                    {
                        // Same day as the last computation, or no positive stored value: keep the
                        // stored remaining items.
                        stringBuilder = new StringBuilder(2000);
                        ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "FreeItems", null, stringBuilder, 2000, ConfigIniPath);
                        try
                        {
                            if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                            {
                                string Define_LimitDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                                FreeItems = Convert.ToInt32(Define_LimitDays);
                            }
                        }
                        catch
                        {
                            FreeItems = 0;
                        }
                    }

                    // Saving today's FreeDays gives the next run its comparison value for the
                    // refill check above; the flag then stops a second full computation in this
                    // instance.
                    string EncryptFreeDays = AESManage.AESEncrypt(FreeDays.ToString(), true);
                    ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "FreeDays", EncryptFreeDays, ConfigIniPath);
                    ComputeFreeDays = 1;
                }
                else
                {
                    // Later calls trust the saved FreeDays; an empty key leaves FreeDays and
                    // IsExpired unchanged, while a failed decrypt or parse sets FreeDays 0 with
                    // IsExpired false.
                    StringBuilder stringBuilder = new StringBuilder(2000);
                    ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "FreeDays", null, stringBuilder, 2000, ConfigIniPath);
                    try
                    {
                        if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                        {
                            string Define_FreeDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                            FreeDays = Convert.ToInt32(Define_FreeDays);
                            if (FreeDays <= 0)
                            {
                                IsExpired = true;
                            }
                            else
                            {
                                IsExpired = false;
                            }
                        }
                    }
                    catch
                    {
                        IsExpired = false;
                        FreeDays = 0;
                    }

                    //未重置转移条目
                    stringBuilder = new StringBuilder(2000);
                    ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "FreeItems", null, stringBuilder, 2000, ConfigIniPath);
                    try
                    {
                        if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                        {
                            string Define_LimitDays = AESManage.AESDecrypt(stringBuilder.ToString(), true);
                            FreeItems = Convert.ToInt32(Define_LimitDays);
                        }
                    }
                    catch
                    {
                        FreeItems = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                // Only failures outside the inner catches reach here, and they restore the full
                // LimitDays as the days left.
                FreeDays = LimitDays;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
            }
        }
        #endregion

        #region 时间加密/解密
        /// <summary>
        /// 时间加密串
        /// </summary>
        /// <param name="dateTime">时间</param>
        /// <returns></returns>
        private string EncryptDateTime(DateTime dateTime)
        {
            // Uses the current culture's default date and time format, which
            // CheckReadWebTimeOrlocalTime must be able to parse.
            string dateStr = dateTime.ToString();
            string encryptDateStr = AESManage.AESEncrypt(dateStr, true);
            return encryptDateStr;
        }

        /// <summary>
        /// 验证是否读过外网时间或记录过本地时间
        /// </summary>
        /// <returns></returns>
        private bool CheckReadWebTimeOrlocalTime()
        {
            // Fills in the path and section itself, so the check works even when
            // VerifyProgramValid has not set them.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            }
            if (string.IsNullOrEmpty(SectionName))
            {
                SoftwareInfo info = SoftwareInfo.getInstence();
                SectionName = info.ProgramBaseInfo.AppName.ToString();
            }
            string runTime = "";
            // A missing config file leaves runTime empty, which returns true as a first run.
            if (File.Exists(ConfigIniPath))
            {
                StringBuilder stringBuilder = new StringBuilder(2000);
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(SectionName, "RunTime", null, stringBuilder, 2000, ConfigIniPath);
                if (!string.IsNullOrEmpty(stringBuilder.ToString()))
                {
                    runTime = stringBuilder.ToString();
                }
            }
            if (string.IsNullOrEmpty(runTime)) return true;
            string decryptDateStr = AESManage.AESDecrypt(runTime, true);
            if (string.IsNullOrEmpty(decryptDateStr)) return true;
            bool timeFlag = false;
            try
            {
                // On success the stored start time replaces firstUseTime and false is returned,
                // meaning the trial already started.
                firstUseTime = Convert.ToDateTime(decryptDateStr);
            }
            catch
            {
                timeFlag = true;
            }
            return timeFlag;
        }

        private DateTime ReadTimeAlsoRecordTime()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Read time from server.");
            // Time servers are tried only when a connection is reported; every failure path ends
            // with the local clock.
            VerifyInternet verifyInternet = VerifyInternet.CreateInstence();
            DateTime runTime = DateTime.Now;

            if (verifyInternet.IsConnected())
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Verify internet isconnected:true");
                List<string> hostList = new List<string>();
                hostList.Add(TransferUI.Properties.Settings.Default.TimeServer_Url);
                hostList.Add("http://timeserver-site1.example/");
                hostList.Add("http://timeserver.example/");
                hostList.Add("http://cal.timeserver.example/");
                hostList.Add("http://timeserver-mirror.example/");

                // Hosts are tried in list order; the loop stops at the first non-null reply, and
                // exceptions are logged so the next host is tried; if all fail, resultXml stays
                // null.
                int hostCount = hostList.Count;
                int index = 0;
                System.Xml.XmlDocument resultXml = null;
                do
                {
                    string httpUrl = hostList[index];
                    if (string.IsNullOrEmpty(httpUrl)) break;
                    try
                    {                       
                        // Each host ends in '/', which Path.Combine treats as a separator, so the
                        // service file name is appended directly without a backslash.
                        string GetServerDateTimeUrl = Path.Combine(httpUrl, "USERREGWEBS.asmx");
                        resultXml = CalrivioPodLib.Transfer.Util.WebServicesHelper.QuerySoapWebService(GetServerDateTimeUrl, "GetServerDateTime", null);
                        if (resultXml != null)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                        resultXml = null;
                    }
                    index++;
                }
                while (index < hostCount);

                // A reply with empty InnerText leaves runTime at the local time set at the start
                // of the method.
                if (resultXml != null)
                {
                    string strDateTime = resultXml.InnerText;
                    if (!string.IsNullOrEmpty(strDateTime))
                    {
                        try
                        {
                            // The server text is taken as UTC and shifted by the local offset;
                            // text that does not parse falls back to the local clock.
                            DateTime greenwishTime = Convert.ToDateTime(strDateTime);
                            runTime = GreenwishTimeConvertLocalTime(greenwishTime);
                        }
                        catch (Exception ex)
                        {
                            runTime = DateTime.Now;
                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                        }
                    }
                }
                else
                {
                    runTime = DateTime.Now;
                }

            }

            else
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Verify internet isconnected:false");
                runTime = DateTime.Now;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Read server time:" + runTime.ToLongDateString());
            return runTime;
        }


        /// <summary>
        /// W3cDatetime转本地时间
        /// </summary>
        /// <param name="greenWishTime"></param>
        /// <returns></returns>
        private DateTime GreenwishTimeConvertLocalTime(DateTime greenWishTime)
        {
            // Adds the local zone's UTC offset for that instant, so daylight saving is applied;
            // e.g. an offset of +8 hours turns 02:00 into 10:00 the same day.
            TimeZone local = TimeZone.CurrentTimeZone;
            TimeSpan t = local.GetUtcOffset(greenWishTime);
            DateTime localTime = greenWishTime + t;
            return localTime;
        }

        #endregion

        #region 试用限制
        /// <summary>
        /// 自动更新程序配置选项
        /// </summary>
        public void AutoUpdateProgramConfig()
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("Start auto update program config info.");
            // A new view model is made on every call, and the handler is attached before the fetch
            // starts so a completion cannot be missed; the handler removes itself.
            _updateVm = new UpdateViewModel();
            _updateVm.UpdateCompleteEvent += new UpdateViewModel.UpdateCompleteHandler(updateVm_UpdateCompleteEvent);
            _updateVm.AutoGetSoftwareUpdateInfo();
        }

        void updateVm_UpdateCompleteEvent(bool state)
        {
            // The state argument is not used; a null UpdateData is what marks a failed fetch.
            bool exceptionFlag = false;
            _updateVm.UpdateCompleteEvent -= new UpdateViewModel.UpdateCompleteHandler(updateVm_UpdateCompleteEvent);
            ToolsHelper.SysLog.LogMessager.WriteInfo("Auto update program config info completed.");
            if (_updateVm.UpdateData != null)
            {
                // In time-limited mode both days and items come from the update data; otherwise
                // only the item quota does, and LimitDays keeps its earlier value.
                IsTimeLimit = _updateVm.UpdateData.IsTimeLimit;
                if (IsTimeLimit)
                {
                    LimitDays = _updateVm.UpdateData.LimitDays;
                    LimitItems = _updateVm.UpdateData.LimitItems;
                }
                else
                {
                    LimitItems = _updateVm.UpdateData.LimitItems;
                }
                exceptionFlag = false;
            }
            else
            {
                exceptionFlag = true;
            }
            // Window work is marshalled to the UI dispatcher with a blocking Invoke; if the main
            // window has loaded its view the update window opens now, otherwise OpenUpdate is
            // flagged on the main view model.
            if(Application.Current != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.Invoke(new Action(() =>
                {
                    MainViewManager viewManager = MainViewManager.getInstence();
                    TransferUI.View.MainWindow mainWindow = viewManager.MainWindowObject;
                    if (mainWindow != null && mainWindow.IsLoadView)
                    {
                        OpenUpdateWindow();
                    }
                    else
                    {
                        MainWindowViewModel mainWindowVM = viewManager.MainWindowVM;
                        if (mainWindowVM != null)
                        {
                            mainWindowVM.OpenUpdate = true;
                        }
                    }
                }));
            }
           
            // Counters are rewritten only on a first run: a failed fetch sets 7 days and 50 items
            // in time-limited mode, a good one fills the counters from the fetched limits; they
            // are written next, and ComputerFreeDays then finds stored and computed days equal
            // (e.g. 7 and 7 minus 0) and keeps the fresh FreeItems.
            if (InitialUse)
            {
                //重置试用期限
                if (exceptionFlag)//如果连接服务器异常
                {
                    SetProgramUseLimit(true);
                }
                else
                {
                    SetProgramUseLimit(false);
                }
                WriteInitialUseLimitInfo();
                if (IsTimeLimit)
                {
                    ComputerFreeDays();
                }
            }
        }

        /// <summary>
        /// 记录原始试用配置选项记录
        /// </summary>
        private void WriteInitialUseLimitInfo()
        {
            // Falls back to the config path and section when VerifyProgramValid has not set them.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            }
            if (string.IsNullOrEmpty(SectionName))
            {
                SoftwareInfo info = SoftwareInfo.getInstence();
                SectionName = info.ProgramBaseInfo.AppName.ToString();
            }
            // IsTimeLimit goes in as plain bool text, matching how ReadConfigFileData parses it
            // without decryption.
            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "IsTimeLimit", IsTimeLimit.ToString(), ConfigIniPath);

            string temp = AESManage.AESEncrypt(LimitDays.ToString(), true);
            if (string.IsNullOrEmpty(temp))
            {
                // When encryption returns nothing, the plain default text is written in place of
                // an encrypted value.
                temp = "7";
            }
            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "LimitDays", temp, ConfigIniPath);

            temp = AESManage.AESEncrypt(LimitItems.ToString(), true);
            if (string.IsNullOrEmpty(temp))
            {
                temp = "50";
            }
            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "LimitItems", temp, ConfigIniPath);

            // FreeDays is written only in time-limited mode; item-only mode never uses it.
            if (IsTimeLimit)
            {
                temp = AESManage.AESEncrypt(FreeDays.ToString(), true);
                if (string.IsNullOrEmpty(temp))
                {
                    temp = "7";
                }
                ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "FreeDays", temp, ConfigIniPath);
            }

            temp = AESManage.AESEncrypt(FreeItems.ToString(), true);
            if (string.IsNullOrEmpty(temp))
            {
                temp = "50";
            }
            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "FreeItems", temp, ConfigIniPath);

            // An empty encryption result only clears the in-memory flag; the key is still written
            // with that result.
            string strIsExpiredForevere = AESManage.AESEncrypt("false", true);
            if (string.IsNullOrEmpty(strIsExpiredForevere))
            {
                _isExpiredForever = false;
            }
            ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "IsExpiredForever", strIsExpiredForevere, ConfigIniPath);

        }
        /// <summary>
        /// 重新设置程序限制
        /// </summary>
        /// <param name="isDefault">true:采用默认配置    false:采用网络配置</param>
        private void SetProgramUseLimit(bool isDefault)
        {
            // Default mode forces a time-limited trial of 7 days and 50 items with both counters
            // full.
            if (isDefault)
            {
                IsTimeLimit = true;
                LimitDays = 7;
                LimitItems = 50;
                FreeDays = LimitDays;
                FreeItems = LimitItems;
            }
            else
            {
                // Fetched mode keeps the fetched limits and fills the counters from them; FreeDays
                // is left alone when the trial is not time-limited.
                if (IsTimeLimit)
                {
                    FreeDays = LimitDays;
                }
                FreeItems = LimitItems;
            }
        }

        public void OpenUpdateWindow()
        {
            // Does nothing before AutoUpdateProgramConfig has created the view model.
            if (_updateVm != null)
            {
                _updateVm.ShowUpdateWindow();
            }
        }

        /// <summary>
        /// 打开注册窗口
        /// </summary>
        /// <returns>是否注册</returns>
        public bool OpenRegisterWindow(TimingEnum timingEnum, bool isClone = false, bool isMerge = false)
        {
            // Registered or free editions return true at once without a dialog; otherwise the
            // stored data is reloaded, IsExpired is recomputed from the counter that governs the
            // mode, and the decision is made after the modal dialog closes.
            bool isTransferFlag = false;
            //如果没有注册且不是免费版
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                //重新读取配置文件
                ReadConfigFileData();
                if (IsTimeLimit)
                {
                    if (FreeDays > 0)
                    {
                        IsExpired = false;
                    }
                    else
                    {
                        IsExpired = true;
                    }
                }
                else
                {
                    if (FreeItems > 0)
                    {
                        IsExpired = false;
                    }
                    else
                    {
                        IsExpired = true;
                    }
                }
                Dispatcher dispatcher = System.Windows.Application.Current.Dispatcher;
                // Invoke blocks until the dialog closes, so isTransferFlag is final before the
                // method returns.
                dispatcher.Invoke(new Action(() =>
                {
                    RegisterWindowViewModel viewModel = new RegisterWindowViewModel(IsTimeLimit, IsExpired, timingEnum, isClone, isMerge);
                    RegisterWindow windowObject = new RegisterWindow();
                    MainViewManager viewManager = MainViewManager.getInstence();
                    TransferUI.ViewModel.MainWindowViewModel mainViewModelObject = viewManager.MainWindowVM;
                    if (mainViewModelObject != null && mainViewModelObject.CurrDeviceVM != null
                        && mainViewModelObject.CurrDeviceVM.iPod != null)
                    {
                        // When a current device is present, its serial number goes into the
                        // window's Tag.
                        windowObject.Tag = mainViewModelObject.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }

                    windowObject.DataContext = viewModel;
                    if (IsCloseTimeCount)
                    {
                        //关闭时间计时窗口
                        windowObject.LimitCount = 0;
                    }
                    if (viewManager.MainWindowObject != null)
                    {
                        windowObject.Owner = viewManager.MainWindowObject;
                    }
                    windowObject.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    // ShowDialog blocks here, and SoftwareInfo.IsRegister is read again below
                    // because registration may change while the dialog is open.
                    windowObject.ShowDialog();
                    // Cleared so the LimitCount override applies only to this one dialog.
                    IsCloseTimeCount = false;
                    //如果是克隆恢复出厂设置时，未注册，则不允许转移
                    if (isClone && !SoftwareInfo.IsRegister)
                    {
                        // Clone and merge transfers need registration whatever trial quota is
                        // left.
                        isTransferFlag = false;
                    }
                    else if (isMerge && !SoftwareInfo.IsRegister)
                    {
                        isTransferFlag = false;
                    }
                    else
                    {
                        // Time-limited and unregistered: both counters must be positive, e.g.
                        // FreeDays 3 with FreeItems 0 gives false.
                        if (IsTimeLimit && !SoftwareInfo.IsRegister)
                        {
                            if (FreeDays > 0 && FreeItems > 0)
                            {
                                isTransferFlag = true;
                            }
                            else
                            {
                                isTransferFlag = false;
                            }
                        }
                        else
                        {
                            // Item-only mode needs items left when unregistered; a copy registered
                            // while the dialog was open is always allowed.
                            if (!SoftwareInfo.IsRegister)
                            {
                                if (FreeItems > 0)
                                {
                                    isTransferFlag = true;
                                }
                                else
                                {
                                    isTransferFlag = false;
                                }
                            }
                            else
                            {
                                isTransferFlag = true;
                            }
                        }
                    }
                }));
            }
            else
            {
                isTransferFlag = true;
                ToolsHelper.SysLog.LogMessager.WriteInfo("Program Register:true");
            }
            return isTransferFlag;
        }

        /// <summary>
        /// 验证导入的设备Id是否符合转移条目
        /// </summary>
        /// <param name="fileArray"></param>
        /// <returns></returns>
        public string[] CheckImportDeviceData(string[] fileArray)
        {
            // Keeps the first FreeItems entries in array order; e.g. 8 files with FreeItems 5
            // returns the first 5 and sets IsExceedLimit; FreeItems 0 or below returns an empty
            // array; a null array throws from Count.
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                int myCount = fileArray.Count();
                if (myCount > FreeItems)
                {
                    List<string> fileList = new List<string>();
                    for (int i = 0; i < FreeItems; i++)
                    {
                        fileList.Add(fileArray[i]);
                    }
                    IsExceedLimit = true;
                    return fileList.ToArray();
                }
                else
                {
                    IsExceedLimit = false;
                    return fileArray;
                }
            }
            else
            {
                IsExceedLimit = false;
                return fileArray;
            }
        }

        /// <summary>
        /// 验证导入的设备Id是否符合转移条目
        /// </summary>
        /// <param name="ImportAppleFiles"></param>
        /// <returns></returns>
        public List<TransferUI.Model.ImportAppleFileModel> CheckImportDeviceData(List<TransferUI.Model.ImportAppleFileModel> ImportAppleFiles)
        {
            // Same rule for the model list; the input list itself is returned when nothing is cut,
            // and a new list only when entries are dropped.
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                int myCount = ImportAppleFiles.Count();
                if (myCount > FreeItems)
                {
                    List<TransferUI.Model.ImportAppleFileModel> result = new List<Model.ImportAppleFileModel>();
                    for (int i = 0; i < FreeItems; i++)
                    {
                        result.Add(ImportAppleFiles[i]);
                    }
                    IsExceedLimit = true;
                    return result;
                }
                else
                {
                    IsExceedLimit = false;
                    return ImportAppleFiles;
                }
            }
            else
            {
                IsExceedLimit = false;
                return ImportAppleFiles;
            }
        }

        /// <summary>
        /// 验证并返回字典数据是否符合转移条目
        /// </summary>
        /// <param name="importData"></param>
        /// <returns></returns>
        public Dictionary<string, List<string>> CheckImportDictionaryData(Dictionary<string, List<string>> importData)
        {
            if (!SoftwareInfo.IsRegister && !SoftwareInfo.IsFreeProgram())
            {
                // Totals the values across all keys, counting a null list as zero.
                int myCount = 0;
                foreach (var item in importData)
                {
                    if (item.Value != null)
                        myCount += item.Value.Count;
                }
                if (myCount > FreeItems)
                {
                    Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();
                    int resultCount = 0;
                    // Fills keys in the dictionary's enumeration order until the quota is used up;
                    // e.g. a:[1,2,3], b:[4,5] with FreeItems 4 gives a:[1,2,3], b:[4]; keys
                    // reached after that are dropped.
                    foreach (var item in importData)
                    {
                        if (resultCount >= FreeItems)
                        {
                            break;
                        }
                        List<string> items = new List<string>();
                        if (item.Value != null)
                        {
                            foreach (var vitem in item.Value)
                            {
                                if (resultCount >= FreeItems)
                                {
                                    break;
                                }
                                items.Add(vitem);
                                resultCount++;
                            }
                        }
                        // A key reached while quota remains is always kept, with an empty list
                        // when its value was null.
                        result.Add(item.Key, items);
                    }
                    IsExceedLimit = true;
                    return result;
                }
                else
                {
                    IsExceedLimit = false;
                    return importData;
                }
            }
            else
            {
                IsExceedLimit = false;
                return importData;
            }
        }
        #endregion

        #region 记录使用次数
        /// <summary>
        /// 记录转移内容
        /// </summary>
        public void RecordTransFreeCount(int freeItems)
        {

            // The argument is the new number of items left, not the number just transferred; path
            // and section are filled in when VerifyProgramValid has not set them.
            if (string.IsNullOrEmpty(ConfigIniPath))
            {
                ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            }
            if (string.IsNullOrEmpty(SectionName))
            {
                SoftwareInfo info = SoftwareInfo.getInstence();
                SectionName = info.ProgramBaseInfo.AppName.ToString();
            }
            if (!string.IsNullOrEmpty(ConfigIniPath))
                if (File.Exists(ConfigIniPath))
                {
                    //记录当前转移次数
                    try
                    {
                        // Negative counts are stored as 0; e.g. 3 left minus 5 moved passes -2, 0
                        // is written, and in item-only mode the reload marks the trial expired.
                        if (freeItems < 0)
                        {
                            freeItems = 0;
                        }
                        string temp = AESManage.AESEncrypt(freeItems.ToString(), true);
                        ToolsHelper.Tool.Win32API.WritePrivateProfileString(SectionName, "FreeItems", temp, ConfigIniPath);
                        // Reloading refreshes FreeItems and IsExpired from the file; in
                        // time-limited mode the once-only guard in ComputerFreeDays means this
                        // reload just re-reads the stored counters.
                        ReadConfigFileData();
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                    }
                }
        }
        #endregion

    }
}
