using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Recordings;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.ResultData;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// The voice memos page of a device: the recordings, exported to this computer or the media library.
    /// </summary>
    public class VoiceMemosViewModel : DataBaseViewModel
    {
        #region 成员
        private IPod _ipod;
        private List<RecordingEntry> _records = new List<RecordingEntry>();
        private ObservableCollection<RecordingViewModel> _recordingList = new ObservableCollection<RecordingViewModel>();

        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;

        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion

        public VoiceMemosViewModel(IPod ipod, MenuItemModel menuItem)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _ipod = ipod;
            this.menuItemModel = menuItem;
            ItemName = menuItem.MenuItemName;
            LoadRecordings();
        }

        #region 属性
        public ObservableCollection<RecordingViewModel> RecordingList
        {
            get { return _recordingList; }
            set { _recordingList = value; OnPropertyChanged("RecordingList"); }
        }
        #endregion

        #region 命令
        public ICommand ToPCCommand
        {
            get { return new RelayCommand(param => ExportSelectedItemsToPC(), param => RecordingList.Any(r => r.IsSelected)); }
        }

        public ICommand ToiTunesCommand
        {
            get { return new RelayCommand(param => RunExport(GetSelectedRecords(), OperatingType.toiTunes), param => RecordingList.Any(r => r.IsSelected)); }
        }

        public ICommand RefreshCommand
        {
            get { return new RelayCommand(param => LoadRecordings()); }
        }

        public ICommand BackToDeviceManageViewCommand
        {
            get { return new RelayCommand(param => BackToDeviceManageViewMethod()); }
        }

        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get { return new RelayCommand(param => LeafContentMenuItemSwitchMethod((string)param)); }
        }
        #endregion

        #region 方法
        public override void LoadViewModelData()
        {
        }

        /// <summary>Reads the voice memos of the device.</summary>
        public void LoadRecordings()
        {
            CIPod pod = CIPodManager.getInstence().GetCIPodByKey(_ipod.DeviceInfo.SerialNumber);
            _records = pod == null ? new List<RecordingEntry>() : pod.GetRecordingList(_ipod.iPhoneObject);
            RecordingList.Clear();
            long totalSize = 0;
            foreach (RecordingEntry record in _records)
            {
                RecordingViewModel item = new RecordingViewModel();
                item.DbID = record.Z_PK;
                item.Name = Path.GetFileNameWithoutExtension(record.Path);
                item.Size = record.Sizelength;
                item.TiemDate = (uint)record.Timelength;
                item.FilePath = record.Path;
                item.IsFileExist = true;
                RecordingList.Add(item);
                totalSize += record.Sizelength;
            }
            menuItemModel.CountNumber = _records.Count;
            StatisticalDatas(_records.Count, totalSize);
            IsHasData = _records.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private List<RecordingEntry> GetSelectedRecords()
        {
            List<long> ids = RecordingList.Where(r => r.IsSelected).Select(r => r.DbID).ToList();
            return _records.FindAll(r => ids.Contains(r.Z_PK));
        }

        public override int GetExportCount()
        {
            return _records.Count;
        }

        public override void ExportAllToPc()
        {
            ExportAll(OperatingType.toPC);
        }

        public override void ExportAllToItunes()
        {
            ExportAll(OperatingType.toiTunes);
        }

        /// <summary>
        /// Exports every voice memo inside the transfer the device page's export all runs (its window, count
        /// and end are the page's), as the media pages do; a stopped transfer skips them.
        /// </summary>
        private void ExportAll(OperatingType type)
        {
            if (_records.Count == 0)
            {
                return;
            }
            SingleTransfer transferBg = SingleTransfer.GetInstance();
            if (transferBg.IsBreak)
            {
                foreach (RecordingEntry record in _records)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(Path.GetFileName(record.Path));
                }
                return;
            }
            CopyRecords(transferBg, new List<RecordingEntry>(_records), type);
        }

        public override void ExportSelectedItemsToPC()
        {
            RunExport(GetSelectedRecords(), OperatingType.toPC);
        }

        /// <summary>
        /// Copies voice memos out through the transfer window: to the export folder, or into the
        /// media library. The trial gate is asked before and the transfer counted after.
        /// </summary>
        private void RunExport(List<RecordingEntry> records, OperatingType type)
        {
            if (records == null || records.Count == 0)
            {
                return;
            }
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister
                && !ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT, false, false))
            {
                return;
            }
            SingleTransfer transferBg = SingleTransfer.GetInstance();
            transferBg.TransferType = type;
            bool isToiTunes = type == OperatingType.toiTunes;
            if (!transferBg.PrepareTransferWindow(isToiTunes || IsDragExport))
            {
                return;
            }
            Thread exportThread = new Thread(delegate ()
            {
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && records.Count > validTools.FreeItems)
                {
                    transferBg.IsExceedLimit = true;
                    validTools.IsExceedLimit = true;
                    records = records.GetRange(0, validTools.FreeItems);
                }
                transferBg.PrepareData(records.Count);
                transferBg.PrepareDataComplted();
                CopyRecords(transferBg, records, type);
                transferBg.TransferCompleted(isToiTunes || IsDragExport);
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            });
            exportThread.Start();
            transferBg.ShowTransferWindow();
        }

        /// <summary>
        /// Copies the voice memos out within a running transfer, counting each in it: to the export folder,
        /// or through an emptied temp folder into the media library. It stops once the transfer is stopped
        /// or has counted all it may.
        /// </summary>
        private void CopyRecords(SingleTransfer transferBg, List<RecordingEntry> records, OperatingType type)
        {
            bool isToiTunes = type == OperatingType.toiTunes;
            transferBg.OnCurrentState(string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName), MenuItemCategory.VoiceMemos);

            string exportPath;
            if (isToiTunes)
            {
                exportPath = Path.Combine(ToolsHelper.Tool.CommonTools.GetProgramTempPath(_ipod.DeviceInfo.SerialNumber), "VoiceMemosToiTunes");
                if (Directory.Exists(exportPath))
                {
                    Directory.Delete(exportPath, true);
                }
            }
            else
            {
                exportPath = IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath) ? DragExportFolderPath : transferBg.GetExportPath(MenuItemCategory.VoiceMemos);
            }
            AbstractProgress exporter = new RecordingExporter(_ipod.DeviceInfo.SerialNumber, records, exportPath);
            ManualResetEvent done = new ManualResetEvent(false);
            exporter.FileTotalProgressMessageEvent += (messID, parms) =>
            {
                transferBg.OneItemCompleted(parms != null && parms.Length > 0 ? Convert.ToString(parms[0]) : "");
                if (transferBg.IsBreak || transferBg.CurrentItems == transferBg.TotalItems)
                {
                    exporter.CancelTransfer();
                }
            };
            exporter.FileProgressCompleteEvent += (messID, parms) => done.Set();
            exporter.startProgress();
            done.WaitOne();
            if (isToiTunes)
            {
                iTunesAnalyze.iTunesLibCom.TrackCOM iTunesManager = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                foreach (string file in Directory.GetFiles(exportPath))
                {
                    if (!iTunesManager.AddFileToiTunesLib(file, iTunesAnalyze.iTunesLibCom.AddFileEnum.Music))
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(Path.GetFileName(file));
                    }
                }
            }
            LogMessager.WriteInfo("--------------Export voice memos completed!-------------------------");
        }

        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                LeafContentSwitchMenuVisibilityEvent(para == "true");
            }
        }

        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent();
            }
        }
        #endregion
    }
}
