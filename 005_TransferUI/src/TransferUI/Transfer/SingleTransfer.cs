/*
 * Coordinates one export or clone run in the UI through a single lazily created SingleTransfer
 * shared by all callers: it holds the item counters, the export folder, a stop flag and the
 * current TransferWindow, and relays progress to subscribers through events. The Prepare methods
 * call ResetData and build a new window. PrepareData then sets the total that OneItemCompleted
 * divides by. ShowTransferWindow blocks until the dialog closes, and TransferCompleted raises
 * completion, closes the windows and opens the result window. The same object also creates
 * numbered export subfolders and picks file paths that do not clash, so a repeated name becomes
 * 'name-1', 'name-2' and so on.
 */
using CalrivioPodLib.Transfer.ResultData;
using System;
using System.Text.RegularExpressions;
using TransferUI.Model;
using System.Windows.Threading;
using TransferUI.View.Windows;
using System.Windows;
using System.IO;
using TransferUI.ViewModel.WindowViewModel;
using TransferUI.Utilities;
using ToolsHelper;
using System.Threading;
using System.Diagnostics;
using TransferUI.ViewModel;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using RegisterInfo = ToolsHelper.RegisterInfo;

namespace TransferUI.Transfer
{
    /// <summary>
    /// 导出管理
    /// </summary>
    public class SingleTransfer
    {
        #region delegate && event


        /// <summary>
        /// ProgressValueEvent carries the fraction of items done, computed in OneItemCompleted as
        /// CurrentItems divided by TotalItems, so 3 of 12 items sends 0.25.
        /// </summary>
        public delegate void ProgressValueHandler(double value);
        public event ProgressValueHandler ProgressValueEvent;

        /// <summary>
        /// TransferredOneItemEvent receives the running count after each increment, so the first
        /// finished item reports 1.
        /// </summary>
        public delegate void TransferredOneItemHandler(int current);
        public event TransferredOneItemHandler TransferredOneItemEvent;

        /// <summary>
        /// PrepareDataCompltedEvent hands subscribers the accumulated _totalItems when
        /// PrepareDataComplted is called.
        /// </summary>
        public delegate void PrepareDataCompltedHandler(int totalCount);
        public event PrepareDataCompltedHandler PrepareDataCompltedEvent;

        /// <summary>
        /// CurrentStateEvent pairs a message with the MenuItemCategory it concerns and is raised
        /// only through OnCurrentState.
        /// </summary>
        public delegate void CurrentStateHandler(string message, MenuItemCategory type);
        public event CurrentStateHandler CurrentStateEvent;

        /// <summary>
        /// progressMessageEvnet is raised by OnprogressMessage and by the string overload of
        /// OneItemCompleted, which sends the item message after the count and before the progress
        /// fraction.
        /// </summary>
        public delegate void progressMessageHandler(string message);
        public event progressMessageHandler progressMessageEvnet;

        /// <summary>
        /// ProgressCompleteEvent is raised at normal completion by either TransferCompleted
        /// overload and also when the window reports a stop through transferWindow_StopExportEvent,
        /// so handlers cannot tell the two cases apart from the event alone.
        /// </summary>
        public delegate void ProgressCompleteHandler();
        public event ProgressCompleteHandler ProgressCompleteEvent;

        /// <summary>
        /// StepMessageEvent is raised only from OnStepChangedMessage.
        /// </summary>
        public delegate void StepMessageHandler(string stepMessage);
        public event StepMessageHandler StepMessageEvent;

        public delegate void StopExportHandler();
        public event StopExportHandler StopExportEvent;
         #endregion
        /// <summary>
        /// The one shared instance; every caller of GetInstance sees the same counters, folder,
        /// stop flag and window, so one run's state persists until ResetData clears it.
        /// </summary>
        private static SingleTransfer instance = null;

        private SingleTransfer()
        {
        }

        /// <summary>
        /// Creates the instance on first use and returns the same object afterwards; the private
        /// constructor leaves creation to this method.
        /// </summary>
        public static SingleTransfer GetInstance()
        {
            if (instance == null)
            {
                instance = new SingleTransfer();
            }
            return instance;
        }
        #region property

