/*
 * Holds one shared set of user preferences for transferring data between a phone and a computer,
 * backed by a binary property list at the path from CommonTools.GetExportSettingConfig. The first
 * GetInstance call builds the object, which loads stored values over the field defaults and then
 * writes the merged result straight back. Properties only change memory, so callers must call
 * SaveSettings to persist a change. Loading and saving use the same key strings, and keys missing
 * from the file leave the defaults in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;


namespace TransferUI.Model
{
    public class SettingModel
    {
        /// <summary>
        /// Created on the first GetInstance call and kept for the life of the process, so every
        /// caller shares one set of values.
        /// </summary>
        private static SettingModel _settingInstance = null;

        /// <summary>
        /// App-handling flags; these starting values are what callers see when the stored file
        /// lacks the key or cannot be read.
        /// </summary>
        private bool _isExportAppOnlyToItunes = false;
        private bool _isExportAppOnlyToPC = false;
        private bool _isExportAppOnlyToOtherDevice = false;
        private bool _isImportAppDataWhenDetected = true;
        private bool _isUpgradeAppWhenImportTheSame = false;
        private bool _isDowngradeAppWhenImportTheSame = true;

        private bool _isCreateExportItemsFolder = false;

        /// <summary>
        /// Choice settings are kept as text, not numbers or enums, both in memory and in the file:
        /// the backup count is the string "6", and the ringtone length keeps its unit suffix, as in
        /// "25s".
        /// </summary>
        private string _setImportRingtoneLength ="25s";
        private string _setConvertImpatibleVideoForamt = "h246";
        private string _setImportImageSize = "original";
        private string _setConvertImpatibleAudioFormat = "mp3";
        private string _setVideoAndAudioQuality = "normal";
        private string _setMaxNumbersOfBackup = "6";
        /// <summary>
        /// Folder defaults are worked out once, when the instance is built; Personal resolves to
        /// the user's documents folder and MyPictures to the pictures folder.
        /// </summary>
        private string _exportDefaultTargetFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        private string _backupPhotoDefaultFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
        private string _customerChosedTargetFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

        private bool _isOpenOutputFolder = true;

        /// <summary>
        /// Export formats are file extensions written with their leading dot, for example ".html"
        /// or ".csv".
        /// </summary>
        private string _callHistoryFormat = ".html";
        private string _contactFormat = ".csv";
        private string _messageFormat = ".html";
        private string _calendarFormat = ".txt";
        private string _reminderFormat;
        private string _noteFormat = ".txt";
        private string _bookmarkFormat = ".html";
        private string _safariHistoryFormat = ".html";

        /// <summary>
        /// Loading must run before saving; in the other order the defaults would overwrite the
        /// stored file before it was read. Saving right after loading rewrites the file with every
        /// key present, filling in defaults for keys that were absent. If the file could not be
        /// read, it is replaced with the defaults.
        /// </summary>
        private SettingModel()
        {
            GetUserSettings();
            SaveSettings();
        }

        /// <summary>
        /// Lazily creates the single instance on first use and returns the same object on every
        /// later call.
        /// </summary>
        public static SettingModel GetInstance()
        {
            if (_settingInstance == null)
            {
                _settingInstance = new SettingModel();
            }
            return _settingInstance;
        }


        /// <summary>
        /// Copies each known key from the stored dictionary into its property. Unknown keys are
        /// ignored, and a key that is missing or holds null leaves the property at its current
        /// value. Each cast expects the type that SaveSettings wrote for that key: bool for flags,
        /// string for everything else.
        /// </summary>
        public void GetUserSettings()
        {
            string settingConfigPath = CommonTools.GetExportSettingConfig();

            // Stays null if reading throws, which leads to the early return below.
            Dictionary<string, object> settingsDic = null;
            // Only the read sits inside the try; a read failure is logged and treated like a
            // missing file.
            try
            {
                settingsDic = CommonTools.ReadExportSettingConfig(settingConfigPath);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("read config error:" + ex.ToString());
            }
            // With no dictionary, nothing is changed and every property keeps its default value.
            if (settingsDic == null)
            {
                LogMessager.WriteInfo("Setting Plist Data Is Null");
                return;
            }
            else
            {
                // Both checks are needed. ContainsKey avoids a KeyNotFoundException on older
                // files, and the null check stops a null from being unboxed to bool.
                if (settingsDic.ContainsKey("IsExportAppOnlyToItunes") && (settingsDic["IsExportAppOnlyToItunes"] != null))
                {
                    IsExportAppOnlyToItunes = (bool)settingsDic["IsExportAppOnlyToItunes"];
                }
                if (settingsDic.ContainsKey("IsExportAppOnlyToPC") && (settingsDic["IsExportAppOnlyToPC"] != null))
                {
                    IsExportAppOnlyToPC = (bool)settingsDic["IsExportAppOnlyToPC"];
                }
                if (settingsDic.ContainsKey("IsExportAppOnlyToOtherDevice") && (settingsDic["IsExportAppOnlyToOtherDevice"] != null))
                {
                    IsExportAppOnlyToOtherDevice = (bool)settingsDic["IsExportAppOnlyToOtherDevice"];
                }
                if (settingsDic.ContainsKey("IsImportAppDataWhenDetected") && (settingsDic["IsImportAppDataWhenDetected"] != null))
                {
                    IsImportAppDataWhenDetected = (bool)settingsDic["IsImportAppDataWhenDetected"];
                }
                if (settingsDic.ContainsKey("IsUpgradeAppWhenImportTheSame") && (settingsDic["IsUpgradeAppWhenImportTheSame"] != null))
                {
                    IsUpgradeAppWhenImportTheSame = (bool)settingsDic["IsUpgradeAppWhenImportTheSame"];
                }
                if (settingsDic.ContainsKey("IsDowngradeAppWhenImportTheSame") && (settingsDic["IsDowngradeAppWhenImportTheSame"] != null))
                {
                    IsDowngradeAppWhenImportTheSame = (bool)settingsDic["IsDowngradeAppWhenImportTheSame"];
                }
                if (settingsDic.ContainsKey("IsOpenOutputFolder") && (settingsDic["IsOpenOutputFolder"] != null))
                {
                    IsOpenOutputFolder = (bool)settingsDic["IsOpenOutputFolder"];
                }
                if (settingsDic.ContainsKey("SetImportRingtoneLength") && (settingsDic["SetImportRingtoneLength"] != null))
                {
                    SetImportRingtoneLength = (string)settingsDic["SetImportRingtoneLength"];
                }
                if (settingsDic.ContainsKey("SetConvertImpatibleVideoForamt") && (settingsDic["SetConvertImpatibleVideoForamt"] != null))
                {
                    SetConvertImpatibleVideoForamt = (string)settingsDic["SetConvertImpatibleVideoForamt"];
                }
                if (settingsDic.ContainsKey("SetImportImageSize") && (settingsDic["SetImportImageSize"] != null))
                {
                    SetImportImageSize = (string)settingsDic["SetImportImageSize"];
                }
                if (settingsDic.ContainsKey("SetConvertImpatibleAudioFormat") && (settingsDic["SetConvertImpatibleAudioFormat"] != null))
                {
                    SetConvertImpatibleAudioFormat = (string)settingsDic["SetConvertImpatibleAudioFormat"];
                }
                if (settingsDic.ContainsKey("SetVideoAndAudioQuality") && (settingsDic["SetVideoAndAudioQuality"] != null))
                {
                    SetVideoAndAudioQuality = (string)settingsDic["SetVideoAndAudioQuality"];
                }
                if (settingsDic.ContainsKey("CustomerChosedTargetFolder") && (settingsDic["CustomerChosedTargetFolder"] != null))
                {
                    CustomerChosedTargetFolder = (string)settingsDic["CustomerChosedTargetFolder"];
                }
                if (settingsDic.ContainsKey("ExportDefaultTargetFolder") && (settingsDic["ExportDefaultTargetFolder"] != null))
                {
                    ExportDefaultTargetFolder = (string)settingsDic["ExportDefaultTargetFolder"];
                }
                // The stored key "BackupPhotosFolder" differs from the property name; the same key
                // is written in SaveSettings, and changing only one side breaks the round trip.
                if (settingsDic.ContainsKey("BackupPhotosFolder") && (settingsDic["BackupPhotosFolder"] != null))
                {
                    BackupPhotoDefaultFolder = (string)settingsDic["BackupPhotosFolder"];
                }
                if (settingsDic.ContainsKey("IsCreateExportItemsFolder") && (settingsDic["IsCreateExportItemsFolder"] != null))
                {
                    IsCreateExportItemsFolder = (bool)settingsDic["IsCreateExportItemsFolder"];
                }
                // Read back as a string, matching how SaveSettings writes it, so callers still
                // have to parse the number themselves.
                if (settingsDic.ContainsKey("SetMaxNumbersOfBackup") && (settingsDic["SetMaxNumbersOfBackup"] != null))
                {
                    SetMaxNumbersOfBackup = (string)settingsDic["SetMaxNumbersOfBackup"];
                }
                if (settingsDic.ContainsKey("CallHistoryFormat") && (settingsDic["CallHistoryFormat"] != null))
                {
                    CallHistoryFormat = (string)settingsDic["CallHistoryFormat"];
                }
                if (settingsDic.ContainsKey("ContactFormat") && (settingsDic["ContactFormat"] != null))
                {
                    ContactFormat = (string)settingsDic["ContactFormat"];
                }
                if (settingsDic.ContainsKey("MessageFormat") && (settingsDic["MessageFormat"] != null))
                {
                    MessageFormat = (string)settingsDic["MessageFormat"];
                }
                if (settingsDic.ContainsKey("CalendarFormat") && (settingsDic["CalendarFormat"] != null))
                {
                    CalendarFormat = (string)settingsDic["CalendarFormat"];
                }
                if (settingsDic.ContainsKey("NoteFormat") && (settingsDic["NoteFormat"] != null))
                {
                    NoteFormat = (string)settingsDic["NoteFormat"];
                }
                if (settingsDic.ContainsKey("BookmarkFormat") && (settingsDic["BookmarkFormat"] != null))
                {
                    BookmarkFormat = (string)settingsDic["BookmarkFormat"];
                }
                if (settingsDic.ContainsKey("SafariHistoryFormat") && (settingsDic["SafariHistoryFormat"] != null))
                {
                    SafariHistoryFormat = (string)settingsDic["SafariHistoryFormat"];
                }
            }
        }

        /// <summary>
        /// Builds a new dictionary from the current property values and replaces the whole stored
        /// file with it. Nothing is merged, so only the keys added here survive a save.
        /// </summary>
        public void SaveSettings()
        {
            string configPath = CommonTools.GetExportSettingConfig();

            Dictionary<string, object> settingDic = new Dictionary<string, object>();
            // Boolean settings are always written, whatever their value.
            settingDic.Add("IsExportAppOnlyToItunes", IsExportAppOnlyToItunes);
            settingDic.Add("IsExportAppOnlyToPC", IsExportAppOnlyToPC);
            settingDic.Add("IsExportAppOnlyToOtherDevice", IsExportAppOnlyToOtherDevice);
            settingDic.Add("IsImportAppDataWhenDetected", IsImportAppDataWhenDetected);
            settingDic.Add("IsUpgradeAppWhenImportTheSame", IsUpgradeAppWhenImportTheSame);
            settingDic.Add("IsDowngradeAppWhenImportTheSame", IsDowngradeAppWhenImportTheSame);
            settingDic.Add("IsOpenOutputFolder", IsOpenOutputFolder);


            // Strings that are null or empty are left out of the file. Example: if ContactFormat
            // is set to "" and saved, the key is absent, so the next run's load keeps the ".csv"
            // default.
            if (!string.IsNullOrEmpty(SetImportRingtoneLength))
            {
                settingDic.Add("SetImportRingtoneLength", SetImportRingtoneLength);
            }
            if (!string.IsNullOrEmpty(SetConvertImpatibleVideoForamt))
            {
                settingDic.Add("SetConvertImpatibleVideoForamt", SetConvertImpatibleVideoForamt);
            }
            if (!string.IsNullOrEmpty(SetImportImageSize))
            {
                settingDic.Add("SetImportImageSize", SetImportImageSize);
            }
            if (!string.IsNullOrEmpty(SetConvertImpatibleAudioFormat))
            {
                settingDic.Add("SetConvertImpatibleAudioFormat", SetConvertImpatibleAudioFormat);
            }
            if (!string.IsNullOrEmpty(SetVideoAndAudioQuality))
            {
                settingDic.Add("SetVideoAndAudioQuality", SetVideoAndAudioQuality);
            }
            if (!string.IsNullOrEmpty(CustomerChosedTargetFolder))
            {
                settingDic.Add("CustomerChosedTargetFolder", CustomerChosedTargetFolder);
            }
            if (!string.IsNullOrEmpty(ExportDefaultTargetFolder))
            {
                settingDic.Add("ExportDefaultTargetFolder", ExportDefaultTargetFolder);
            }
            if (!string.IsNullOrEmpty(BackupPhotoDefaultFolder))
            {
                // Written under "BackupPhotosFolder" so GetUserSettings can find it again.
                settingDic.Add("BackupPhotosFolder", BackupPhotoDefaultFolder);
            }
            if (!string.IsNullOrEmpty(SetMaxNumbersOfBackup))
            {
                settingDic.Add("SetMaxNumbersOfBackup", SetMaxNumbersOfBackup);
            }
            if (!string.IsNullOrEmpty(CallHistoryFormat))
            {
                settingDic.Add("CallHistoryFormat", CallHistoryFormat);
            }
            if (!string.IsNullOrEmpty(ContactFormat))
            {
                settingDic.Add("ContactFormat", ContactFormat);
            }
            if (!string.IsNullOrEmpty(MessageFormat))
            {
                settingDic.Add("MessageFormat", MessageFormat);
            }
            if (!string.IsNullOrEmpty(CalendarFormat))
            {
                settingDic.Add("CalendarFormat", CalendarFormat);
            }
            if (!string.IsNullOrEmpty(NoteFormat))
            {
                settingDic.Add("NoteFormat", NoteFormat);
            }
            if (!string.IsNullOrEmpty(BookmarkFormat))
            {
                settingDic.Add("BookmarkFormat", BookmarkFormat);
            }
            if (!string.IsNullOrEmpty(SafariHistoryFormat))
            {
                settingDic.Add("SafariHistoryFormat", SafariHistoryFormat);
            }


            // Dictionary insertion order has no effect on lookup, so adding this flag after the
            // strings does not change how it is read back.
            settingDic.Add("IsCreateExportItemsFolder", IsCreateExportItemsFolder);

            try
            {
                // The old file is removed before the binary write. An exception after the delete
                // leaves no file at configPath until the next successful save.
                if (File.Exists(configPath))
                {
                    File.Delete(configPath);
                }
                // Writes the dictionary in binary property-list form to the same path that
                // GetUserSettings reads from.
                PListReadWrite.writeBinary(settingDic, configPath);
            }
            catch (Exception ex)
            {
                // Failures are only logged; the caller gets no signal, and the in-memory values
                // stay as they are.
                LogMessager.WriteInfo("Save Setting Config Is Error. Exception:" + ex.Message);
            }
        }
        

        /// <summary>
        /// Like every property below, a plain field wrapper with no validation or change
        /// notification; setting it does not write to the file.
        /// </summary>
        public bool IsExportAppOnlyToItunes
        {
            get
            {
                return _isExportAppOnlyToItunes;
            }
            set
            {
                _isExportAppOnlyToItunes = value;
            }
        }
        public bool IsExportAppOnlyToPC
        {
            get
            {
                return _isExportAppOnlyToPC;
            }
            set
            {
                _isExportAppOnlyToPC = value;
            }
        }
        public bool IsExportAppOnlyToOtherDevice
        {
            get
            {
                return _isExportAppOnlyToOtherDevice;
            }
            set
            {
                _isExportAppOnlyToOtherDevice = value;
            }
        }
        public bool IsImportAppDataWhenDetected
        {
            get
            {
                return _isImportAppDataWhenDetected;
            }
            set
            {
                _isImportAppDataWhenDetected = value;
            }
        }
        public bool IsUpgradeAppWhenImportTheSame
        {
            get
            {
                return _isUpgradeAppWhenImportTheSame;
            }
            set
            {
                _isUpgradeAppWhenImportTheSame = value;
            }
        }
        public bool IsDowngradeAppWhenImportTheSame
        {
            get
            {
                return _isDowngradeAppWhenImportTheSame;
            }
            set
            {
                _isDowngradeAppWhenImportTheSame = value;
            }
        }
        public string SetImportRingtoneLength
        {
            get
            {
                return _setImportRingtoneLength;
            }
            set
            {
                _setImportRingtoneLength = value;
            }
        }
        public string SetConvertImpatibleVideoForamt
        {
            get
            {
                return _setConvertImpatibleVideoForamt;
            }
            set
            {
                _setConvertImpatibleVideoForamt = value;
            }
        }
        public string SetImportImageSize
        {
            get
            {
                return _setImportImageSize;
            }
            set
            {
                _setImportImageSize = value;
            }
        }
        public string SetConvertImpatibleAudioFormat
        {
            get
            {
                return _setConvertImpatibleAudioFormat;
            }
            set
            {
                _setConvertImpatibleAudioFormat = value;
            }
        }
        public string SetVideoAndAudioQuality
        {
            get
            {
                return _setVideoAndAudioQuality;
            }
            set
            {
                _setVideoAndAudioQuality = value;
            }
        }
        public string SetMaxNumbersOfBackup
        {
            get
            {
                return _setMaxNumbersOfBackup;
            }
            set
            {
                _setMaxNumbersOfBackup = value;
            }
        }
        public string ExportDefaultTargetFolder
        {
            get
            {
                return _exportDefaultTargetFolder;
            }
            set
            {
                _exportDefaultTargetFolder = value;
            }
        }
        public string BackupPhotoDefaultFolder
        {
            get
            {
                return _backupPhotoDefaultFolder;
            }
            set
            {
                _backupPhotoDefaultFolder = value;
            }
        }
        public string CustomerChosedTargetFolder
        {
            get
            {
                return _customerChosedTargetFolder;
            }
            set
            {
                _customerChosedTargetFolder = value;
            }
        }
        public bool IsCreateExportItemsFolder
        {
            get
            {
                return _isCreateExportItemsFolder;
            }
            set
            {
                _isCreateExportItemsFolder = value;
            }
        }
        public bool IsOpenOutputFolder
        {
            get
            {
                return _isOpenOutputFolder;
            }
            set
            {
                _isOpenOutputFolder = value;
            }
        }
        public string CallHistoryFormat
        {
            get
            {
                return _callHistoryFormat;
            }
            set
            {
                _callHistoryFormat = value;
            }
        }

        public string ContactFormat
        {
            get
            {
                return _contactFormat;
            }
            set
            {
                _contactFormat = value;
            }
        }

        public string MessageFormat
        {
            get
            {
                return _messageFormat;
            }
            set
            {
                _messageFormat = value;
            }
        }

        public string CalendarFormat
        {
            get
            {
                return _calendarFormat;
            }
            set
            {
                _calendarFormat = value;
            }
        }

        public string ReminderFormat
        {
            get
            {
                return _reminderFormat;
            }
            set
            {
                _reminderFormat = value;
            }
        }

        public string NoteFormat
        {
            get
            {
                return _noteFormat;
            }
            set
            {
                _noteFormat = value;
            }
        }

        public string BookmarkFormat
        {
            get
            {
                return _bookmarkFormat;
            }
            set
            {
                _bookmarkFormat = value;
            }
        }

        public string SafariHistoryFormat
        {
            get
            {
                return _safariHistoryFormat;
            }
            set
            {
                _safariHistoryFormat = value;
            }
        }
    }
}
