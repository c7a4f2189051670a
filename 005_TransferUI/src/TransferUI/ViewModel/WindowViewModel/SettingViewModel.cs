/*
 * Holds the settings window's editable copy of the persisted settings and hands it to the view
 * through change-notifying properties. The constructor picks the first visible settings page from
 * the device kind, then copies every value out of the SettingModel singleton. Stored string tokens
 * become groups of radio flags on load, and SaveSettingMethod turns those flags back into the same
 * tokens before writing to the singleton and calling SaveSettings. Radio groups keep one choice by
 * clearing their siblings' backing fields in each setter. Commands for switching pages, choosing
 * folders and saving are built fresh on every read.
 */
using System.Windows;
using System.Windows.Input;
using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// Nothing reaches SettingModel until SaveSettingMethod runs, so edits made in the window stay
    /// only on this instance until then.
    /// </summary>
    public class SettingViewModel: ViewModelBase
    {
        /// <summary>
        /// Ringtone options start hidden, and nothing in this class changes that, so they appear
        /// only if outside code sets IsSupportRingtone.
        /// </summary>
        private Visibility _isSupportRingtone = Visibility.Collapsed;
        /// <summary>
        /// Both folder fields start with a fixed default, but ShowSettingData overwrites them from
        /// the stored settings during construction, so these literals are visible only until then.
        /// </summary>
        private string _exportDefaultTargetFolder = "C:\\Users\\Administrator\\Documents";
        private string _customerChosedTargetFolder = "C:\\Users\\Administrator\\Documents";
        private string _backupPhotoLibraryFolder = "";
        private bool _isCreateExportItemsFolder = true;
        private bool _isOpenOutputFolder = true;
        /// <summary>
        /// isIOsDevice selects the opening page and whether iOS-only options show. For example,
        /// false opens the TransCoding page with the iOS options collapsed and that tab's radio
        /// checked.
        /// </summary>
        public SettingViewModel(bool isIOsDevice)
        {
            // The backing fields are written directly because no view can be bound to this
            // instance yet, so no notification is needed.
            if (isIOsDevice)
            {
                SwitchSettingViewMethod("General");
                _isIOSoptionVisiable = Visibility.Visible;
                _isGeneralRadioChecked = true;
                _isTransCodingChecked =  false;

            }
            else
            {
                SwitchSettingViewMethod("TransCoding");
                _isIOSoptionVisiable = Visibility.Collapsed;
                _isGeneralRadioChecked = false;
                _isTransCodingChecked = true;

            }

            // Runs after the page switch, so the stored values are loaded no matter which page
            // shows first.
            ShowSettingData();

        }

        /// <summary>
        /// Copies each stored value into the matching property. String tokens are matched exactly
        /// to pick one radio flag per group. When a token matches none of the listed values, no
        /// flag in that group is set, except for audio, whose final else falls back to ignore.
        /// </summary>
        private void ShowSettingData()
        {


            // Reads the same shared instance that SaveSettingMethod later writes, so a save
            // followed by a new window shows the saved values.
            var setting = SettingModel.GetInstance();

            // Each of these setters also sets its paired "app and document" field to the opposite
            // value, so loading one flag fills both radios of a pair.
            this.IsExportOnlyAppToItunes = setting.IsExportAppOnlyToItunes;
            this.IsExportOnlyAppToPC = setting.IsExportAppOnlyToPC;
            this.IsExportOnlyAppToOtherDevice = setting.IsExportAppOnlyToOtherDevice;

            this.IsImportAppDataWhenDetected = setting.IsImportAppDataWhenDetected;
            this.IsUpgradeAppWhenImportTheSame = setting.IsUpgradeAppWhenImportTheSame;
            this.IsDowngradeAppWhenImportTheSame = setting.IsDowngradeAppWhenImportTheSame;
            // An unmatched token, such as an empty string, leaves all three ringtone flags false,
            // and a later save then leaves the stored token as it was.
            if (setting.SetImportRingtoneLength == "25s")
            {
                IsImport25secondRingtone = true;
            }
            else if ((setting.SetImportRingtoneLength == "40s"))
            {
                IsImport40secondRingtone = true;
            }
            else if (setting.SetImportRingtoneLength == "original")
            {
                IsImportOriginalRingtoneLength = true;
            }
            // The backup limit stays a string in both places and is neither parsed nor
            // range-checked here.
            this.SetMaxNumbersOfBackup = setting.SetMaxNumbersOfBackup;


            // The three video tokens correspond one-to-one with the literals SaveSettingMethod
            // writes. An unknown token sets no flag here, and saving then writes "ignore" through
            // its final else.
            if (setting.SetConvertImpatibleVideoForamt == "h246")
            {
                IsConvertImpatibleVideoToH246 = true;
            }
            else if (setting.SetConvertImpatibleVideoForamt == "mpeg4")
            {
                IsConvertImpatibleVideoToMPEG4 = true;

            }

            else if (setting.SetConvertImpatibleVideoForamt == "ignore")
            {
                IsIgnoreVideoConvert = true;
            }

            // The image-size setters also set the opposite flag, so a match on either token leaves
            // exactly one of the two true.
            if (setting.SetImportImageSize == "original")
            {
                this.IsKeepImageOriginalSize = true;
                
            }
            else if (setting.SetImportImageSize == "mostProperSize")
            {
                this.IsChooseMostProperImageSize = true;
                
            }

            // Any audio token other than "mp3" or "aac", including "ignore" or an unknown one,
            // selects ignore. For example, a stored "wav" loads as ignore and is saved back as
            // "ignore".
            if (setting.SetConvertImpatibleAudioFormat == "mp3")
            {
                IsConvertImpatibleAudioToMP3 = true;
                
            }
            else if (setting.SetConvertImpatibleAudioFormat == "aac")
            {
                IsConvertImpatibleAudioToAAC = true;
                
            }
            else
            {
                IsIgnoreAudioConvert = true;
            }

            // The two quality flags have no mutual clearing in their setters, so only this if/else
            // keeps just one of them true after loading.
            if (setting.SetVideoAndAudioQuality == "highQuality")
            {
                IsTransVideoAndAudioWithHightQuality = true;
                
            }
            else if (setting.SetVideoAndAudioQuality == "normal")
            {
                IsTransVideoAndAudioWithNormalQuality = true;
                
            }

            // The folder setters raise change notifications, so bound text boxes show the stored
            // paths and not the field defaults.
            BackupPhotoLibraryFolder = setting.BackupPhotoDefaultFolder;
            ExportDefaultTargetFolder = setting.ExportDefaultTargetFolder;
            CustomerChosedTargetFolder = setting.CustomerChosedTargetFolder;
            // Logs the resolved export paths after loading so they show up in the info log.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export Default Path:"+ExportDefaultTargetFolder);
            ToolsHelper.SysLog.LogMessager.WriteInfo("Export Customer Chose Path:" + CustomerChosedTargetFolder);
            IsCreateExportItemsFolder = setting.IsCreateExportItemsFolder;
            CallHistoryFormat = setting.CallHistoryFormat;
            ContactFormat =setting.ContactFormat;
            MessageFormat = setting .MessageFormat ;
            CalendarFormat = setting.CalendarFormat;
            NoteFormat = setting.NoteFormat;
            SafariHistoryFormat = setting.SafariHistoryFormat;
            BookmarkFormat = setting.BookmarkFormat;
            IsOpenOutputFolder = setting.IsOpenOutputFolder;
        }


        /// <summary>
        /// Writes each property back to the shared SettingModel, turns radio flags into the same
        /// string tokens ShowSettingData reads, and then calls SaveSettings. Only the token groups
        /// use if/else chains, so the order of the checks decides which token wins when more than
        /// one flag is true.
        /// </summary>
        public void SaveSettingMethod()
        {
            var setting = SettingModel.GetInstance();
            setting.IsExportAppOnlyToItunes = this.IsExportOnlyAppToItunes;
            setting.IsExportAppOnlyToPC = this.IsExportOnlyAppToPC;
            setting.IsExportAppOnlyToOtherDevice = this.IsExportOnlyAppToOtherDevice;

            setting.IsImportAppDataWhenDetected = this.IsImportAppDataWhenDetected;
            setting.IsUpgradeAppWhenImportTheSame = this.IsUpgradeAppWhenImportTheSame;
            setting.IsDowngradeAppWhenImportTheSame = this.IsDowngradeAppWhenImportTheSame;
            // If none of the three ringtone flags is true, SetImportRingtoneLength keeps whatever
            // value it already had.
            if (IsImport25secondRingtone == true)
            {
                setting.SetImportRingtoneLength = "25s";
            }
            else if ((IsImport40secondRingtone == true))
            {
                setting.SetImportRingtoneLength = "40s";
            }
            else if (IsImportOriginalRingtoneLength == true)
            {
                setting.SetImportRingtoneLength = "original";
            }
            // Passed through as the raw string from the view, with no validation.
            setting.SetMaxNumbersOfBackup = this.SetMaxNumbersOfBackup;

            // Unlike audio, video falls back to "ignore" whenever neither conversion flag is set.
            if (IsConvertImpatibleVideoToH246 == true)
            {
                setting.SetConvertImpatibleVideoForamt = "h246";
            }
            else if (IsConvertImpatibleVideoToMPEG4 == true)
            {
                setting.SetConvertImpatibleVideoForamt = "mpeg4";
            }

            else 
            {
                setting.SetConvertImpatibleVideoForamt = "ignore";
            }
            // If neither image flag is true, the stored image size is left unchanged.
            if (IsKeepImageOriginalSize == true)
            {
                setting.SetImportImageSize = "original";
                
            }
            else if (IsChooseMostProperImageSize == true)
            {
                setting.SetImportImageSize = "mostProperSize";
                
            }
            // Audio writes "ignore" only when that flag is set, so with all three flags false the
            // stored audio token is left as it was.
            if (IsConvertImpatibleAudioToMP3 == true)
            {
                setting.SetConvertImpatibleAudioFormat = "mp3";
                
            }
            else if (IsConvertImpatibleAudioToAAC == true)
            {
                setting.SetConvertImpatibleAudioFormat = "aac";
                
            }
            else if (IsIgnoreAudioConvert == true)
            {
                setting.SetConvertImpatibleAudioFormat = "ignore";
            }

            // Because the quality flags are independent, high quality wins when both are true, and
            // the stored value stays as it was when neither is.
            if (IsTransVideoAndAudioWithHightQuality == true)
            {
                setting.SetVideoAndAudioQuality = "highQuality";
                
            }
            else if (IsTransVideoAndAudioWithNormalQuality == true)
            {
                setting.SetVideoAndAudioQuality = "normal";
                
            }

            // The format strings go back unchanged, so whatever token the view bound into them is
            // what gets stored.
            setting.CallHistoryFormat = this.CallHistoryFormat;
            setting.ContactFormat = this.ContactFormat;
            setting.MessageFormat = this.MessageFormat;
            setting.CalendarFormat = this.CalendarFormat;
            setting.NoteFormat = this.NoteFormat;
            setting.BookmarkFormat = this.BookmarkFormat;
            setting.SafariHistoryFormat = this.SafariHistoryFormat;

            // Only CustomerChosedTargetFolder can change through the folder picker;
            // ExportDefaultTargetFolder is written back as it was loaded unless a binding edited
            // it.
            setting.BackupPhotoDefaultFolder = this.BackupPhotoLibraryFolder;
            setting.ExportDefaultTargetFolder = this.ExportDefaultTargetFolder;
            setting.CustomerChosedTargetFolder = this.CustomerChosedTargetFolder;
            setting.IsCreateExportItemsFolder = this.IsCreateExportItemsFolder;
            setting.IsOpenOutputFolder = IsOpenOutputFolder;
            // Persists the singleton after every field has been assigned, so the saved state
            // includes all the changes made above.
            setting.SaveSettings();

        }

        /// <summary>
        /// Shows one of three pages and collapses the other two. The parameter comes from the
        /// command binding as an object.
        /// </summary>
        private void SwitchSettingViewMethod(object switchType)
        {

            // The parameter is cast directly, so a non-string parameter throws
            // InvalidCastException, while null becomes a null string that matches no branch.
            string type = (string)switchType;
            // A value that matches none of the three names leaves all visibilities as they were.
            if (type == "General")
            {
	            IsTransCodingVisiable = Visibility.Collapsed;
	            IsOtherSettingVisiable = Visibility.Collapsed;
	            IsGeneralSettingVisiable = Visibility.Visible;
            }
            else if (type == "TransCoding")
            {
	            IsOtherSettingVisiable = Visibility.Collapsed;
	            IsGeneralSettingVisiable = Visibility.Collapsed;
	            IsTransCodingVisiable = Visibility.Visible;
            }
            else if (type == "Other")
            {
	            IsGeneralSettingVisiable = Visibility.Collapsed;
	            IsTransCodingVisiable = Visibility.Collapsed;
	            IsOtherSettingVisiable = Visibility.Visible;
            }
        }

        /// <summary>
        /// The three page visibilities are set only by SwitchSettingViewMethod, which keeps exactly
        /// one of them Visible after any recognized name.
        /// </summary>
        private Visibility _isGeneralSettingVisiable;

        public Visibility IsGeneralSettingVisiable
        {
            get { return _isGeneralSettingVisiable; }
            set { _isGeneralSettingVisiable = value; OnPropertyChanged("IsGeneralSettingVisiable"); }
        }
        private Visibility _isTransCodingVisiable;

        public Visibility IsTransCodingVisiable
        {
            get { return _isTransCodingVisiable; }
            set { _isTransCodingVisiable = value; OnPropertyChanged("IsTransCodingVisiable"); }
        }
        private Visibility _isOtherSettingVisiable;

        public Visibility IsOtherSettingVisiable
        {
            get { return _isOtherSettingVisiable; }
            set { _isOtherSettingVisiable = value; OnPropertyChanged("IsOtherSettingVisiable"); }
        }

        /// <summary>
        /// Set once in the constructor from the device kind; nothing else in this class changes it.
        /// </summary>
        private Visibility _isIOSoptionVisiable;

        public Visibility IsIOSoptionVisiable
        {
            get { return _isIOSoptionVisiable; }
            set { _isIOSoptionVisiable = value; OnPropertyChanged("IsIOSoptionVisiable"); }
        }

        /// <summary>
        /// The public side of _isSupportRingtone, declared with the other fields at the top.
        /// </summary>
        public Visibility IsSupportRingtone
        {
            get { return _isSupportRingtone; }
            set { _isSupportRingtone = value; OnPropertyChanged("IsSupportRingtone"); }
        }

        /// <summary>
        /// This flag and IsTransCodingChecked are given opposite values in the constructor to match
        /// the page opened first, but their setters do not tie them to each other.
        /// </summary>
        private bool _isGeneralRadioChecked;

        public bool IsGeneralRadioChecked
        {
            get { return _isGeneralRadioChecked; }
            set { _isGeneralRadioChecked = value; OnPropertyChanged("IsGeneralRadioChecked"); }
        }
        private bool _isTransCodingChecked;

        public bool IsTransCodingChecked
        {
            get { return _isTransCodingChecked; }
            set { _isTransCodingChecked = value; OnPropertyChanged("IsTransCodingChecked"); }
        }
        private bool _isExportOnlyAppToItunes;

        /// <summary>
        /// Each "only app" / "app and document" pair is kept exclusive by setting the partner's
        /// backing field to the opposite value. Both true and false are accepted, so writing false
        /// to one turns its partner on.
        /// </summary>
        public bool IsExportOnlyAppToItunes
        {
            get { return _isExportOnlyAppToItunes; }
            set { _isExportOnlyAppToItunes = value; _isExportAppAndDocumentToItunes = !value; OnPropertyChanged("IsExportOnlyAppToItunes"); }
        }

        private bool _isExportAppAndDocumentToItunes;

        public bool IsExportAppAndDocumentToItunes
        {
            get { return _isExportAppAndDocumentToItunes; }
            set { _isExportAppAndDocumentToItunes = value; _isExportOnlyAppToItunes = !value; OnPropertyChanged("IsExportAppAndDocumentToItunes"); }
        }
        private bool _isExportOnlyApptoPC;

        public bool IsExportOnlyAppToPC
        {
            get { return _isExportOnlyApptoPC; }
            set { _isExportOnlyApptoPC = value; _isExportAppAndDocumentToPC = !value; OnPropertyChanged("IsExportOnlyAppToPC"); }
        }

        private bool _isExportAppAndDocumentToPC;

        public bool IsExportAppAndDocumentToPC
        {
            get { return _isExportAppAndDocumentToPC; }
            set { _isExportAppAndDocumentToPC = value; _isExportOnlyApptoPC = !value; OnPropertyChanged("IsExportAppAndDocumentToPC"); }
        }

        private bool _isExportOnlyAppToOtherDevice;

        public bool IsExportOnlyAppToOtherDevice
        {
            get { return _isExportOnlyAppToOtherDevice; }
            set { _isExportOnlyAppToOtherDevice = value; _isExportAppAndDocumentToOtherDevice = !value; OnPropertyChanged("IsExportOnlyAppToOtherDevice"); }
        }

        private bool _isExportAppAndDocumentToOtherDevice;

        public bool IsExportAppAndDocumentToOtherDevice
        {
            get { return _isExportAppAndDocumentToOtherDevice; }
            set { _isExportAppAndDocumentToOtherDevice = value; _isExportOnlyAppToOtherDevice = !value; OnPropertyChanged("IsExportAppAndDocumentToOtherDevice"); }
        }

        private bool _isImportAppDataWhenDetected;

        public bool IsImportAppDataWhenDetected
        {
            get { return _isImportAppDataWhenDetected; }
            set { _isImportAppDataWhenDetected = value; OnPropertyChanged("IsImportAppDataWhenDetected"); }
        }

        private bool _isUpgradeAppWhenImportTheSame;

        public bool IsUpgradeAppWhenImportTheSame
        {
            get { return _isUpgradeAppWhenImportTheSame; }
            set { _isUpgradeAppWhenImportTheSame = value; OnPropertyChanged("IsUpgradeAppWhenImportTheSame"); }
        }

        private bool _isDowngradeAppWhenImportTheSame;

        public bool IsDowngradeAppWhenImportTheSame
        {
            get { return _isDowngradeAppWhenImportTheSame; }
            set { _isDowngradeAppWhenImportTheSame = value; OnPropertyChanged("IsDowngradeAppWhenImportTheSame"); }
        }
        private bool _isImport25secondRingTone;

        /// <summary>
        /// The three ringtone-length setters act as one radio group. A true value selects this
        /// option and clears the other two fields; a false value is ignored.
        /// </summary>
        public bool IsImport25secondRingtone
        {
            get
            {
               return  _isImport25secondRingTone;
            }
            set
            {
                // Ignoring false means an unchecked radio writing false back cannot leave the
                // group with nothing selected; only picking another option moves the choice.
                if (!value)
                {
                   return;
                }
                _isImport25secondRingTone = value;
                _isImport40secondRingTone = !value;
                _isImportOriginalRingtoneLength = !value;
                OnPropertyChanged("IsImport40secondRingtone");
                   

            }

        }
        private bool _isImport40secondRingTone;

        public bool IsImport40secondRingtone
        {
            get { return _isImport40secondRingTone; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isImport40secondRingTone = value;
	            _isImport25secondRingTone = !value;
	            _isImportOriginalRingtoneLength = !value;
	            OnPropertyChanged("IsImport40secondRingtone");
                
            }
        }

        private bool _isImportOriginalRingtoneLength;

        public bool IsImportOriginalRingtoneLength
        {
            get { return _isImportOriginalRingtoneLength; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isImportOriginalRingtoneLength = value;
	            _isImport40secondRingTone = !value;
	            _isImport25secondRingTone = !value;
	            OnPropertyChanged("IsImportOriginalRingtoneLength");
                
            }
        }

        /// <summary>
        /// Stored as text, exactly as it is read from and written to SettingModel.
        /// </summary>
        private string _setMaxNumbersOfBackup;

        public string SetMaxNumbersOfBackup
        {
            get { return _setMaxNumbersOfBackup; }
            set { _setMaxNumbersOfBackup = value; OnPropertyChanged("SetMaxNumbersOfBackup"); }
        }

        private bool _isConvertImpatibleVideoToMPEG4;

        /// <summary>
        /// The video group works like the ringtone group: setting one of MPEG4, H246 or ignore to
        /// true clears the other two, and a false write is ignored.
        /// </summary>
        public bool IsConvertImpatibleVideoToMPEG4
        {
            get { return _isConvertImpatibleVideoToMPEG4; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isConvertImpatibleVideoToMPEG4 = value;
	            _isConvertImpatibleVideoToH246 = !value;
	            _isIgnoreVideoConvert = !value;
	            OnPropertyChanged("IsConvertImpatibleVideoToMPEG4");
                
            }
        }

        private bool _isConvertImpatibleVideoToH246;

        public bool IsConvertImpatibleVideoToH246
        {
            get { return _isConvertImpatibleVideoToH246; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isConvertImpatibleVideoToH246 = value;
	            _isConvertImpatibleVideoToMPEG4 = !value;
	            _isIgnoreVideoConvert = !value;
	            OnPropertyChanged("IsConvertImpatibleVideoToH246");
                
            }
        }
        /// <summary>
        /// The field that SaveSettingMethod falls back on when neither conversion flag is true.
        /// </summary>
        private bool _isIgnoreVideoConvert;

        public bool IsIgnoreVideoConvert
        {
            get { return _isIgnoreVideoConvert; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isIgnoreVideoConvert = value;
	            _isConvertImpatibleVideoToH246 = !value;
	            _isConvertImpatibleVideoToMPEG4 = !value;
	            OnPropertyChanged("IsIgnoreVideoConvert");
                
            }
        }

        private bool _isKeepImageOriginalSize;

        public bool IsKeepImageOriginalSize
        {
            get { return _isKeepImageOriginalSize; }
            // This pair has no false guard, so writing false flips the partner on. For example,
            // IsKeepImageOriginalSize = false makes _isChooseMostProperImageSize true.
            set { _isKeepImageOriginalSize = value; _isChooseMostProperImageSize = !value; OnPropertyChanged("IsKeepImageOriginalSize"); }
        }

        private bool _isChooseMostProperImageSize;

        public bool IsChooseMostProperImageSize
        {
            get { return _isChooseMostProperImageSize; }
            set { _isChooseMostProperImageSize = value; _isKeepImageOriginalSize = !value; OnPropertyChanged("IsChooseMostProperImageSize"); }
        }

        private bool _isConvertImpatibleAudioToMP3;

        /// <summary>
        /// The audio group follows the same three-way rule as video: only a true value is applied,
        /// and it clears both sibling fields.
        /// </summary>
        public bool IsConvertImpatibleAudioToMP3
        {
            get { return _isConvertImpatibleAudioToMP3; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isConvertImpatibleAudioToMP3 = value;
	            _isConvertImpatibleAudioToAAC = !value;
	            _isIgnoreAudioConvert = !value;
	            OnPropertyChanged("IsConvertImpatibleAudioToMP3");
                
            }
        }
        private bool _isConvertImpatibleAudioToAAC;

        public bool IsConvertImpatibleAudioToAAC
        {
            get { return _isConvertImpatibleAudioToAAC; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isConvertImpatibleAudioToAAC = value;
	            _isConvertImpatibleAudioToMP3 = !value;
	            _isIgnoreAudioConvert = !value;
	            OnPropertyChanged("IsConvertImpatibleAudioToAAC");
                
            }
        }

        private bool _isIgnoreAudioConvert;

        public bool IsIgnoreAudioConvert
        {
            get { return _isIgnoreAudioConvert; }
            set
            {
	            if (!value)
	            {
		            return;
	            }
	            _isIgnoreAudioConvert = value;
	            _isConvertImpatibleAudioToAAC = !value;
	            _isConvertImpatibleAudioToMP3 = !value;
	            OnPropertyChanged("IsIgnoreAudioConvert");
                
            }
        }

        private bool _isTransVideoAndAudioWithHighQuality;

        /// <summary>
        /// The two quality flags are plain, independent booleans. Only the load and save chains
        /// treat them as a single choice.
        /// </summary>
        public bool IsTransVideoAndAudioWithHightQuality

        {
            get { return _isTransVideoAndAudioWithHighQuality; }
            set { _isTransVideoAndAudioWithHighQuality = value; OnPropertyChanged("IsTransVideoAndAudioWithHightQuality"); }
        }
        private bool _isTransVideoAndAudioWithNormalQuality;

        public bool IsTransVideoAndAudioWithNormalQuality
        {
            get { return _isTransVideoAndAudioWithNormalQuality; }
            set { _isTransVideoAndAudioWithNormalQuality = value; OnPropertyChanged("IsTransVideoAndAudioWithNormalQuality"); }
        }

        /// <summary>
        /// Loaded from and saved to SettingModel.ExportDefaultTargetFolder. No picker in this class
        /// changes it.
        /// </summary>
        public string ExportDefaultTargetFolder
        {
            get { return _exportDefaultTargetFolder; }
            set { _exportDefaultTargetFolder = value; OnPropertyChanged("ExportDefaultTargetFolder"); }
        }
        /// <summary>
        /// The export folder the user picked. ChooseExportFolder updates it and SaveSettingMethod
        /// persists it.
        /// </summary>
        public string CustomerChosedTargetFolder
        {
            get { return _customerChosedTargetFolder; }
            set { _customerChosedTargetFolder = value; OnPropertyChanged("CustomerChosedTargetFolder"); }
        }

        public string BackupPhotoLibraryFolder
        {
            get { return _backupPhotoLibraryFolder; }
            set { _backupPhotoLibraryFolder = value; OnPropertyChanged("BackupPhotoLibraryFolder"); }
        }

        public bool IsCreateExportItemsFolder
        {
            get { return _isCreateExportItemsFolder; }
            set { _isCreateExportItemsFolder = value; OnPropertyChanged("IsCreateExportItemsFolder"); }
        }

        public bool IsOpenOutputFolder
        {
            get { return _isOpenOutputFolder; }
            set { _isOpenOutputFolder = value; OnPropertyChanged("IsOpenOutputFolder"); }
        }

        /// <summary>
        /// The seven format strings below are each copied one-to-one from and to SettingModel, with
        /// no checks on their values.
        /// </summary>
        private string _callHistoryFormat;
        public string CallHistoryFormat
        {
            get { return _callHistoryFormat; }
            set
            {
                _callHistoryFormat = value;
                OnPropertyChanged("CallHistoryFormat");
            }
        }

        private string _contactFormat;
        public string ContactFormat
        {
            get { return _contactFormat; }
            set
            {
                _contactFormat = value;
                OnPropertyChanged("ContactFormat");
            }
        }
        private string _messageFormat;
        public string MessageFormat
        {
            get { return _messageFormat; }
            set
            {
                _messageFormat = value;
                OnPropertyChanged("MessageFormat");
            }
        }
        private string _calendarFormat;
        public string CalendarFormat
        {
            get { return _calendarFormat; }
            set
            {
                _calendarFormat = value;
                OnPropertyChanged("CalendarFormat");
            }
        }

        private string _noteFormat;

        public string NoteFormat
        {
            get { return _noteFormat; }
            set { _noteFormat = value; OnPropertyChanged("NoteFormat"); }
        }

        private string _bookmarkFormat;
        public string BookmarkFormat
        {
            get { return _bookmarkFormat; }
            set { _bookmarkFormat = value; OnPropertyChanged("BookmarkFormat"); }
        }

        private string _safariHistoryFormat;
        public string SafariHistoryFormat
        {
            get { return _safariHistoryFormat; }
            set { _safariHistoryFormat = value; OnPropertyChanged("SafariHistoryFormat"); }
        }


        private ICommand _switchSettingViewComand;

        public ICommand SwitchSettingViewComand
        {
            get
            {
                // Every read returns a new RelayCommand that passes the command parameter on to
                // SwitchSettingViewMethod, so the view's parameter must be a page name string.
                return new RelayCommand((param) => this.SwitchSettingViewMethod(param));
            }
            set
            {
                _switchSettingViewComand = value;
            }
        }

        private ICommand _shooseExportFolderPath;

        
        public ICommand ChooseExportFolderPath
        {
            get
            {
                // Every read wraps ChooseExportFolder in a new command, and the command parameter
                // is ignored.
                return new RelayCommand((param) => this.ChooseExportFolder());
            }
            set
            {
                _shooseExportFolderPath = value;
            }
        }

        private ICommand _shooseBackupPhotosFolderPath;

        public ICommand ShooseBackupPhotosFolderPath
        {
            get
            {
                // Every read wraps ChooseBackupPhotosFolder in a new command, and the command
                // parameter is ignored.
                return new RelayCommand((param) => this.ChooseBackupPhotosFolder());
            }
            set
            {
                _shooseBackupPhotosFolderPath = value;
            }
        }

        private ICommand _saveSettingCommand;

        public ICommand SaveSettingCommand
        {
            get
            {
                // Every read wraps SaveSettingMethod in a new command, so running it writes the
                // current property values to the singleton and persists them.
                return new RelayCommand((param) => this.SaveSettingMethod());
            }
            set
            {
                _saveSettingCommand = value;
            }
        }

        private void ChooseExportFolder()
        {
            // A null or empty result, for example from cancelling the dialog, leaves the current
            // folder unchanged.
            var path = ToolsHelperView.folderDialog();
            if (!string.IsNullOrEmpty(path))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Choose Export Folder Path:"+path);
                // Only the chosen folder changes here; it reaches SettingModel only when the
                // settings are saved.
                CustomerChosedTargetFolder = path;
            }
        }

        /// <summary>
        /// Same flow as ChooseExportFolder but for the photo backup folder, without logging. An
        /// empty result keeps the previous path.
        /// </summary>
        private void ChooseBackupPhotosFolder()
        {
            var path = ToolsHelperView.folderDialog();
            if (!string.IsNullOrEmpty(path))
            {
                BackupPhotoLibraryFolder = path;
            }
        }
       
        
    }
}