        /// <summary>
        /// _exportFolder starts empty and is set only by GetTargetFolder; every GetExportPath call
        /// builds its subfolder under it, and ResetData empties it again.
        /// </summary>
        private string _exportFolder = "";
        public string ExportFolder
        {
            get { return _exportFolder; }
        }
        /// <summary>
        /// transferWindow holds the window of the current run; it is built by PopTransferWindow or
        /// PrepareTransferWindow(OperatingType), and ResetData drops the reference without closing
        /// the window.
        /// </summary>
        TransferWindow transferWindow;
        private  bool _isExceedLimit = false;
        public  bool IsExceedLimit
        {
            get { return _isExceedLimit; }
            set { _isExceedLimit = value; }
        }

        /// <summary>
        /// 当前正在导出的总文件数
        /// </summary>
        private int _totalItems = 0;
        public int TotalItems
        {
            get { return _totalItems; }
            set { _totalItems = value; }
        }

        /// <summary>
        /// 当前项目已导出文件数
        /// </summary>
        private int _currentItems = 0;
        public int CurrentItems
        {
            get { return _currentItems;}
            set { _currentItems = value;}
        }

        /// <summary>
        /// _isBreak records a stop request from BreakTransfer or from the window's stop event; this
        /// class only stores it for readers of IsBreak, and ResetData clears it.
        /// </summary>
        private bool _isBreak = false;
        /// <summary>
        /// 当前是否中断
        /// </summary>
        public bool IsBreak
        {
            get { return _isBreak; }
        }

        /// <summary>
        /// 传输类型
        /// </summary>
        private OperatingType _transferType = OperatingType.toPC;
        /// <summary>
        /// TransferType picks the mode of the ExportViewModel built in PopTransferWindow; ResetData
        /// leaves it unchanged, so a value set for one run carries into the next unless it is
        /// reassigned.
        /// </summary>
        public OperatingType TransferType
        {
            get { return _transferType; }
            set { _transferType = value; }
        }

        #endregion


        #region public method
        /// <summary>
        /// 触发传输界面消息更新
        /// </summary>
        /// <param name="message"></param>
        /// <param name="type"></param>
        public void OnCurrentState(string message, MenuItemCategory type)
        {
            // Each On* method invokes its event synchronously on whatever thread calls it, and
            // does nothing when no handler is attached.
            if (CurrentStateEvent != null)
            {
                CurrentStateEvent(message, type);
            }
        }

        /// <summary>
        /// 触发进度详细消息
        /// </summary>
        /// <param name="message"></param>
        public void OnprogressMessage(string message)
        {
            if (progressMessageEvnet != null)
            {
                progressMessageEvnet(message);
            }
        }
        /// <summary>
        /// 触发传输界面进度条更新
        /// </summary>
        /// <param name="value"></param>
        public void OnProgressValue(double value)
        {
            if (ProgressValueEvent != null)
            {
                ProgressValueEvent(value);
            }
        }
        /// <summary>
        /// 触发传输界面已传输数量更新
        /// </summary>
        /// <param name="current"></param>
        private void OnTransferredOneItem(int current)
        {
            if (TransferredOneItemEvent != null)
            {
                TransferredOneItemEvent(current);
            }
        }

        /// <summary>
        /// Reports the field rather than an argument, so the count is whatever the PrepareData
        /// calls have summed since the last ResetData.
        /// </summary>
        private void OnPrepareDataComplted()
        {
            if (PrepareDataCompltedEvent != null)
            {
                PrepareDataCompltedEvent(_totalItems);
            }
        }

        private void OnProgressCompleted()
        {
            if (ProgressCompleteEvent != null)
            {
                ProgressCompleteEvent();
            }
        }

        public void OnStepChangedMessage(string stepMessage)
        {
            if (StepMessageEvent != null)
            {
                StepMessageEvent(stepMessage);
            }
        }

        /// <summary>
        /// Adds to the total instead of replacing it, so PrepareData(5) followed by PrepareData(7)
        /// gives 12; the sum is mirrored into ResultDataManager.TotalCount, which TransferCompleted
        /// later uses for the free-count arithmetic.
        /// </summary>
        public void PrepareData(int count)
        {    
            _totalItems += count;
            ResultDataManager resultDataManager = ResultDataManager.getInstence();
            resultDataManager.TotalCount = _totalItems;
        }

