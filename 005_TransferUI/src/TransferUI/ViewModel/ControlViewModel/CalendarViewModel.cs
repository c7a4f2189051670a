using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.Information.Backup;
using CalrivioPodLib.Parsers.Information.Model;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// The device's calendar page: the events of the device's calendar database, which is copied
    /// from the device to read it and copied back after an event is changed or deleted.
    /// </summary>
    public class CalendarViewModel : DataBaseViewModel
    {
        private const string CalendarDatabase = "/Library/Calendar/Calendar.sqlitedb";

        private IPod _ipod;
        private string _localDatabase;
        private ObservableCollection<CalendarItemViewModel> _dataItems = new ObservableCollection<CalendarItemViewModel>();
        private CalendarItemViewModel _displayItem;

        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        public CalendarViewModel(IPod pod, MenuItemModel menuItem)
        {
            this._ipod = pod;
            this.menuItemModel = menuItem;
            this.ItemName = menuItem.MenuItemName;
            GetDatas();
        }

        public ObservableCollection<CalendarItemViewModel> DataItems
        {
            get { return _dataItems; }
            set
            {
                _dataItems = value;
                OnPropertyChanged("DataItems");
            }
        }

        /// <summary>
        /// The event shown in the detail area.
        /// </summary>
        public CalendarItemViewModel DisplayItem
        {
            get { return _displayItem; }
            set
            {
                _displayItem = value;
                OnPropertyChanged("DisplayItem");
            }
        }

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.DeleteData();
                }, (param) =>
                {
                    return HasSelectedItem();
                });
            }
        }

        /// <summary>
        /// Copies the device's calendar database to a temporary file and lists its events.
        /// </summary>
        private void GetDatas()
        {
            DataItems.Clear();
            if (_ipod == null || !_ipod.FileSystem.FileExists(CalendarDatabase))
            {
                StatisticalCount(0);
                return;
            }
            try
            {
                _localDatabase = Path.Combine(Path.GetTempPath(), "Calendar_" + _ipod.DeviceInfo.SerialNumberForHashing + ".sqlitedb");
                if (File.Exists(_localDatabase))
                    File.Delete(_localDatabase);
                _ipod.CopyFileFromDevice(CalendarDatabase, _localDatabase);
                Backup_Calendar database = new Backup_Calendar();
                database.databasePath = _localDatabase;
                foreach (CalendarEvent calendarEvent in database.QueryCalendars())
                {
                    DataItems.Add(new CalendarItemViewModel(calendarEvent));
                }
            }
            catch (Exception ex)
            {
                _localDatabase = null;
                LogMessager.WriteInfo("Read device calendar error:" + ex.Message);
            }
            StatisticalCount(DataItems.Count);
        }

        /// <summary>
        /// Saves the edit area's summary, url, location and notes into the event shown.
        /// </summary>
        public void ModifyData(string summary, string url, string location, string notes)
        {
            CalendarItemViewModel item = DisplayItem;
            if (item == null || string.IsNullOrEmpty(_localDatabase))
                return;
            bool saved = WriteDevice("UPDATE CalendarItem SET summary = @summary, url = @url, location = @location, description = @description WHERE ROWID = @key",
                command =>
                {
                    command.Parameters.AddWithValue("@summary", summary);
                    command.Parameters.AddWithValue("@url", url);
                    command.Parameters.AddWithValue("@location", location);
                    command.Parameters.AddWithValue("@description", notes);
                    command.Parameters.AddWithValue("@key", item.Key);
                });
            if (saved)
            {
                item.Summary = summary;
                item.Url = url;
                item.Location = location;
                item.Description = notes;
                DisplayItem = item;
            }
        }

        private void DeleteData()
        {
            List<CalendarItemViewModel> selectItems = GetSelectedItems();
            if (selectItems.Count == 0 || string.IsNullOrEmpty(_localDatabase))
                return;
            string tipsStr = LanguageResManager.GetResourceValue(selectItems.Count == 1 ? "MSG_COM_Confirm_Before_Delete_2" : "MSG_COM_Confirm_Before_Delete");
            if (!ToolsHelperView.OpenConfirmWindow(tipsStr, ButtonType.YesNO))
                return;
            bool deleted = true;
            foreach (CalendarItemViewModel item in selectItems)
            {
                deleted &= WriteDevice("DELETE FROM CalendarItem WHERE ROWID = @key",
                    command => command.Parameters.AddWithValue("@key", item.Key));
            }
            if (deleted)
            {
                foreach (CalendarItemViewModel item in selectItems)
                    DataItems.Remove(item);
                if (selectItems.Contains(DisplayItem))
                    DisplayItem = null;
                IsHasData = DataItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                StatisticalCount(DataItems.Count);
            }
        }

        /// <summary>
        /// Runs one statement on the local copy and copies it back onto the device.
        /// </summary>
        private bool WriteDevice(string sql, Action<SQLiteCommand> setParameters)
        {
            try
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + _localDatabase))
                {
                    connection.Open();
                    using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                    {
                        setParameters(command);
                        command.ExecuteNonQuery();
                    }
                }
                SQLiteConnection.ClearAllPools();
                _ipod.CopyFileToDevice(_localDatabase, CalendarDatabase);
                return true;
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Write device calendar error:" + ex.Message);
                return false;
            }
        }

        public bool HasSelectedItem()
        {
            return DataItems.Any(item => item.IsSelected);
        }

        public List<CalendarItemViewModel> GetSelectedItems()
        {
            return DataItems.Where(item => item.IsSelected).ToList();
        }

        public List<CalendarItemViewModel> GetAllItems()
        {
            return DataItems.ToList();
        }

        #region Export

        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ExportSelectedItemsToPC();
                }, (param) =>
                {
                    return HasSelectedItem();
                });
            }
        }

        public override int GetExportCount()
        {
            return DataItems.Count;
        }

        public override void ExportAllToPc()
        {
            GenerateFile(true);
        }

        public override void ExportAllToItunes()
        {
        }

        public override void ExportSelectedItemsToPC()
        {
            List<CalendarItemViewModel> toExportItems = GetSelectedItems();
            if (toExportItems.Count == 0)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
            bool regsterResult = true;
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                regsterResult = ProgramValidTools.getInstance().OpenRegisterWindow(TimingEnum.PrepareT, false, false);
            }
            if (regsterResult)
            {
                SingleTransfer singleT = SingleTransfer.GetInstance();
                singleT.TransferType = OperatingType.toPC;
                if (singleT.PrepareTransferWindow(false))
                {
                    Thread thread = new Thread(new ThreadStart(() =>
                    {
                        singleT.PrepareData(toExportItems.Count);
                        singleT.PrepareDataComplted();
                        this.GenerateFile(false);
                        singleT.TransferCompleted(false);
                    }));
                    thread.Start();
                    singleT.ShowTransferWindow();
                }
            }
        }

        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.Calendar);
            if (SettingModel.GetInstance().CalendarFormat == ".csv")
            {
                GenerateCsvFile generateFile = new GenerateCsvFile(MenuItemCategory.Calendar, this, all);
                generateFile.SaveGenerateFile();
            }
            else
            {
                GenerateTextFile generateFile = new GenerateTextFile(MenuItemCategory.Calendar, this, all);
                generateFile.SaveGenerateFile();
            }
        }

        public override void LoadViewModelData()
        {
        }

        #endregion

        #region Navigation

        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
                LeafContentSwitchMenuVisibilityEvent.Invoke(para == "true");
        }

        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
                BackToManagementEvent.Invoke();
        }

        #endregion
    }
}
