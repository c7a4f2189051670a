/*
 * Runs the device-to-device transfer flow and what follows it. Each entry point takes the same
 * steps: pick or receive a target device, pass the PrepareT registration gate, and run the
 * transfer in a modal TransferWindow. It then marks the target's tab for refresh, reads the
 * ResultDataManager counts, and stores the target in the static recordTransfer when at least one
 * item succeeded. Last, the result dialog is shown, which also updates and resets the trial-limit
 * flags on ProgramValidTools. Every window uses ShowDialog, so each step waits for the previous
 * dialog to close, which is why the counts can be read right after the transfer window returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using TransferUI.Model;
using CalrivioPodLib;
using TransferUI.View;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using TransferUI.ViewModel.WindowViewModel;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer.ResultData;
using TransferUI.Utilities;
using System.Windows.Interop;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.Transfer;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using SysLog = ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    public static class TransferHelper
    {
        /// <summary>
        /// record transfer track list
        /// </summary>
        public static RecordTransfer recordTransfer;

        /// <summary>
        /// Open All To Device Window
        /// </summary>
        public static void OpenAllToDeviceWindow(List<MenuItemModel> AllMenuItemsList, IPod sourcePod)
        {
            // Only categories that have items remain, and the playlist category may be dropped as
            // well (see FilterDeviceMenus).
            List<MenuItemModel> menuItems = FilterDeviceMenus(AllMenuItemsList, sourcePod);

            if (menuItems == null)
            {
                SysLog.LogMessager.WriteInfo("Source Device Menus Is Null. To Device Stop.");
                return;
            }

            ToDeviceCategoryViewModel newModel = new ToDeviceCategoryViewModel(sourcePod, menuItems);
            // load devices
            bool isLoad = newModel.InitSelectDevicesPanel();
            // When the target-device panel cannot be built, the user gets a reconnect message and
            // no dialog is shown.
            if (isLoad == true)
            {
                ToDeviceCategory WindowCategory = new ToDeviceCategory();
                #region get current device serial number
                MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                {
                    // Tag carries the serial of the device shown in the main window, the one being
                    // browsed, not the chosen target.
                    WindowCategory.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                #endregion

                WindowCategory.DataContext = newModel;
                WindowCategory.Owner = MainViewManager.getInstence().MainWindowObject;
                WindowCategory.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                WindowCategory.ShowDialog();
                // Read after the dialog closes; it stays null when the user picked no device.
                IPod targetPod = newModel.targetPod;
                if (WindowCategory.DialogResult == true
                    && newModel.SelectMenuItems != null && targetPod != null)
                {
                    List<MenuItemModel> selectMenus = newModel.SelectMenuItems;
                    if (selectMenus != null && selectMenus.Count > 0 && targetPod != null)
                    {
                        if (targetPod.DeviceInfo != null)
                        {
                            SysLog.LogMessager.WriteInfo("Select device:" + targetPod.DeviceInfo.DeviceName);
                        }

                        SysLog.LogMessager.WriteInfo("Select menus:");
                        foreach (var item in selectMenus)
                        {
                            if(item != null)
                            {
                                SysLog.LogMessager.WriteInfo(item.MenuItemName);
                            }
                        }

                        ProgramValidTools pTools = ProgramValidTools.getInstance();
                        // The transfer runs only when the PrepareT check returns true; otherwise
                        // the flow ends with no transfer and no result window.
                        if (pTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false))
                        {
                            //open transfer window after express login check
                            SysLog.LogMessager.WriteInfo("ready transfer ToDeviceViewModel");
                            ToDeviceViewModel toDeviceVM = new ToDeviceViewModel(selectMenus, sourcePod, targetPod);
                            TransferWindow transferWindow = new TransferWindow();
                            if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                            {
                                transferWindow.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                            }
                            transferWindow.DataContext = toDeviceVM;
                            transferWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                            transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            transferWindow.ShowDialog();
                            string serialNumber = targetPod.DeviceInfo.SerialNumber;
                            ///refresh视图的刷新状态
                            UpdateTabRefreshState(serialNumber);

                            //show result window
                            ResultDataManager resultMgr = ResultDataManager.getInstence();
                            
                            // Successes are the total minus the skipped and failed items. For
                            // example, TotalCount 10 with 2 skipped and 1 failed gives 7, so the
                            // target is recorded; if all 10 are skipped or failed the result is 0
                            // and recordTransfer keeps its previous value.
                            int exceptCount = resultMgr.SkipCollection.Count + resultMgr.FailedCollection.Count;
                            int successCount = resultMgr.TotalCount - exceptCount;
                            if (successCount > 0)
                            {
                                recordTransfer = new RecordTransfer();
                                // iOS targets are identified by serial number, other devices by
                                // their drive letter.
                                if (targetPod.DeviceInfo.IsIosDevice == true)
                                {
                                    recordTransfer.SerialNumber = serialNumber;
                                }
                                else
                                {
                                    recordTransfer.SerialNumber = targetPod.DriveLetter;
                                }
                                recordTransfer.IsRefresh = true;
                            }
                            // The result window is shown even when nothing succeeded; false
                            // selects the non-export limit handling.
                            OpenResultWindow(false);
                        }
                    }
                    else
                    {
                        SysLog.LogMessager.WriteInfo("To All Device SelectMenus Is Null.");
                        return;
                    }
                }
            }
            else
            {
                newModel = null;
                String errMsg = "Load devices is failed. please reconnect your device and continue.";
                ToolsHelperView.OpenMessageWindow(errMsg);
                SysLog.LogMessager.WriteInfo(errMsg); //add log
            }
        }

        /// <summary>
        /// Open Register Window
        /// </summary>
        public static void OpenToDeviceWindow(DataBaseViewModel baseView, IPod sourcePod)
        {
            // -1 means the dialog was cancelled and nothing follows; 0 means a target exists and
            // the transfer proceeds; -2 means there is no usable target and the reconnect message
            // is shown.
            int WindowResultState = -1;
            // No menu list is passed here; the category to transfer comes later from
            // baseView.menuItemModel.
            ToDeviceCategoryViewModel newModel = new ToDeviceCategoryViewModel(sourcePod);

            // load devices
            bool isLoad = newModel.InitSelectDevicesPanel();
            if (isLoad == true)
            {
                ToDeviceCategory WindowCategory = new ToDeviceCategory();
                #region get current device serial number
                MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                {
                    WindowCategory.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                #endregion

                WindowCategory.DataContext = newModel;
                WindowCategory.Owner = MainViewManager.getInstence().MainWindowObject;
                WindowCategory.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                WindowCategory.ShowDialog();
                // Confirming the dialog without choosing a target is treated like a failed device
                // load.
                if (WindowCategory.DialogResult == true && newModel.targetPod != null)
                {
                    WindowResultState = 0;
                }
                else if (WindowCategory.DialogResult == true)
                {
                    WindowResultState = -2;
                }
            }
            else
            {
                // A failed panel load does not end this flow: if the view model already holds a
                // target, the transfer proceeds without showing the dialog.
                if (newModel.targetPod != null)
                {
                    WindowResultState = 0;
                }
                else
                {
                    WindowResultState = -2;
                }
            }
            IPod targetiPod = newModel.targetPod;
            if (WindowResultState == 0)
            {
                if (targetiPod.DeviceInfo != null)
                {
                    SysLog.LogMessager.WriteInfo("Select device:" + targetiPod.DeviceInfo.DeviceName);
                }

                ProgramValidTools pTools = ProgramValidTools.getInstance();
                if (pTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false))
                {
                    //open transfer window after express login check
                    ToDeviceViewModel toDeviceVM = new ToDeviceViewModel(baseView, sourcePod, targetiPod, baseView.menuItemModel);
                    TransferWindow transferWindow = new TransferWindow();
                    #region get current device serial number
                    MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                    if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                    {
                        transferWindow.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                    }
                    #endregion

                    transferWindow.DataContext = toDeviceVM;
                    transferWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                    transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    transferWindow.ShowDialog();
                    string serialNumber = targetiPod.DeviceInfo.SerialNumber;
                    ///refresh视图的刷新状态
                    UpdateTabRefreshState(serialNumber);

                    //result window
                    ResultDataManager resultMgr = ResultDataManager.getInstence();
                    // Same success count as in OpenAllToDeviceWindow: the target is recorded only
                    // when the total minus skipped and failed is above zero.
                    int exceptCount = resultMgr.SkipCollection.Count + resultMgr.FailedCollection.Count;
                    int successCount = resultMgr.TotalCount - exceptCount;
                    if (successCount > 0)
                    {
                        recordTransfer = new RecordTransfer();
                        if (targetiPod.DeviceInfo.IsIosDevice == true)
                        {
                            recordTransfer.SerialNumber = serialNumber;
                        }
                        else
                        {
                            recordTransfer.SerialNumber = targetiPod.DriveLetter;
                        }
                        recordTransfer.IsRefresh = true;
                    }
                    OpenResultWindow(false);
                }
            }
            else if (WindowResultState == -2)
            {
                String errMsg = "Load devices is failed. please reconnect your device and continue.";
                ToolsHelperView.OpenMessageWindow(errMsg);
                SysLog.LogMessager.WriteInfo(errMsg); //add log
            }
        }

        /// <summary>
        /// Used when the caller already knows the target device and the list of apps, so no device
        /// dialog is shown. Only the PrepareT gate runs before the app transfer, followed by the
        /// same refresh, recording and result steps.
        /// </summary>
        public static void OpenAbove9ToDeviceWindow(DataBaseViewModel baseView,
            IPod sourcePod, IPod targetiPod, List<ApplicationItemViewModel> transferApp)
        {
            ProgramValidTools pTools = ProgramValidTools.getInstance();
            if (pTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false))
            {
                //open transfer window after express login check
                Above9AppToDeviceViewModel toDeviceVM =
                    new Above9AppToDeviceViewModel(baseView, sourcePod, targetiPod, transferApp);
                TransferWindow transferWindow = new TransferWindow();

                #region get current device serial number
                MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                {
                    transferWindow.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                #endregion

                transferWindow.DataContext = toDeviceVM;
                transferWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                transferWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                transferWindow.ShowDialog();
                string serialNumber = targetiPod.DeviceInfo.SerialNumber;
                ///refresh视图的刷新状态
                UpdateTabRefreshState(serialNumber);

                //result window
                ResultDataManager resultMgr = ResultDataManager.getInstence();
                int exceptCount = resultMgr.SkipCollection.Count + resultMgr.FailedCollection.Count;
                int successCount = resultMgr.TotalCount - exceptCount;
                if (successCount > 0)
                {
                    recordTransfer = new RecordTransfer();
                    if (targetiPod.DeviceInfo.IsIosDevice == true)
                    {
                        recordTransfer.SerialNumber = serialNumber;
                    }
                    else
                    {
                        recordTransfer.SerialNumber = targetiPod.DriveLetter;
                    }
                    recordTransfer.IsRefresh = true;
                }

                OpenResultWindow(false);
            }
        }

        /// <summary>
        /// filter menu items 
        /// </summary>
        /// <param name="AllMenuItemsList"></param>
        /// <returns></returns>
        public static List<MenuItemModel> FilterDeviceMenus(List<MenuItemModel> AllMenuItemsList,
            IPod sourcePod)
        {
            // FindAll returns a new list, so removing the playlist entry below does not change
            // AllMenuItemsList; an input with no counted categories gives an empty list.
            List<MenuItemModel> Tempmenus = AllMenuItemsList.FindAll(p => p.CountNumber > 0);
            if (Tempmenus != null && Tempmenus.Count > 0)
            {  // todevice passby playlist bug
                MenuItemModel playlistItem = Tempmenus.Find(a => a.ItemCategory == MenuItemCategory.Playlists);
                // The playlist category is dropped only when the source's playlist list can be
                // read and contains no regular playlist; when that list is unavailable, the
                // category is kept.
                if (playlistItem != null && sourcePod.Playlists != null
                    && sourcePod.Playlists.BindingList != null)
                {
                    // A playlist counts as regular when none of the master, smart, podcast,
                    // audiobook, iTunes U or voice memo flags is set. A source with only a master
                    // and a smart playlist yields zero, and the Playlists menu disappears.
                    List<Playlist> regularPlaylist = sourcePod.Playlists.BindingList.FindAll(p =>
                         { return p.IsMaster == false && p.IsSmartPlaylist == false && p.IsPodcastPlaylist == false &&
                             p.IsAudiobookPlaylist == false && p.IsiTunesUPlaylist == false && p.IsVoiceMemoPlaylist == false; }
                        );
                    if (regularPlaylist == null || regularPlaylist.Count == 0)
                    {
                        Tempmenus.Remove(playlistItem);
                    }
                }
            }
            return Tempmenus;
        }

        /// <summary>
        /// OpenResultWindow
        /// </summary>
        public static void OpenResultWindow(bool isExport)
        {// Close thread causes the property error
            // During shutdown Application.Current can be null; then nothing is shown and no limit
            // flags change.
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            // Invoke runs synchronously on the UI thread, so this method can be called from worker
            // threads, and the caller waits until the result window is closed and the limit
            // handling is done.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ProgramValidTools pTools = ProgramValidTools.getInstance();
                // A time-limited trial expires only on the last free day (FreeDays 1) with no free
                // items left, so FreeDays 3 with FreeItems 0 does not expire. Without a time
                // limit, running out of free items alone expires it.
                if(pTools.IsTimeLimit == true)
                {
                    if(pTools.FreeDays == 1 && pTools.FreeItems <= 0)
                    {
                        pTools.IsExpired = true;
                    }
                }
                else if(pTools.FreeItems <= 0)
                {
                    pTools.IsExpired = true;
                }

                ResultViewModel _resultVM = new ResultViewModel();
                ResultWinodw resultWin = new ResultWinodw();

                #region get current device serial number
                MainWindowViewModel main = MainViewManager.getInstence().MainWindowVM;
                if (main != null && main.CurrDeviceVM != null && main.CurrDeviceVM.iPod != null)
                {
                    resultWin.Tag = main.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                }
                #endregion

                resultWin.DataContext = _resultVM;

                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    resultWin.Owner = mainWindow;
                }
                else
                {
                    // Without a main window the dialog has no owner, so Topmost keeps it in front.
                    resultWin.Topmost = true;
                }

                resultWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                resultWin.ShowDialog();

                if (isExport)
                {// export iTunes
                    SingleTransfer sTransfer = SingleTransfer.GetInstance();
                    // In export mode a limit hit recorded on SingleTransfer also counts, and it is
                    // copied into pTools.IsExceedLimit.
                    if (pTools.IsExceedLimit == true || sTransfer.IsExceedLimit == true)
                    {
                        if (sTransfer.IsExceedLimit == true)
                        {
                            pTools.IsExceedLimit = true;
                        }

                        // Expiry is stored as an AES-encrypted "true" under the key
                        // IsExpiredForever, in the section named after the app, through the Win32
                        // INI writer. Nothing is written if encryption returns an empty string.
                        if (pTools.IsExpired == true)
                        {
                            string encryptStr = AESManage.AESEncrypt("true", true);
                            if (!string.IsNullOrEmpty(encryptStr))
                            {
                                SoftwareInfo sInfo = SoftwareInfo.getInstence();
                                string appName = sInfo.ProgramBaseInfo.AppName.ToString();
                                Win32API.WritePrivateProfileString(appName, "IsExpiredForever",
                                    encryptStr, ToolsHelperView.GetSoftwareConfigFile());
                            }
                        }


                        // The AfterT registration window opens only when no free items remain, not
                        // on every limit hit.
                        if (pTools.FreeItems <= 0)
                        {
                            pTools.OpenRegisterWindow(TimingEnum.AfterT, false, false);
                        }
                    }
                    // Reset after each result so the next transfer starts with no limit hit
                    // recorded.
                    pTools.IsExceedLimit = false;
                }
                else
                {
                    // Same handling as the export branch, except that SingleTransfer is not
                    // consulted.
                    if (pTools.IsExceedLimit == true)
                    {
                        if (pTools.IsExpired == true)
                        {
                            string encryptStr = AESManage.AESEncrypt("true", true);
                            if (!string.IsNullOrEmpty(encryptStr))
                            {
                                SoftwareInfo sInfo = SoftwareInfo.getInstence();
                                string appName = sInfo.ProgramBaseInfo.AppName.ToString();
                                Win32API.WritePrivateProfileString(appName, "IsExpiredForever",
                                    encryptStr, ToolsHelperView.GetSoftwareConfigFile());
                            }
                        }

                        if (pTools.FreeItems <= 0)
                        {
                            pTools.OpenRegisterWindow(TimingEnum.AfterT, false, false);
                        }
                    }
                    pTools.IsExceedLimit = false;
                }
            }));
        }

        /// <summary>
        /// ge resource message
        /// </summary>
        /// <param name="message"></param>
        /// <param name="parms"></param>
        /// <returns></returns>
        public static string GetResourceMessage(string message, params object[] parms)
        {
            // With non-null parms and a non-empty message, the key is localized
            // (MSG_COM_Transfer_Result maps to MSG_Transfer_Success), falls back to the key
            // itself, and is formatted only if arguments were passed. A call with no arguments
            // gets an empty array, not null, so it takes this branch and any braces stay literal.
            string tempMesssage = "";
            if (parms != null && !string.IsNullOrEmpty(message))
            {// need parameter msg
                if (message == "MSG_COM_Transfer_Result")
                {
                    tempMesssage = LanguageResManager.GetResourceValue("MSG_Transfer_Success");
                }
                else
                {
                    tempMesssage = LanguageResManager.GetResourceValue(message);
                }
                if (string.IsNullOrEmpty(tempMesssage))
                {
                    tempMesssage = message;
                }

                if (parms.Length > 0)
                {
                    // Example: a resource "Transferred {0} items" with parms {5} gives
                    // "Transferred 5 items"; the text must not use more placeholders than parms
                    // holds, or string.Format throws.
                    tempMesssage = string.Format(tempMesssage, parms);
                }
            }
            else
            {// change language is not shown en
                // Reached with null parms or an empty message; no formatting is done here.
                tempMesssage = LanguageResManager.GetResourceValue(message);
                if (string.IsNullOrEmpty(tempMesssage))
                {
                    tempMesssage = message;
                }
            }
            return tempMesssage;
        }

        /// <summary>
        /// 选择设备进入todevice时更新tab页面的可刷新的状态
        /// </summary>
        private static void UpdateTabRefreshState(string serialNo)
        {
            // Marks only the first tab whose SerialNo equals the given serial; when nothing
            // matches, or there is no main view model, nothing changes.
            MainViewManager mainVM = MainViewManager.getInstence();
            if (mainVM.MainWindowVM != null)
            {
                MainWindowViewModel mlObj = mainVM.MainWindowVM;
                // Where is evaluated lazily, so Count() and First() each enumerate TabItemList.
                IEnumerable<TabRadioBtnViewModel> tabModels = mlObj.TabItemList.Where(t => t.SerialNo == serialNo);
                if (tabModels != null && tabModels.Count() > 0)
                {
                    tabModels.First().IsRefresh = true;
                }
            }
        }
    }
}