        /// <summary>
        /// 标记传输窗口是正常的传输完成导致关闭还是在传输过程中的关闭
        /// </summary>
        /// <param name="isProgramClose"></param>
        public void SetTransferWindowClosingType(bool isProgramClose)
        {
            // Does nothing when there is no window or when its DataContext is not an
            // ExportViewModel; otherwise a program-driven close (true) is stored as
            // IsUserCloseWindow = false, and a user close as true.
            if (transferWindow != null)
            {
                ExportViewModel vm = transferWindow.DataContext as ExportViewModel;
                if (vm != null)
                {
                    vm.IsUserCloseWindow = !isProgramClose;
                }
            }
        }

        /// <summary>
        /// 触发开始传输的信号
        /// </summary>
        public void PrepareDataComplted()
        {
            OnPrepareDataComplted();
        }

        public bool PrepareTransferWindow(bool IsDragExport)
        {
            // Clearing comes first, so a new run starts with zero counts, an empty export folder
            // and no window; drag exports skip folder selection and get a window at once.
            ResetData();
            if (IsDragExport)
            {
                PopTransferWindow();
                return true ;
            }
            // GetTargetFolder can leave ExportFolder empty when no folder was chosen, or null when
            // subfolder creation failed; in either case, and when the folder does not exist, this
            // returns false and builds no window.
            GetTargetFolder();
            //如果目标文件夹存在才允许导出
            if (!string.IsNullOrEmpty(ExportFolder) && Directory.Exists(ExportFolder))
            {
                PopTransferWindow();
                return true ;
            }
            return false ;
        }

        public bool PrepareCloneWindow()
        {
            // Clone runs need no export folder, so after clearing they always get a window and
            // report true.
            ResetData();
            PopTransferWindow();
            return true;
        }


