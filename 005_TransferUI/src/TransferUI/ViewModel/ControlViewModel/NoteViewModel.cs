/*
 * Manages a device's notes for a WPF view. It loads notes from an IServiceNote bound to the device
 * into AllNotes and mirrors them as NoteItemViewModel rows in NoteItems, which serve display,
 * search, delete, edit, insert, export to file and copy to another device. Each editing operation
 * follows one pattern: a short thread hops back to the UI dispatcher to open a modal
 * LoadingWindow, and the LoadDataEvent handler then does the service call on another thread,
 * closes the window and clears the shared _loadWindow field. When CheckICloudIsOpen returns true,
 * loading and edits are replaced by the iCloud prompt window. After data changes, statistics
 * pushes the item count to the menu entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Information.Interface;
using CalrivioPodLib.Parsers.Information.Model;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using System.Windows.Input;
using CalrivioPodLib.Parsers.Information.Factory;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TransferUI.Properties;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// AllNotes holds the Note objects returned by the service and is what edits, deletes and
    /// copies act on. NoteItems holds only what is shown, which after a search can be a subset.
    /// Selected rows are therefore mapped back to notes by NoteKey rather than by position.
    /// </summary>
    public class NoteViewModel : DataBaseViewModel
    {
        #region var
        private IPod _ipod;
        private IServiceNote _serviceNote;
        private ObservableCollection<NoteItemViewModel> _noteItems = new ObservableCollection<NoteItemViewModel>();
        /// <summary>
        /// Replaced wholesale by the QueryNotes result, which may be null, so every reader checks
        /// for null before use.
        /// </summary>
        public List<Note> AllNotes = new List<Note>();
        /// <summary>
        /// A single shared slot for the modal window of whichever operation is running. Each
        /// completion handler unsubscribes, closes and nulls it.
        /// </summary>
        private LoadingWindow _loadWindow = null;
        /// <summary>
        /// The row being edited. The caller must set this and newContent before calling ModifyData,
        /// because OnModifyDataEvent reads both from a background thread.
        /// </summary>
        public NoteItemViewModel currentNoteModle;
        /// <summary>
        /// Plain text from the edit box with \r\n line breaks. Both modify and insert convert it
        /// with ModifySaveContent before saving.
        /// </summary>
        public string newContent = "";
        private string _currentDate = "";
        private string _currentContent = "";
        /// <summary>
        /// The view model of another connected device. OnInsertNoteToOtherDevice writes into its
        /// service and then refreshes it, so it must be assigned before that call.
        /// </summary>
        private NoteViewModel _targetDeviceNoteVM;
        /// <summary>
        /// Set by LoadViewModelData from the device version, together with AddMargin; the margin
        /// starts at 15 on the left.
        /// </summary>
        private Visibility _addVisual;
        private Thickness _addMargin =new Thickness(15, 0, 0, 0);
        #endregion

        #region 构造函数
        /// <summary>
        /// Gets a note service from the factory, binds it to the device and loads the notes at once
        /// on the constructing thread. If the factory returns null, nothing is loaded and
        /// _serviceNote stays null.
        /// </summary>
        public NoteViewModel(IPod pod, MenuItemModel menuItem)
        {
            this._ipod = pod;
            this.menuItemModel = menuItem;
            this.ItemName = menuItem.MenuItemName;
            this._serviceNote = InformationFactory.CreateServiceNote();
            if (this._serviceNote != null)
            {
                this._serviceNote.devicePod = this._ipod;
                // Runs synchronously. When the constructor runs on the UI thread, the
                // Dispatcher.Invoke calls inside GetDatas execute inline.
                GetDatas();
            }
          
        }
        #endregion

        #region Property
        public ObservableCollection<NoteItemViewModel> NoteItems
        {
            get
            {
                return this._noteItems;
            }
            set
            {
                this._noteItems = value;
                this.OnPropertyChanged("NoteItems");
            }
        }

        public string CurrentDate
        {
            get
            {
                return this._currentDate;
            }
            set
            {
                this._currentDate = value;
                this.OnPropertyChanged("CurrentDate");
            }
        }

        public string CurrentContent
        {
            get
            {
                return this._currentContent;
            }
            set
            {
                this._currentContent = value;
                this.OnPropertyChanged("CurrentContent");
            }
        }

        /// <summary>
        /// The setter raises no change notification, so bindings to this property do not update
        /// when it is reassigned.
        /// </summary>
        public NoteViewModel TargetDeviceNoteVM
        {
            get
            {
                return this._targetDeviceNoteVM;
            }
            set
            {
                this._targetDeviceNoteVM = value;
            }
        }

        public Visibility AddVisual
        {
            get { return _addVisual; }
            set { _addVisual = value; OnPropertyChanged("AddVisual"); }
        }

        public Thickness AddMargin
        {
            get {return _addMargin ; }
            set { _addMargin = value; OnPropertyChanged("AddMargin"); }
        }

        #endregion

        #region refresh
        /// <summary>
        /// Every read builds a new RelayCommand with no CanExecute delegate, so refresh is never
        /// disabled by selection state.
        /// </summary>
        public ICommand RefreshNoteCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.RefreshData();
                });
            }
            set
            {
                _refreshNoteCommand = value;
            }
        }

        /// <summary>
        /// Reloads the list behind a modal loading window, or shows the iCloud prompt instead when
        /// CheckICloudIsOpen returns true.
        /// </summary>
        public void RefreshData()
        {
            if (!CheckICloudIsOpen())
            {
                // The thread only hands the work to the dispatcher. Dispatcher.Invoke blocks this
                // thread until ShowDialog returns, because ShowDialog runs inside the invoked
                // delegate.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this._loadWindow = new LoadingWindow(TipsType.Refresh);
                        this._loadWindow.Tag = this._ipod.DeviceInfo.SerialNumber;
                        this._loadWindow.Owner =(Window ) TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                        this._loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        // The handler is attached before ShowDialog because ShowDialog does not
                        // return until the window is closed, which only the handler does.
                        this._loadWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        this._loadWindow.ShowDialog();
                    }));
                }));
                thread.Start();
            }
            else
            {
                ToolsHelperView.OpeniCloudWindow();
            }
        }

        /// <summary>
        /// Runs GetDatas on a named background thread, then closes the loading window on the UI
        /// thread.
        /// </summary>
        private void OnLoadDataEvent()
        {
            new Thread(new ThreadStart(() =>
            {
                this.GetDatas();
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this._loadWindow != null)
                    {
                        // Removing with a fresh delegate instance works because delegate equality
                        // compares target and method, so the handler attached in RefreshData is
                        // the one removed.
                        this._loadWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnLoadDataEvent);
                        this._loadWindow.Close();
                        this._loadWindow = null;
                    }

                }));
            }))
            {
                Name = "Refresh_Data"
            }.Start();
        }
        #endregion

        #region Get
        /// <summary>
        /// Clears both collections, queries the service unless CheckICloudIsOpen is true, sets the
        /// empty-state flag, and rebuilds NoteItems sorted newest first.
        /// </summary>
        private void GetDatas()
        {
            // The clear runs on the dispatcher because NoteItems is an ObservableCollection that
            // WPF bindings expect to be changed on the UI thread.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (this.AllNotes != null)
                {
                    AllNotes.Clear();
                }
                if (NoteItems != null)
                {
                    this.NoteItems.Clear();
                }
                
            }));
            
            
            
            // When the check is false, the iCloud marker is hidden and the device is queried. When
            // it is true, the marker is shown and AllNotes stays the list cleared above, so the
            // empty state is displayed.
            if (!CheckICloudIsOpen())
            {
                menuItemModel.IcloudVisibiliy = Visibility.Collapsed;
                try
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query notes from service");
                    // If QueryNotes throws, the exception is only logged and AllNotes keeps the
                    // list cleared above, so the view shows no notes.
                    this.AllNotes = this._serviceNote.QueryNotes();
                    if (AllNotes!=null )
                    {  
                        ToolsHelper.SysLog.LogMessager.WriteInfo("Query notes from service end .count:" + this.AllNotes.Count.ToString());
                    }
                  
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Query Device Notes Is Error. Exception:" + ex.Message);
                }
            }
            else
            {
                menuItemModel.IcloudVisibiliy = Visibility.Visible;
            }
            // Shows the empty-state marker for a null or empty list and hides it otherwise. For
            // example, 0 notes gives Visible and 3 notes give Collapsed.
            if (this.AllNotes != null)
            {
                if (this.AllNotes.Count == 0)
                {
                    IsHasData = Visibility.Visible;
                }
                else
                {
                    IsHasData = Visibility.Collapsed;
                }

            }
            else
            {
                IsHasData = Visibility.Visible;
            }

            IEnumerable<Note> dealNote;
            if (AllNotes != null && AllNotes.Count > 0)
            {
                 // The sorting only affects display order; AllNotes itself keeps the query order.
                 // OnSerarchNote with an empty search lists AllNotes in that unsorted order.
                 dealNote = AllNotes.OrderByDescending(a=>a.DateCreated);
                foreach (Note note in dealNote)
                {
                    NoteItemViewModel noteItemVM = new NoteItemViewModel();
                    noteItemVM.NoteKey = note.NoteKey;
                    noteItemVM.NoteTitle = note.Subject;
                    noteItemVM.NoteContent = note.Content;
                   
                    noteItemVM.CreateDate = note.DateCreated.ToShortDateString();
                    noteItemVM.CreateDateTime = note.DateCreated;
                    noteItemVM.ModifyDate = note.DateModified.ToShortDateString();
                    // Each row is added with its own Invoke, so rows appear one at a time while
                    // the loop runs on a background thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.NoteItems.Add(noteItemVM);
                    }));

                }
            }
            // Updates the menu count from the rebuilt NoteItems.
            statistics();
        }

        #endregion

        #region 备份到其他设备

        /// <summary>
        /// Enabled only while CanExportBetweenDevice finds a selected row and at least one
        /// connected device.
        /// </summary>
        public ICommand ExportToOtherDeviceCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ExportToOtherDeviceMethod();
                },(param)=>
                {
                    return CanExportBetweenDevice();
                });
            }
            set
            {
                _exportToOtherDeviceCommand = value;
            }
        }
       
        #endregion

        #region delete

        /// <summary>
        /// Enabled only while some row is selected.
        /// </summary>
        public ICommand DeleteNoteCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.DeleteData();
                },(param)=>
                {
                    return HasSelectedItem();
                });
            }
            set
            {
                _deleteNoteCommand = value;
            }
        }

        /// <summary>
        /// Confirms the deletion with the user and then opens the loading window whose handler
        /// deletes the notes. The whole dialog sequence runs inside a dispatcher call.
        /// </summary>
        public void DeleteData()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!CheckICloudIsOpen())
                    {
                        List<NoteItemViewModel> selectItems = this.GetSelectedItems();
                        // Without a selection, a message is shown and no loading window is opened.
                        if (selectItems == null || selectItems.Count == 0)
                        {
                            string toNoItemTips = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                            ToolsHelperView.OpenMessageWindow(toNoItemTips);
                            return;
                        }
                        string tipsStr = "";
                        // One selected row and several selected rows use different confirmation
                        // texts.
                        if (selectItems.Count == 1)
                        {
                            tipsStr = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete_2");

                        }
                        else
                        {
                            tipsStr = LanguageResManager.GetResourceValue("MSG_COM_Confirm_Before_Delete");
                        }
                        bool confirmResult = ToolsHelperView.OpenConfirmWindow(tipsStr, ButtonType.YesNO);
                        if (confirmResult)
                        {
                            this._loadWindow = new LoadingWindow(TipsType.Delete);
                            this._loadWindow.Tag = this._ipod.DeviceInfo.SerialNumber;
                            TransferUI.Utilities.MainViewManager mainManager = TransferUI.Utilities.MainViewManager.getInstence();
                            // Owner is set only when the main window exists; otherwise the loading
                            // window opens without an owner.
                            if (mainManager.MainWindowObject != null)
                            {
                                this._loadWindow.Owner = (Window)mainManager.MainWindowObject;
                            }
                            this._loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            this._loadWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                            this._loadWindow.ShowDialog();
                        }//end
                    }//end if
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow();
                    }
                }));
            }));
            thread.Start();
        }

        /// <summary>
        /// Deletes the selected notes on the device, removes them from AllNotes and NoteItems,
        /// updates the counts and closes the loading window.
        /// </summary>
        public void OnDeleteDataEvent()
        {
            new Thread(new ThreadStart(() =>
            {
                
                // Resolved by NoteKey against AllNotes, so rows with an empty key or no matching
                // note are not deleted.
                List<Note> selectNotes = this.GetSelectedNotes();
                if (selectNotes!= null && selectNotes.Count>0)
                {
                    this._serviceNote.DeleteNotes(selectNotes);
                    // GetSelectedNotes returns the same objects held in AllNotes, so Contains
                    // finds and removes exactly those entries.
                    AllNotes.RemoveAll(n => selectNotes.Contains(n));
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // The selection is re-read on the UI thread, and the rows still marked
                        // selected are the ones removed from the view.
                        List<NoteItemViewModel> selectedItems = this.GetSelectedItems();
                        if (selectedItems!= null && selectedItems.Count>0&& NoteItems!= null&& NoteItems.Count>0)
                        {
                            foreach (NoteItemViewModel item in selectedItems)
                            {
                                if (NoteItems.Contains(item))
                                {
                                    NoteItems.Remove(item);
                                }
                            }

                        }
                        //刷新视图
                        if (NoteItems != null)
                        {
                            if (NoteItems.Count == 0)
                            {
                                IsHasData = Visibility.Visible;
                            }
                            else
                            {
                                IsHasData = Visibility.Collapsed;
                                // The first remaining row is selected, so a selection still exists
                                // after the delete.
                                NoteItems.First().IsSelected = true;
                            }
                        }
                    }));
                }
                // Runs even when nothing was selected, so the counts are refreshed in every case.
                statistics();
                
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this._loadWindow != null)
                    {
                        this._loadWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
                        this._loadWindow.Close();
                        this._loadWindow = null;
                    }

                }));
            }))
            {
                Name = "delete_thread"
            }.Start();
        }
        #endregion

        #region modify
        /// <summary>
        /// Opens the modify loading window, or the iCloud prompt when CheckICloudIsOpen returns
        /// true. The edit itself is done by OnModifyDataEvent.
        /// </summary>
        public void ModifyData()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!CheckICloudIsOpen())
                    {
                        this._loadWindow = new LoadingWindow(TipsType.Modify);
                        this._loadWindow.Tag = this._ipod.DeviceInfo.SerialNumber;
                        TransferUI.Utilities.MainViewManager mainManager = TransferUI.Utilities.MainViewManager.getInstence();
                        if (mainManager.MainWindowObject != null)
                        {
                            this._loadWindow.Owner = (Window)mainManager.MainWindowObject;
                        }
                        this._loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this._loadWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                        this._loadWindow.ShowDialog();
                    }//end if
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow();
                    }
                }));
            }));
            thread.Start();
        }
        public void OnModifyDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // If any input is missing, nothing is saved, but the loading window below is still
                // closed so the modal dialog ends.
                if (currentNoteModle != null && _serviceNote != null && AllNotes != null)
                {
                    // Finds the note with the same NoteKey as the edited row; the first match is
                    // used.
                    Note modifiedNote = AllNotes.Find(p => p.NoteKey == currentNoteModle.NoteKey);
                    if (modifiedNote != null)
                    {
                        // The stored form is HTML-like. For example, "a\r\nb" is saved as
                        // "a<div>b</div>".
                        string saveContent = ModifySaveContent(newContent);
                        modifiedNote.Content = saveContent;
                        List<Note> list = new List<Note>();
                        list.Add(modifiedNote);
                        _serviceNote.ModifyNotes(list);

                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            currentNoteModle.NoteKey = modifiedNote.NoteKey;
                            currentNoteModle.NoteTitle = modifiedNote.Subject;
                            currentNoteModle.NoteContent = modifiedNote.Content;
                            currentNoteModle.CreateDate = modifiedNote.DateCreated.ToShortDateString();
                            currentNoteModle.ModifyDate = modifiedNote.DateModified.ToShortDateString();
                            // The edit box gets the text converted back to line breaks, and the
                            // date shown is the modified date read after ModifyNotes returned.
                            this.CurrentContent = ModifyShowContent(currentNoteModle.NoteContent);
                            this.CurrentDate = currentNoteModle.ModifyDate;
                        }));
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (this._loadWindow != null)
                    {
                        this._loadWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                        this._loadWindow.Close();
                        this._loadWindow = null;
                    }

                }));
            }));
            thread.Start();
        } 
        #endregion

        #region insert

        /// <summary>
        /// Returns immediately when there is no note service, so no window opens.
        /// </summary>
        public void InsertData()
        {
            if (_serviceNote == null)
            {
                
                return;
            }
            Thread thread = new Thread(new ThreadStart(() =>
            {

                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!CheckICloudIsOpen())
                    {
                        this._loadWindow = new LoadingWindow(TipsType.Insert);
                        this._loadWindow.Tag = this._ipod.DeviceInfo.SerialNumber;
                        TransferUI.Utilities.MainViewManager mainManager = TransferUI.Utilities.MainViewManager.getInstence();
                        if (mainManager.MainWindowObject != null)
                        {
                            this._loadWindow.Owner = (Window)mainManager.MainWindowObject;
                        }
                        this._loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        this._loadWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnInsertDataEvent);
                        this._loadWindow.ShowDialog();
                    }//end if
                    else
                    {
                        ToolsHelperView.OpeniCloudWindow();
                    }
                }));
            }));
            thread.Start();
        }
        /// <summary>
        /// Builds a new note from newContent, adds it to AllNotes and the device, then adds and
        /// selects a row for it.
        /// </summary>
        public void OnInsertDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                Note insertNote = new Note();
                string saveContent = ModifySaveContent(newContent);
                insertNote.Content = saveContent;
                // The subject is the first 20 characters of the converted content. A 25-character
                // single-line text with no spaces keeps its first 20 characters, while "hello
                // world" becomes "hello&nbsp;world" (16 characters) and is used whole.
                if (saveContent.Length > 20)
                {
                    insertNote.Subject = saveContent.Substring(0, 20);
                }
                else
                {
                    insertNote.Subject = saveContent;
                }
               
                // AllNotes can be null when the last query returned null.
                if (AllNotes == null)
                {
                    AllNotes = new List<Note>();
                }
                // The note is added locally before the service insert is called.
                AllNotes.Add(insertNote);
                List<Note> list = new List<Note>();
                list.Add(insertNote);
                _serviceNote.InsertNotes(list);
                // The row is filled after InsertNotes returns, so the key and dates are read from
                // the note as they stand at that point.
                NoteItemViewModel noteItemVM = new NoteItemViewModel();
                noteItemVM.NoteKey =insertNote.NoteKey;
                noteItemVM.NoteContent = insertNote.Content;
                noteItemVM.NoteTitle = insertNote.Subject;
                noteItemVM.CreateDate = insertNote.DateCreated.ToShortDateString();
                noteItemVM.CreateDateTime = insertNote.DateCreated;
                noteItemVM.ModifyDate = insertNote.DateModified.ToShortDateString();
                noteItemVM.IsSelected = true;
                // Adding the row, updating the counts and closing the window happen in one UI
                // step, so the count already includes the new note when the dialog ends.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.NoteItems.Add(noteItemVM);
                    this.statistics();
                    if (this._loadWindow != null)
                    {
                        this._loadWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnInsertDataEvent);
                        this._loadWindow.Close();
                        this._loadWindow = null;
                    }
                }));
                //刷新视图
               
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (NoteItems != null)
                    {
                        if (NoteItems.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                            // The new row was created selected; this keeps it selected once the
                            // list is known to be non-empty.
                            noteItemVM.IsSelected = true;
                        }
                    }
                }));
            }));
            thread.Start();
        }
        #endregion

        #region Export

        /// <summary>
        /// Enabled only while some row is selected.
        /// </summary>
        public ICommand ExportNoteCommand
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
            set
            {
                _exportNoteCommand = value;
            }
        }

        /// <summary>
        /// Exports the selected rows to a file on the PC through the SingleTransfer progress
        /// window, after a registration check.
        /// </summary>
        public override void ExportSelectedItemsToPC()
        {
            List<NoteItemViewModel> ToexportItems = GetSelectedItems();
            if (ToexportItems != null && ToexportItems.Count > 0)
            {
               
                bool regsterResult = true;
                // When the software is not registered, the registration window decides whether the
                // export goes on; a false result stops it silently.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools programValidTool = ProgramValidTools.getInstance();
                    regsterResult = programValidTool.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (regsterResult)
                {
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    Thread thread;
                    // If the transfer window cannot be prepared, nothing is exported.
                    if (singleT.PrepareTransferWindow(false))
                    {
                        // File generation runs on its own thread, while ShowTransferWindow is
                        // called afterwards on the current thread to display progress.
                        thread = new Thread(new ThreadStart(() =>
                        {
                            // The number of selected rows is announced as the work size, and
                            // GenerateFile(false) then writes only the selection.
                            singleT.PrepareData(ToexportItems.Count);
                            singleT.PrepareDataComplted();
                            this.GenerateFile(false);
                            singleT.TransferCompleted(false);
                        }));
                        thread.Start();
                        singleT.ShowTransferWindow();
                    }
                }
            }else
            {
                //请选择导出项
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
            }
        }

        //导出整个备忘录
        private void ExportAll()
        {
            GenerateFile(true);
        }

        /// <summary>
        /// Chooses the file generator from the NoteFormat setting: ".csv" gives CSV, ".html" gives
        /// HTML, and any other value, including null, gives plain text. Each generator receives
        /// this view model and the all flag to read the notes from.
        /// </summary>
        private void GenerateFile(bool all)
        {
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_7"), MenuItemCategory.Notes);
            String exportFormat = SettingModel.GetInstance().NoteFormat;
            if (exportFormat == ".csv")
            {
                GenerateCsvFile generateFile = new GenerateCsvFile(MenuItemCategory.Notes, this, all);
                generateFile.SaveGenerateFile();
            }
            else if (exportFormat == ".html")
            {
                GenerateHtmlFile generateFile = new GenerateHtmlFile(MenuItemCategory.Notes, this, all);
                generateFile.SaveGenerateFile();
            }
            else
            {
                GenerateTextFile generateFile = new GenerateTextFile(MenuItemCategory.Notes, this, all);
                generateFile.SaveGenerateFile();
            }


        }

        #endregion

        #region Backup

        /// <summary>
        /// Does nothing without a device. Otherwise it opens the device-to-device window, passing
        /// this view model as the source, with a log line before and after.
        /// </summary>
        private void ExportToOtherDeviceMethod()
        {
            if (_ipod == null)
            {
                return;
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------"+menuItemModel.MenuItemName +" to Device 1--------------");
            TransferHelper.OpenToDeviceWindow(this, _ipod);
            ToolsHelper.SysLog.LogMessager.WriteInfo("--------------" + menuItemModel.MenuItemName + " to Device 2--------------");
        }

        /// <summary>
        /// Copies the selected notes into TargetDeviceNoteVM's device, closes this view model's
        /// loading window, then refreshes the target list.
        /// </summary>
        public void OnInsertNoteToOtherDevice()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // The notes come from this device's AllNotes, so the target receives the same Note
                // objects.
                List<Note> insertedNotes = this.GetSelectedNotes();
                if(insertedNotes!=null&&insertedNotes.Count>0)
                {
                    TargetDeviceNoteVM._serviceNote.InsertNotes(insertedNotes);
                }
                if (_loadWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this._loadWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnModifyDataEvent);
                        this._loadWindow.Close();
                        this._loadWindow = null;
                    }));
                }
                // The refresh opens the target's own loading window and reloads its notes from its
                // device.
                TargetDeviceNoteVM.RefreshData();
            }));
            thread.Start();
        }
        #endregion

        #region import
        private void Import()
        {

        }
        //传到IPOD
        public void ToDeviceNotes(List<Note> insertedNotes)
        {
            
            // Inserts straight into this device's service, with no loading window and no update of
            // AllNotes, NoteItems or the counts.
            this._serviceNote.InsertNotes(insertedNotes);
        }
        #endregion

        #region Delegate
        /// <summary>
        /// Raised by BackToDeviceManageViewMethod when the view should return to device management.
        /// </summary>
        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;
        /// <summary>
        /// Raised with true or false by LeafContentMenuItemSwitchMethod.
        /// </summary>
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion

        #region command


        /// <summary>
        /// Each read builds a new command that raises BackToManagementEvent.
        /// </summary>
        public ICommand BackToDeviceManageViewCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.BackToDeviceManageViewMethod();
                });
            }
            set
            {
                _backToDeviceManageViewCommand = value;
            }
        }

        /// <summary>
        /// The command parameter is cast to string, so a non-string parameter throws
        /// InvalidCastException when the command runs.
        /// </summary>
        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.LeafContentMenuItemSwitchMethod((string)param);
                });
            }
            set
            {
                _leafContentMenuItemsVisiableCommand = value;
            }
        }
        #endregion


        #region function
        /// <summary>
        /// Only the exact string "true" passes true. "True", null or any other value passes false,
        /// and nothing happens when no handler is attached.
        /// </summary>
        public void LeafContentMenuItemSwitchMethod(string para)
        {
            if (LeafContentSwitchMenuVisibilityEvent != null)
            {
                if (para == "true")
                {
                    LeafContentSwitchMenuVisibilityEvent.Invoke(true);
                }
                else
                {
                    LeafContentSwitchMenuVisibilityEvent.Invoke(false);
                }
            }
        }

        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void BackToDeviceManageViewMethod()
        {
            if (BackToManagementEvent != null)
            {
                BackToManagementEvent.Invoke();
            }
        }


        #endregion

        #region Private Method
        //检查icloud开关是否是打开的
        private bool CheckICloudIsOpen()
        {
            // Returns the service's CheckNoteValid result. A true result sends every operation in
            // this class to the iCloud prompt. It requires a non-null _serviceNote.
            return _serviceNote.CheckNoteValid();
        }
        //修改之后，保存的时候做一下替换
        public string ModifySaveContent(string str)
        {
            // Converts edit-box text to the stored HTML-like form. For example, "a\r\n\r\nb"
            // becomes "a</div><div></div><div>b", then "a<div><br></div><div>b</div>". Null or
            // empty input returns "".
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("\r\n", "</div><div>");
                if (str.Contains("</div><div>"))
                {
                    // str.Count() is the LINQ character count, equal to Length, so "</div>" is
                    // appended at the end to close the last line.
                    str = str.Insert(str.Count(),"</div>");
                    // The first "</div>" is dropped because the first line was never opened with a
                    // div.
                    str = str.Remove(str.IndexOf("</div>"), 6);
                    // Empty lines get a <br> so they keep their height.
                    str = str.Replace("<div></div>", "<div><br></div>");

                }
                // Spaces become &nbsp;. The markup added above contains no spaces, so it is not
                // affected.
                str = str.Replace(" ", "&nbsp;");
                return str;
            }
            return "";
        }

        //修改的时候显示到textbox时
        public string ModifyShowContent(string content)
        {
            // Reverses ModifySaveContent. For example, "a<div><br></div><div>b</div>" becomes
            // "a\r\n\r\nb" and "a&nbsp;b" becomes "a b".
            string resultStr = content;
            resultStr = resultStr.Replace("<div>", "\r\n");
            resultStr = resultStr.Replace("</div>", "");
            resultStr = resultStr.Replace("<br>","");
            resultStr = resultStr.Replace("&nbsp;", " ");
            return resultStr;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing is selected, so callers check for
        /// null.
        /// </summary>
        public List<NoteItemViewModel> GetSelectedItems()
        {
            if (NoteItems != null && NoteItems.Count > 0)
            {
                var selectItems = NoteItems.Where(n => n.IsSelected);
                if (selectItems != null && selectItems.Count() > 0)
                {
                    return selectItems.ToList<NoteItemViewModel>();
                }
            }
            return null;
        }

        /// <summary>
        /// Returns null when there are no rows.
        /// </summary>
        public List<NoteItemViewModel> GetAllItems()
        {
            if (NoteItems != null && NoteItems.Count > 0)
            {
                return NoteItems.ToList<NoteItemViewModel>();
            }
            return null;
        }

        //从选中的item中获取notekey
        public List<string> GetSelectedNotesKeys()
        {
            if (NoteItems != null && NoteItems.Count > 0)
            {
                // Rows without a NoteKey are skipped, so they can never be mapped to a note.
                var selectItems = NoteItems.Where(n => n.IsSelected && !string.IsNullOrEmpty(n.NoteKey)).Select(n => n.NoteKey);
                if (selectItems != null && selectItems.Count() > 0)
                {
                    return selectItems.ToList<string>();
                }
            }
            return null;
        }

        //从选中的notekey中获取note对象
        public List<Note> GetSelectedNotes()
        {
            // Always returns a list, empty when nothing matches. Order follows AllNotes, not the
            // on-screen order.
            List<string> selectKeys = GetSelectedNotesKeys();
            List<Note> results = new List<Note>();
            if (selectKeys != null && selectKeys.Count > 0 && _serviceNote != null && AllNotes != null && AllNotes.Count > 0)
            {
                foreach (Note item in AllNotes)
                {
                    if (selectKeys.Contains(item.NoteKey))
                    {
                        results.Add(item);
                    }
                }
            }
            return results;
        }

        #region 统计信息

        /// <summary>
        /// Passes the exportable count to the base StatisticalDatas, mirrors the row count on the
        /// menu entry, and enables its button.
        /// </summary>
        private void statistics()
        {
            int exportAll = GetExportCount();
            StatisticalDatas(exportAll, 0);
            if (this.NoteItems == null || NoteItems.Count == 0)
            {
                menuItemModel.CountNumber = 0;
            }
            else
            {
                menuItemModel.CountNumber = NoteItems.Count;
            }
            menuItemModel.IsBtnEnabled = true;
        }

        /// <summary>
        /// True only when at least one row is selected and CIPodManager reports at least one
        /// connected device.
        /// </summary>
        private bool CanExportBetweenDevice()
        {
            bool selectIsAvliable = false;
            foreach (NoteItemViewModel NoteItem in NoteItems)
            {
                if (NoteItem.IsSelected)
                {
                    selectIsAvliable = true;
                    break;
                }
            }
            if (selectIsAvliable)
            {
                CIPodManager podManager = CIPodManager.getInstence();
                List<IPod> devices = podManager.GetAllCIPod();
                if (devices != null && devices.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region 选中项
        /// <summary>
        /// Used as the CanExecute check for the delete and export commands; it stops at the first
        /// selected row.
        /// </summary>
        public bool HasSelectedItem()
        {
            foreach (NoteItemViewModel NoteItem in NoteItems)
            {
                if (NoteItem.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Adjusts the add button from the device version and, when CheckICloudIsOpen returns true,
        /// shows the iCloud prompt.
        /// </summary>
        public override void LoadViewModelData()
        {
            if (_ipod == null)
            {
                return;
            }

            //version
            string version = _ipod.DeviceInfo.Version;
            // Versions 9.0 and above hide the add button and zero its margin; for example "8.4"
            // keeps it visible with a left margin of 15. The device version string must parse as a
            // System.Version with at least two numeric parts.
            Version oldVersion = new Version("9.0");
            Version mainVersion = new Version(version);
            if (mainVersion >= oldVersion)
            {
                AddMargin =new Thickness (0);
                AddVisual = Visibility.Collapsed;
            }else
            {
                AddMargin = new Thickness(15, 0, 0, 0);
                AddVisual = Visibility.Visible;
            }

            // The prompt is opened through a thread and the dispatcher, so this method returns
            // before the prompt appears.
            if (CheckICloudIsOpen())
            {
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ToolsHelperView.OpeniCloudWindow();
                    }));
                }));
                thread.Start();
            }
        }

        #endregion

        #region 导出
        //获取可以导出数量的数量，
        //为了和详细信息中的导出数量保持一致，添加的方法
        public override int GetExportCount()
        {
            // Counts the shown rows, so after a search only the filtered rows count as exportable.
            List<NoteItemViewModel> noteitems = GetAllItems();
            if (noteitems != null)
            {
                return noteitems.Count;
            }
            return 0;
        }

        /// <summary>
        /// Writes all shown notes by calling GenerateFile(true) directly on the calling thread,
        /// without the preparation steps used by ExportSelectedItemsToPC.
        /// </summary>
        public override void ExportAllToPc()
        {
            ExportAll();
        }

        public override void ExportAllToItunes()
        {
        }
        #endregion

        #region 搜索

        /// <summary>
        /// Stores the search text and, when CheckIsSearch says the list must change, runs
        /// OnSerarchNote behind a modal loading window.
        /// </summary>
        public override void SearchData(string searchString)
        {
            SearchString = searchString;
            if (CheckIsSearch())
            {
                this._loadWindow = new LoadingWindow(TipsType.Delete);
                this._loadWindow.Tag = this._ipod.DeviceInfo.SerialNumber;
                string resultStr = LanguageResManager.GetResourceValue("MSG_Id_3");
                this._loadWindow.SetLoadingTips(resultStr);
                this._loadWindow.Owner = (Window)TransferUI.Utilities.MainViewManager.getInstence().MainWindowObject;
                this._loadWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                this._loadWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSerarchNote);
                this._loadWindow.ShowDialog();
            }
        }

        /// <summary>
        /// An empty search reloads only when the list is currently filtered; for example, 3 shown
        /// rows against 10 notes gives true, and 10 against 10 gives false. A non-empty search runs
        /// whenever any notes exist.
        /// </summary>
        private bool CheckIsSearch()
        {
            bool result = false;
            int notesCount = AllNotes != null ? AllNotes.Count : 0;
            if (string.IsNullOrEmpty(SearchString))
            {
                if (NoteItems.Count != notesCount)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                if (AllNotes == null || AllNotes.Count == 0)
                {
                    result = false;
                }
                else
                {
                    
                    result = true;
                }
            }
            return result;
        }

        
        /// <summary>
        /// Rebuilds NoteItems from AllNotes: all notes for an empty search, otherwise those whose
        /// subject or content contains the text. It then updates the empty state and counts and
        /// closes the window.
        /// </summary>
        private void OnSerarchNote()
        {
            Thread thread = new Thread(new ThreadStart(() =>
           {
               Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        NoteItems.Clear();
                    }));

               // With an empty search, rows follow AllNotes order and CreateDateTime is not set on
               // them.
               if (string.IsNullOrEmpty(SearchString))
               {
                   if (AllNotes != null && AllNotes.Count > 0)
                   {
                       foreach (Note note in AllNotes)
                       {
                           NoteItemViewModel noteItemVM = new NoteItemViewModel();
                           noteItemVM.NoteKey = note.NoteKey;
                           noteItemVM.NoteTitle = note.Subject;
                           noteItemVM.NoteContent = note.Content;
                           noteItemVM.CreateDate = note.DateCreated.ToShortDateString();
                           noteItemVM.ModifyDate = note.DateModified.ToShortDateString();
                           Application.Current.Dispatcher.Invoke(new Action(() =>
                           {
                               NoteItems.Add(noteItemVM);
                           }));

                       }//end foreach
                   }//end if
               }//end if
               else
               {
                   // Matching ignores case and searches the stored HTML-like content, so "milk"
                   // matches a subject "Buy Milk".
                   List<Note> contacts = AllNotes.FindAll(p => p.Subject.ToLower().Contains(SearchString.ToLower())
                       || p.Content.ToLower().Contains(SearchString.ToLower()));
                   if (contacts != null && contacts.Count > 0)
                   {
                       foreach (Note note in contacts)
                       {
                           NoteItemViewModel noteItemVM = new NoteItemViewModel();
                           noteItemVM.NoteKey = note.NoteKey;
                           noteItemVM.NoteTitle = note.Subject;
                           noteItemVM.NoteContent = note.Content;
                           noteItemVM.CreateDate = note.DateCreated.ToShortDateString();
                           noteItemVM.ModifyDate = note.DateModified.ToShortDateString();
                           Application.Current.Dispatcher.Invoke(new Action(() =>
                               {
                                   NoteItems.Add(noteItemVM);
                               }));
                       }//end foreach
                   }
               }//end else


               //刷新视图
               if (NoteItems != null)
               {
                   if (NoteItems.Count == 0)
                   {
                       IsHasData = Visibility.Visible;
                   }
                   else
                   {
                       IsHasData = Visibility.Collapsed;
                   }
               }//end if
               // The counts are updated on the UI thread after all rows have been added.
               Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.statistics();
                        if (this._loadWindow != null)
                        {
                            this._loadWindow.Close();
                        }
                    }));

           }));
            thread.Start();
        }


        #endregion      

        #region lowercall



        /// <summary>
        /// Returns the selected notes from AllNotes, empty when none are selected.
        /// </summary>
        public List<Note> CollectSelectNoteDatas()
        {
            List<Note> notes = this.GetSelectedNotes();
           
            return notes;
        }
        #endregion

        private ICommand _refreshNoteCommand;

        private ICommand _exportToOtherDeviceCommand;

        private ICommand _deleteNoteCommand;

       

        private ICommand _exportNoteCommand;

        private ICommand _backToDeviceManageViewCommand;

        private ICommand _leafContentMenuItemsVisiableCommand;

        
    }
}