        public void ShowTransferWindow(string ipodSerialNumber)
        {
            // Dispatcher.Invoke is synchronous and ShowDialog blocks until the window closes, so
            // the calling thread waits for the whole dialog; nothing happens when no window was
            // prepared. The serial number passed here replaces the Tag set when the window was
            // built.
            if (transferWindow != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    transferWindow.Tag = ipodSerialNumber;
                    transferWindow.Topmost = true;
                    transferWindow.ShowDialog();

                }));
            }
        }

        public void OneItemCompleted()
        {
            // Progress is a plain ratio: after PrepareData(4), the third call reports a count of 3
            // and a fraction of 0.75. If TotalItems is still zero, the double division yields
            // infinity rather than throwing.
            _currentItems = _currentItems + 1;
            OnTransferredOneItem(_currentItems);

            double value = (double)_currentItems / TotalItems;
            OnProgressValue(value);
        }

        public void ShowTransferWindow()
        {
            // Blocks the caller in the same way as the overload above, but keeps the Tag that was
            // set when the window was built.
            if (transferWindow != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    transferWindow.Topmost = true;
                    transferWindow.ShowDialog();
                }));
            }
        }

        /// <summary>
        /// 有新的传输项目导出完成
        /// </summary>
        public void OneItemCompleted(String message)
        {
            // Counts the same way as the parameterless overload and raises the item message
            // between the count and the fraction.
            _currentItems = _currentItems + 1;
            OnTransferredOneItem(_currentItems);
            OnprogressMessage(message);

            double value = (double)_currentItems / TotalItems;
            OnProgressValue(value);
        }

        /// <summary>
        /// 所有项目导出完成
        /// </summary>
        public void TransferCompleted(bool isToItunes)
        {
            //报告使用记录
            if (!RegisterInfo.SoftwareInfo.IsRegister)
            {
                // Only unregistered builds reach this. The items actually moved are the total
                // minus the skipped and failed ones, and the remainder of the free allowance is
                // recorded. With 20 free items, a total of 12, 2 skipped and 1 failed, 9 items
                // moved and 11 is recorded; a transfer larger than the allowance records a
                // negative number.
                int totalFreeCount = ProgramValidTools.getInstance().FreeItems;
                ResultDataManager r = ResultDataManager.getInstence();
                int totalTranferCount = r.TotalCount - r.SkipCollection.Count - r.FailedCollection.Count;
                int lastCount = totalFreeCount - totalTranferCount;
                ProgramValidTools.getInstance().RecordTransFreeCount(lastCount);
            }
            // Completion is announced before the window closes, so handlers run while the window
            // still exists.
            OnProgressCompleted();
            if (transferWindow != null)
            {
                // CloseTransferWindows closes any child windows before the main one.
                CloseTransferWindows();
                if (!isToItunes)
                {
                    // Explorer opens only for non-iTunes runs that had a window, and only when the
                    // setting asks for it. It runs on its own thread so the caller does not wait;
                    // '/select,' opens the parent folder with the export folder highlighted, and a
                    // failed launch is ignored.
                    ThreadStart ts = new ThreadStart(() =>
                    {
                        SettingModel settingModel = SettingModel.GetInstance();
                        if (settingModel.IsOpenOutputFolder)
                        {
                            try
                            {
                                Process.Start("Explorer", string.Format("/select,\"{0}\"", ExportFolder));
                            }
                            catch { }
                        }
                    });
                    Thread thread = new Thread(ts);
                    thread.Start();
                }
            }
            // The result window opens in every case, including iTunes runs and runs that never had
            // a window.
            TransferHelper.OpenResultWindow(true);
        }

        public void SetCanShowTransferDetail(bool canShow)
        {
            // The lookup runs on the dispatcher because the window and its DataContext belong to
            // the UI thread; when the window is missing or its DataContext is not a
            // TransferViewModel, the call has no effect.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (transferWindow != null)
                {
                    TransferViewModel vm = transferWindow.DataContext as TransferViewModel;
                    if (vm != null)
                    {
                        vm.SetIsShowTransferDetail(canShow);
                    }
                }
            }));
        }
        public void SetTransferWindowSyncFileName(string filename)
        {
            // Runs on the dispatcher and writes the file name into ProgressItem of the current
            // window's view model.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (transferWindow != null)
                {
                    TransferViewModel vm = transferWindow.DataContext as TransferViewModel;

                    vm.ProgressItem = filename;
                }
            }));
        }

        public void CloseTransferWindows()
        {
            // Child windows are hidden and closed first, and the UI thread then sleeps 100 ms
            // before a second dispatcher call closes the owner; an exception from any child close
            // ends the loop and is swallowed.
            System.Windows.Application.Current.Dispatcher.Invoke(
                new Action(() =>
                {
                    //如果有子窗口，也要同时关闭
                    if (transferWindow.OwnedWindows != null && transferWindow.OwnedWindows.Count > 0)
                    {
                        try
                        {
                            foreach (Window window in transferWindow.OwnedWindows)
                            {
                                window.Visibility = System.Windows.Visibility.Hidden;
                                window.Close();
                            }
                        }
                        catch { }
                        Thread.Sleep(100);
                    }
                })
                );

            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                // The stop handler is detached before closing, so this singleton no longer
                // receives stop requests from a window it has finished with; removing a handler
                // that was never attached, as with PrepareTransferWindow(OperatingType), has no
                // effect.
                transferWindow.StopExportEvent -= new TransferWindow.StopExportHandler(transferWindow_StopExportEvent);
                try
                {
                    transferWindow.Close();
                }
                catch { }

            })
               );
        }


        public void PrepareTransferWindow(OperatingType type)
        {
            //清零处理，重新创建传输窗口，并从零进行传输。
            ResetData();

            // Unlike PopTransferWindow, this builds the window on the calling thread rather than
            // through the dispatcher and attaches no StopExportEvent handler, so a stop from this
            // window does not set _isBreak here. The view model uses the type passed in, not
            // TransferType.
            transferWindow = new TransferWindow();
            MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
            // The device serial is stored in Tag only when the main view model has a current
            // device that holds an iPod object.
            if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
            {
                transferWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
            }
            ExportViewModel vm = new ExportViewModel(type);
            transferWindow.DataContext = vm;
            transferWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
        }

        public void TransferCompleted()
        {
            // This overload skips the free-count bookkeeping and the Explorer launch, and closes
            // only the main window, without the child-window pass of CloseTransferWindows.
            OnProgressCompleted();
            System.Windows.Application.Current.Dispatcher.Invoke(
            new Action(() =>
            {
                if (transferWindow != null)
                {
                    transferWindow.Close();
                }
            })
               );
            TransferHelper.OpenResultWindow(true);
        }
        /// <summary>
        /// 清零处理，将上一次导出的结果归零，相关后台数据进行释放。
        /// </summary>
        public void ResetData()
        {
            // SetCanShowTransferDetail runs while transferWindow still points at the previous
            // window, so that window gets the flag before the reference is dropped. The old window
            // is not closed here; the result data is released and then a full garbage collection
            // is forced.
            _isBreak = false;
            _totalItems = 0;
            _currentItems = 0;
            _isBreak = false;
            _exportFolder = "";
            SetCanShowTransferDetail(true);
            transferWindow = null;
            ResultDataManager resultDataManager = ResultDataManager.getInstence();
            resultDataManager.ReleaseResultData();
            System.GC.Collect();
        }

        public void BreakTransfer()
        {
            // Only sets the flag; nothing here stops work or closes the window, and only ResetData
            // clears it again.
            _isBreak = true;
            _isBreak = true;
        }

        #endregion

        #region private method
        /// <summary>
        /// 弹出传输窗口
        /// </summary>
        private void PopTransferWindow()
        {
            try
            {
                // The window is created inside Dispatcher.Invoke, so it belongs to the UI thread
                // even when preparation is called from a worker thread; any exception from
                // building it is rethrown unchanged to the caller.
                System.Windows.Application.Current.Dispatcher.Invoke(
                  new Action(() =>
                  {
                      transferWindow = new TransferWindow();
                      MainWindowViewModel mainVM = MainViewManager.getInstence().MainWindowVM;
                      if (mainVM != null && mainVM.CurrDeviceVM != null && mainVM.CurrDeviceVM.iPod != null)
                      {
                          transferWindow.Tag = mainVM.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                      }
                      // This subscription lets the window's stop signal reach
                      // transferWindow_StopExportEvent; CloseTransferWindows removes it.
                      transferWindow.StopExportEvent+=new TransferWindow.StopExportHandler(transferWindow_StopExportEvent);
                      ExportViewModel vm = new ExportViewModel(TransferType);
                      transferWindow.DataContext = vm;
                      transferWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                  })
                );
            }
            catch (Exception)
            {
                throw;
            }
        }

        void transferWindow_StopExportEvent()
        {
            // A stop from the window sets the break flag and raises ProgressCompleteEvent at once,
            // without waiting for the remaining items.
            _isBreak = true;
            OnProgressCompleted();
        }

        #endregion

        public string GetExportPath(string CategoryName)
        {
            // Every call creates a new subfolder, because CreatFolder numbers a name that already
            // exists; an empty category name falls back to the MenuItem_id_30 resource text.
            if (string.IsNullOrEmpty(CategoryName))
            {
                return CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_30"));
            }
            else
            {
                return CreatFolder(_exportFolder, CategoryName);
            }
        }
        /// <summary>
        /// 获得素材按类别的导出文件夹{必须先确认导出文件目录存在才能继续指定按类别创建的子文件夹}
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        public string GetExportPath(MenuItemCategory category)
        {
            // Each listed category maps to one resource string, which is used as the subfolder
            // name under _exportFolder. Calling twice for the same category gives two folders,
            // such as X and X-1, so repeated calls never return the same folder.
            string path = "";
            switch (category)
            {
                // If _exportFolder is still empty, as after a drag export, Path.Combine returns
                // just the name, so the folder is created relative to the current working
                // directory.
                case MenuItemCategory.Audio:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_28"));
                    break;
                case MenuItemCategory.Videos:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_29"));
                    break;
                case MenuItemCategory.Photos:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_9"));
                    break;
                case MenuItemCategory.Apps:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_14"));
                    break;
                case MenuItemCategory.Podcasts:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_15"));
                    break;
                case MenuItemCategory.iTunesU:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_16"));
                    break;
                case MenuItemCategory.Notes:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_17"));
                    break;
                case MenuItemCategory.CallHistory:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_18"));
                    break;
                case MenuItemCategory.Message:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_19"));
                    break;
                case MenuItemCategory.Contacts:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_20"));
                    break;
                case MenuItemCategory.Bookmarks:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_21"));
                    break;
                case MenuItemCategory.SafariHistory:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_37"));
                    break;
                case MenuItemCategory.Calendar:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_22"));
                    break;
                case MenuItemCategory.Music:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_1"));
                    break;
                case MenuItemCategory.RingTones:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_2"));
                    break;
                case MenuItemCategory.AudioBooks:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_3"));
                    break;
                case MenuItemCategory.Playlists:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_4"));
                    break;
                case MenuItemCategory.VoiceMemos:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_5"));
                    break;
                case MenuItemCategory.VoiceMail:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_27"));
                    break;
                case MenuItemCategory.Movies:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_6"));
                    break;
                case MenuItemCategory.TVShows:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_7"));
                    break;
                case MenuItemCategory.MusicVideos:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_8"));
                    break;
                case MenuItemCategory.CameraRoll:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_10"));
                    break;
                case MenuItemCategory.PhotoStream:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_11"));
                    break;
                case MenuItemCategory.PhotoVideo:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_24"));
                    break;
                case MenuItemCategory.PhotoShare:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_25"));
                    break;
                case MenuItemCategory.MyAlbums:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_26"));
                    break;
                case MenuItemCategory.PhotoLibrary:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_12"));
                    break;
                case MenuItemCategory.HomeVideo:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_51"));
                    break;
                case MenuItemCategory.PhotoTimeLapse:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_48"));
                    break;
                case MenuItemCategory.SlowMovie:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_50"));
                    break;
                case MenuItemCategory.PhotoBursts:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_47"));
                    break;
                case MenuItemCategory.Panoramas:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_49"));
                    break;
                case MenuItemCategory.iBooks:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_13"));
                    break;
                case MenuItemCategory.CrashLogs:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_45"));
                    break;
                case MenuItemCategory.ItunesLibrary:
                    path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_34"));
                    break;
                case MenuItemCategory.None:
                    break;

            }
            // None, any category not listed, and a failed creation (CreatFolder returning null)
            // all leave path empty and fall through to the MenuItem_id_30 folder.
            if (string.IsNullOrEmpty(path))
            {
                path = CreatFolder(_exportFolder, LanguageResManager.GetResourceValue("MenuItem_id_30"));
            }
            return path;
        }

        /// <summary>
        /// 获得导出文件（非素材）的文件全路径
        /// </summary>
        /// <param name="folder">文件存在的文件目录</param>
        /// <param name="category">素材类型</param>
        /// <returns>文件全路径</returns>
        public string GetGenarateFilePath(string folder, GenerateEnum generateEnum, MenuItemCategory category)
        {
            // An empty or missing folder yields an empty string rather than an exception;
            // otherwise the name is the category text plus today's date, the suffix comes from the
            // generate type, and CreatFilePath makes the result unique.
            string filePath = "";
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!Directory.Exists(folder))
            {
                return "";
            }
            string fileName = GetFileName(category);
            string fileSuffix = GetFileSuffix(generateEnum);
            filePath = CreatFilePath(folder, fileName, fileSuffix);
            return filePath;
        }

        /// <summary>
        /// 获得导出文件（非素材）的文件全路径
        /// </summary>
        /// <param name="folder">文件存在的文件目录</param>
        /// <returns>文件全路径</returns>
        public string GetGenarateFilePath(string folder, string name, string suffix)
        {
            // Runs the same folder checks as above, but takes the name and suffix as given; a null
            // suffix means no extension is appended.
            string filePath = "";
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!Directory.Exists(folder))
            {
                return "";
            }
            filePath = CreatFilePath(folder, name, suffix);
            return filePath;
        }

        /// <summary>
        /// 获得导出文件（非素材）的文件全路径
        /// </summary>
        /// <param name="folder">文件存在的文件目录</param>
        /// <returns>文件全路径</returns>
        public string GetGenarateFilePath(string folder, string nameWithExtension)
        {
            string filePath = "";
            if (string.IsNullOrEmpty(folder))
            {
                return "";
            }
            if (!Directory.Exists(folder))
            {
                return "";
            }
            // Splitting the name puts the numbering before the extension: 'notes.backup.txt'
            // becomes name 'notes.backup' and extension '.txt', so a clash gives
            // 'notes.backup-1.txt'. A name without an extension gets an empty suffix.
            var name = Path.GetFileNameWithoutExtension(nameWithExtension);
            var extension = Path.GetExtension(nameWithExtension);
            filePath = CreatFilePath(folder, name, extension);
            return filePath;
        }
        /// <summary>
        /// 传入父文件夹目录和需要创建文件夹的子文件夹名称，若子文件夹已存在则在名称后追加序号，创建并返回新的子文件夹。
        /// </summary>
        /// <param name="fatherFolderPath">父文件夹</param>
        /// <param name="folderName">子文件夹名称</param>
        /// <returns>最终子文件夹全路径</returns>
        public string CreatFolder(string fatherFolderPath, string folderName)
        {
                // An empty name falls back to the MenuItem_id_30 resource text, and both copies of
                // the name pass through DirectoryNameValidater.CorrectFileName, so the numbered
                // candidates are built from the cleaned base.
                if (string.IsNullOrEmpty(folderName))
                {
                    folderName=LanguageResManager.GetResourceValue("MenuItem_id_30");
                }
            string fileName = folderName;
            fileName = DirectoryNameValidater.CorrectFileName(fileName);
            folderName = DirectoryNameValidater.CorrectFileName(folderName);
            
            string folderPath = Path.Combine(fatherFolderPath, fileName);
            int i = 1;
            // Counting starts at 1 and appends '-n' to the base name, not to the previous
            // candidate: if 'Photos' and 'Photos-1' already exist, the result is 'Photos-2'.
            while (Directory.Exists(folderPath))
            {
                fileName = folderName + "-" + i;
                folderPath = Path.Combine(fatherFolderPath, fileName);
                i = i + 1;
            }

            // The folder is created only after a free name is found; if creation throws, null is
            // returned instead of a path, and GetExportPath and PrepareTransferWindow treat that
            // as empty.
            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch
                {
                    folderPath = null;
                }
            }
            return folderPath;
        }

        /// <summary>
        /// 获取目标导出文件夹，并创建子文件夹
        /// </summary>
        private void GetTargetFolder()
        {
            SettingModel settingModel = SettingModel.GetInstance();
            string exportFolderPath = "";
            // Free builds ask for a folder through a dialog on every run; other builds use the
            // saved custom folder and fall back to the default export folder when none is saved.
            if (RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                exportFolderPath = ToolsHelperView.folderDialog();
            }
            else
            {
                exportFolderPath = settingModel.CustomerChosedTargetFolder;
                if (String.IsNullOrEmpty(exportFolderPath))
                {
                    exportFolderPath = settingModel.ExportDefaultTargetFolder;
                }
            }
            // Below the chosen folder, a run subfolder is created, named from the product name,
            // the Common_id_11 resource text and today's date as yyyy-MM-dd; it is numbered if one
            // with that name already exists. If no folder was chosen, _exportFolder stays empty
            // and PrepareTransferWindow returns false.
            if (!String.IsNullOrEmpty(exportFolderPath))
            {
                string productName = ToolsHelperView.GetProductName();
                string folderName = productName + "-" + LanguageResManager.GetResourceValue("Common_id_11") + "-" + DateTime.Now.ToString("yyyy-MM-dd");
                _exportFolder = CreatFolder(exportFolderPath, folderName);
            }
            
        }

        /// <summary>
        /// Only the listed record categories get a named file, built from the resource text, '-'
        /// and today's date; every other category falls back to the Common_id_10 text without a
        /// date.
        /// </summary>
        private string GetFileName(MenuItemCategory category)
        {
            string filePath = "";
            string dateString = DateTime.Now.ToString("yyyy-MM-dd");
            switch (category)
            {
                case MenuItemCategory.Bookmarks:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_21") + "-" + dateString;
                    break;
                case MenuItemCategory.SafariHistory:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_37") + "-" + dateString;
                    break;
                case MenuItemCategory.CallHistory:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_18") + "-" + dateString;
                    break;
                case MenuItemCategory.Message:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_19") + "-" + dateString;
                    break;
                case MenuItemCategory.Notes:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_17") + "-" + dateString;
                    break;
                case MenuItemCategory.Calendar:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_22") + "-" + dateString;
                    break;
                case MenuItemCategory.Contacts:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_20") + "-" + dateString;
                    break;
                case MenuItemCategory.VoiceMail:
                    filePath = LanguageResManager.GetResourceValue("MenuItem_id_27") + "-" + dateString;
                    break;
                default:
                    filePath = "";
                    break;
            }
            if(string.IsNullOrEmpty(filePath))
            {
                filePath=LanguageResManager.GetResourceValue("Common_id_10");
            }
            return filePath;
        }

        /// <summary>
        /// Maps the generate type to an extension that includes the dot, so CreatFilePath can
        /// append it directly; unknown types get '.txt'.
        /// </summary>
        private string GetFileSuffix(GenerateEnum GenerateType)
        {
            string Suffix = "";
            switch (GenerateType)
            {
                case GenerateEnum.Csv:
                    Suffix = ".csv";
                    break;
                case GenerateEnum.Html:
                    Suffix = ".html";
                    break;
                case GenerateEnum.Txt:
                    Suffix = ".txt";
                    break;
                case GenerateEnum.PDF:
                    Suffix = ".pdf";
                    break;
                case GenerateEnum.Vcf:
                    Suffix = ".vcf";
                    break;
                default:
                    Suffix = ".txt";
                    break;
            }
            return Suffix;
        }
        /// <summary>
        /// 传入父文件夹目录和文件名称，若文件已存在则在名称后追加序号，返回不重名的文件全路径。
        /// </summary>
        /// <param name="fatherFolderPath">父文件夹</param>
        /// <param name="fileName">文件名称</param>
        /// <returns>最终文件全路径</returns>
        private string CreatFilePath(string fatherFolderPath, string fileName, string suffix)
        {
            string newFileName = "";
            string filePath = "";
            // An empty parent folder yields an empty string and a log line; unlike CreatFolder,
            // nothing is created on disk and only a free path is returned.
            if (string.IsNullOrEmpty(fatherFolderPath))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Father Folder Path is Null.");
                return "";
            }
            try
            {
                // A name that cleans to nothing, such as one made only of '?' and ':', is replaced
                // by the Common_id_10 text; if building the path throws, the same fallback name is
                // used and the error is logged.
                newFileName = CorrectFileName(fileName);
                if (string.IsNullOrEmpty(newFileName))
                {
                    fileName = LanguageResManager.GetResourceValue("Common_id_10");
                    newFileName = fileName;
                }
                if (suffix == null)
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName);

                }
                else
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                }
                
            }
            catch (Exception e)
            {
                fileName = LanguageResManager.GetResourceValue("Common_id_10");
                newFileName = fileName;
                if (suffix == null)
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName);

                }
                else
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Create File Path is Error. Exception:"+ e.Message);
            }

            // Numbering works as in CreatFolder but goes before the suffix: with 'report.csv' and
            // 'report-1.csv' present, the result is 'report-2.csv'.
            fileName = newFileName;
            int i = 1;
            while (File.Exists(filePath))
            {
                newFileName = fileName + "-" + i;
                if (suffix == null)
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName);

                }
                else
                {
                    filePath = Path.Combine(fatherFolderPath, newFileName + suffix);
                }
                i = i + 1;
            }

            return filePath;
        }

        /// <summary>
        /// 去除文件名中不允许出现的字符
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public string CorrectFileName(string fileName)
        {
            // Null or empty input is logged and returns an empty string, which CreatFilePath then
            // replaces with its fallback name.
            if (string.IsNullOrEmpty(fileName))
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Export FileNameValidate parameter is null");
                return "";
            }
            fileName = fileName.Replace("\0", "");
            // The pattern removes backslash, '?', '/', '*', '|', '<', '>', ':', the double quote
            // and the control characters bell, backspace, form feed, newline, carriage return,
            // tab, vertical tab and NUL; for example 'a:b?c' becomes 'abc'. Other characters,
            // including spaces and dots, are kept.
            Regex reg = new Regex(@"[\\\?\/\*\|<>:\""\a\b\f\n\r\t\v\0]");
            return reg.Replace(fileName, "");
        }
    }
}
