/*
 * Imports media files, folder contents, items picked from iTunes, or a map of file lists as
 * playlists onto a connected device, moving through parse, copy, app-install and conversion
 * stages. StartProgress checks the chosen source, and ParseFile runs PrepareImport on a background
 * thread. Its PrepareCompleteEvent leads to ImportTrackFile, which starts the first stage that has
 * work: tracks or playlists, then apps, then conversion. Each stage's completion handler
 * unsubscribes from its source and chains to the next stage, and TransferComplete ends the run and
 * closes the window. Converted outputs replace the file list and ParseFile runs again with
 * _isAgainImport set, keeping the first pass's counters and totals. The PrepareImport,
 * ResultDataManager and MediaConverter singletons carry prepared lists and result tallies between
 * stages, while UI updates go through the application dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Security;
using System.Security.Cryptography;
using System.Windows.Shell;
using System.Collections.ObjectModel;
using System.Timers;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers.Application;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.ResultData;
using CalrivioPodLib.Applications;
using IPhoneConnector;
using Timer = System.Timers.Timer;
using TransferUI.Utilities;
using TransferUI.Model;
using TransferUI.View.Windows.TransferControl;
using TransferUI.Transfer.PrepareData;
using ToolsHelper.SysLog;
using System.Windows.Resources;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Threading;
using CalrivioPodDevice.Data.Device;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 传输窗口的ViewModel
    /// 处理导入数据
    /// </summary>
    public class ImportViewModel : TransferViewModel
    {
        /// <summary>
        /// Plain paths to import. The file and folder constructors set them, and
        /// OnAllEncodeFinishedEvent replaces them with converted output paths before the second
        /// parse.
        /// </summary>
        private string[] _importFiles = null;
        /// <summary>
        /// Map of file lists for playlist import. Only the dictionary constructor sets it, and that
        /// constructor also sets _isImportPlaylist.
        /// </summary>
        private Dictionary<string, List<string>> _importDatas = null;
        /// <summary>
        /// Items chosen from iTunes, read only when fromiTunes is true.
        /// </summary>
        private List<ImportAppleFileModel> _importAppleFiles = null;
        /// <summary>
        /// Selects the iTunes source in StartProgress and ParseFile. Only the iTunes constructor
        /// sets it.
        /// </summary>
        private bool fromiTunes = false;

        /// <summary>
        /// The folder constructors store the folder and extension here, but they expand the
        /// matching files into _importFiles when the object is built.
        /// </summary>
        private String _fileType = "";
        private String _importFolder = "";
        /// <summary>
        /// Playlist passed to AirSync or FileImporter when tracks (not whole playlists) are
        /// imported. It stays 0 for constructors that take no playlist ID.
        /// </summary>
        private long _playlistID = 0;
        /// <summary>
        /// Copy engine created in TransferMedia. It is null until the copy stage starts, which is
        /// why StopProgress checks it before cancelling.
        /// </summary>
        private AbstractProgress iProgress;
        /// <summary>
        /// Node kind computed from the view in ParseFile and handed both to PrepareImport and to
        /// the copy engine.
        /// </summary>
        private Nodes _nodes = Nodes.Default;
        /// <summary>
        /// Steps finished in the copy, app and conversion part of the run. SetTransProgress
        /// increments it, and ImportTrackFile resets it to zero only on the first pass.
        /// </summary>
        private int _currCount = 0;
        /// <summary>
        /// Denominator for the copy-stage progress, separate from the TotalCount property filled
        /// during parsing. It comes from TransferFileCountEvent, or from ImportTrackFile when no
        /// copy stage runs.
        /// </summary>
        private int _totalCount = 0;
        /// <summary>
        /// Text of the current "installing" message, kept so appmanager_TransAppValueEvent can
        /// append a percentage to it.
        /// </summary>
        private string _installApp = "";
        /// <summary>
        /// Set only by StopProgress. Later stages read it to record their remaining items as
        /// skipped instead of processing them.
        /// </summary>
        private bool _isStop = false;
        private bool _isImportPlaylist = false;
        /// <summary>
        /// True during the re-parse after conversion. It keeps the counters, timer, result totals
        /// and parse progress bar from being reset or redrawn.
        /// </summary>
        private bool _isAgainImport = false;
        /// <summary>
        /// Rows of the message log shown in the window. AddMessageToListView appends to it on the
        /// UI thread.
        /// </summary>
        private ObservableCollection<PrepareViewModel> _repareDatas = new ObservableCollection<PrepareViewModel>();
        /// <summary>
        /// Reset to zero at the start of each first-pass parse.
        /// </summary>
        private int _transSuccess = 0;


        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ImportFiles">导入文件列表</param>
        public ImportViewModel(String[] ImportFiles, MenuItemCategory menuType, IPod ipod)
            : base(OperatingType.Import)
        {
            _importFiles = ImportFiles;
            this.menuItem = menuType;
            this.targetPod = ipod;
            // The window must be set up before InitImportVal clears the shared result data and
            // PrepareImport state left by any earlier import.
            this.InitTransferWinodow();
            this.InitImportVal();
        }

        /// <summary>
        /// 从iTunes 导入
        /// </summary>
        /// <param name="ImportFiles"></param>
        /// <param name="menuType"></param>
        /// <param name="ipod"></param>
        public ImportViewModel(List<ImportAppleFileModel> ImportFiles, MenuItemCategory menuType, IPod ipod)
            : base(OperatingType.Import)
        {
            _importAppleFiles = ImportFiles;
            this.menuItem = menuType;
            this.targetPod = ipod;
            fromiTunes = true;
            this.InitTransferWinodow();
            this.InitImportVal();
        }

        /// <summary>
        /// 导入 (导入歌曲到歌单)
        /// </summary>
        /// <param name="ImportFiles">导入文件列表</param>
        /// <param name="menuType">菜单类型</param>
        /// <param name="ipod">iPod</param>
        /// <param name="playlistID">播放列表ID</param>
        public ImportViewModel(String[] ImportFiles, MenuItemCategory menuType, IPod ipod, long playlistID)
            : base(OperatingType.Import)
        {
            _importFiles = ImportFiles;
            _playlistID = playlistID;
            this.menuItem = menuType;
            this.targetPod = ipod;
            this.InitTransferWinodow();
            this.InitImportVal();
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ImportFolder">导入文件夹</param>
        /// <param name="fileType">文件类型</param>
        /// <param name="menuType">菜单类型</param>
        /// <param name="ipod">iPod</param>
        public ImportViewModel(String ImportFolder, String fileType, MenuItemCategory menuType, IPod ipod)
            : base(OperatingType.Import)
        {
            _importFolder = ImportFolder;
            _fileType = fileType;
            // The pattern is "*" plus the extension, so ".mp3" becomes "*.mp3". GetFiles searches
            // the top folder only and throws if the folder does not exist.
            _importFiles = Directory.GetFiles(ImportFolder, "*" + fileType);
            this.menuItem = menuType;
            this.targetPod = ipod;
            this.InitTransferWinodow();
            this.InitImportVal();
        }

        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ImportFolder">导入文件夹</param>
        /// <param name="fileType">文件类型</param>
        /// <param name="menuType">菜单类型</param>
        /// <param name="ipod">iPod</param>
        /// <param name="playlistID">播放列表ID</param>
        public ImportViewModel(String ImportFolder, String fileType, MenuItemCategory menuType, IPod ipod, long playlistID)
            : base(OperatingType.Import)
        {
            _importFolder = ImportFolder;
            _fileType = fileType;
            // Same expansion as the other folder constructor. The playlist ID is then stored so
            // matching files are added to that playlist.
            _importFiles = Directory.GetFiles(ImportFolder, "*" + fileType);
            _playlistID = playlistID;
            this.menuItem = menuType;
            this.targetPod = ipod;
            this.InitTransferWinodow();
            this.InitImportVal();
        }


        /// <summary>
        /// 导入
        /// </summary>
        /// <param name="ImportDatas">导入文件夹和文件的媒体文件列表</param>
        /// <param name="menuType">菜单类型</param>
        /// <param name="ipod">iTunesPod</param>
        public ImportViewModel(Dictionary<string, List<string>> ImportDatas, MenuItemCategory menuType, IPod ipod)
            : base(OperatingType.Import)
        {
            _importDatas = ImportDatas;
            this.menuItem = menuType;
            this.targetPod = ipod;
            // Playlist mode takes priority over the other sources in both StartProgress and
            // ParseFile.
            _isImportPlaylist = true;
            this.InitTransferWinodow();
            this.InitImportVal();
        }

        #region >>>List 列表<<<
        /// <summary>
        /// 传输列表
        /// </summary>
        public ObservableCollection<PrepareViewModel> RepareDatas
        {
            get { return _repareDatas; }
            set
            {
                // The setter raises the change notification, so a replaced collection is rebound
                // in the window.
                _repareDatas = value;
                this.OnPropertyChanged("RepareDatas");
            }
        }
        #endregion

        #region >>>Method 方法<<<

        /// <summary>
        /// 初始化导入值
        /// </summary>
        private void InitImportVal()
        {
            // Starts every new view model as a first pass with zero counts.
            this._isAgainImport = false;
            this.TotalCount = 0;
            this.CurrCount = 0;
            // Clears results left by a previous import so this run's success, failure and skip
            // lists start empty.
            ResultDataManager.getInstence().ReleaseResultData();
            PrepareImport prepareImport = PrepareImport.getInstence();
            // Disposes any prepared data still held by the shared PrepareImport from an earlier
            // run.
            prepareImport.OnDispose();
        }
        #endregion


        public override void StartProgress()
        {

            // Returns without showing progress when there is no device or the source for the
            // active mode is null or empty. The window then stays in its initial state.
            if (targetPod == null) return;
            // The mode is checked in the same priority order ParseFile uses: playlist map, then
            // iTunes items, then plain files.
            if (_isImportPlaylist)
            {
                if (_importDatas == null || _importDatas.Count() == 0) return;
            }
            else if (fromiTunes)
            {
                if (_importAppleFiles == null || _importAppleFiles.Count() == 0) return;
            }
            else
            {
                if (_importFiles == null || _importFiles.Count() == 0) return;
            }
            this.ParseFile();
        }

        /// <summary>
        /// 停止导入
        /// </summary>
        public override void StopProgress()
        {
            // The flag is copied into PrepareImport so the background preparation can see the stop
            // as well.
            this._isStop = true;
            PrepareImport prepareImport = PrepareImport.getInstence();
            prepareImport.IsStop = _isStop;
            if (iProgress != null)
            {
                // Only the copy engine and the converter are cancelled here. The window closes
                // later, when the stage handlers see _isStop and call TransferComplete.
                iProgress.CancelTransfer();
            }
            MediaConverter mConverter = MediaConverter.getInstence();
            mConverter.ConverterCancel();
        }

        #region >>>进度<<<

        /// <summary>
        /// 初始化进度条
        /// </summary>
        private void InitViewProgress()
        {
            // Shows the parse panel and hides the copy and conversion panels for the preparation
            // step.
            this.ProgressVisible = Visibility.Visible;
            this.MsgVisible = Visibility.Collapsed;
            this.ParsePanelVisible = Visibility.Visible;
            this.ConvertVisible = Visibility.Collapsed;
            this.CopyPanelVisible = Visibility.Collapsed;
            // On the re-parse after conversion, the first pass's texts, success count and timer
            // are kept, so the timer is not started a second time.
            if (!this._isAgainImport)
            {
                this._transSuccess = 0;
                this.ProgressText = LanguageResManager.GetResourceValue("Common_id_5");
                this.ProgressItem = LanguageResManager.GetResourceValue("Common_id_5");
                this.StartTransferTimer();
            }
        }
        #endregion

        #region >>>解析文件<<<
        /// <summary>
        /// 解析文件
        /// </summary>
        private void ParseFile()
        {
            this.InitViewProgress();
            // The node kind is recomputed on each parse and used by both preparation and the copy
            // engine.
            this._nodes = this.ConvertViewEnum();

            this.MessageTitle = LanguageResManager.GetResourceValue("iCloud_id_14");
            this.AddMessageToListView(this.MessageTitle);
            StartTransferAnimation(1);

            ResultDataManager resultManager = ResultDataManager.getInstence();
            // Results are cleared only on the first pass, so failures and skips recorded before
            // conversion survive the re-parse.
            if (!_isAgainImport) resultManager.ReleaseResultData();
            this.SetMainWindowTaskBarState(TaskbarItemProgressState.Indeterminate);
            // Preparation runs off the UI thread. The prepareImport handlers marshal their UI work
            // back through the dispatcher.
            Thread thread = new Thread(() =>
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Import type:{0}", menuItem.ToString()));
                ProgramValidTools validTools = ProgramValidTools.getInstance();
                PrepareImport prepareImport = PrepareImport.getInstence();
                // The device and node kind must be set before the prepare calls below use them.
                prepareImport.InitPrepareData(targetPod, _nodes);
                // These four subscriptions are added on every parse and removed in
                // prepareImport_PrepareCompleteEvent, so a completed first pass leaves none behind
                // for the second.
                prepareImport.TrackPrepareCompleteEvent += new PrepareImport.TrackPrepareCompleteHandler(prepareImport_TrackPrepareCompleteEvent);
                prepareImport.NoticeMessageEvent += new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);
                prepareImport.NoticeProgressEvent += new PrepareImport.NoticeProgressHandler(prepareImport_NoticeProgressEvent);
                prepareImport.PrepareCompleteEvent += new PrepareImport.PrepareCompleteHandler(prepareImport_PrepareCompleteEvent);

                // On the re-parse both the playlist and iTunes branches are skipped, so control
                // falls to the else branch and prepares the converted paths now held in
                // _importFiles.
                if (_isImportPlaylist && !_isAgainImport)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("_isImportPlaylist:{0}", _isImportPlaylist));
                    // The validated map's list lengths are summed into TotalCount. For example,
                    // two entries with 3 and 4 files give 7, and a null list adds nothing.
                    Dictionary<string, List<string>> TargetDatas = validTools.CheckImportDictionaryData(_importDatas);
                    foreach (KeyValuePair<string, List<string>> dc in TargetDatas)
                    {
                        if (dc.Value != null)
                        {
                            this.TotalCount += dc.Value.Count;
                        }
                    }
                    if (!_isAgainImport)
                    {
                        resultManager.TotalCount = (int)this.TotalCount;
                    }
                    prepareImport.PrepareImportPlaylist(TargetDatas);
                }
                else if (fromiTunes && !_isAgainImport)
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("fromiTunes:{0}", fromiTunes));
                    // The validation tool filters the chosen items, and the count of what remains
                    // becomes the total for the results summary.
                    List<ImportAppleFileModel> TargetFiles = validTools.CheckImportDeviceData(_importAppleFiles);
                    this.TotalCount = TargetFiles.Count;
                    if (!_isAgainImport)
                    {
                        resultManager.TotalCount = TargetFiles.Count;
                    }
                    prepareImport.PrepareImportTracks(TargetFiles);
                }
                else
                {
                    // On the re-parse this overwrites TotalCount with the number of converted
                    // files, while the result manager keeps its first-pass total.
                    String[] TargetFiles = validTools.CheckImportDeviceData(_importFiles);
                    this.TotalCount = TargetFiles.Length;
                    if (!_isAgainImport)
                    {
                        resultManager.TotalCount = TargetFiles.Length;
                    }
                    prepareImport.PrepareImportTracks(TargetFiles);
                }
            });
            // The thread name lets this preparation thread be told apart in the debugger and in
            // logs.
            thread.Name = "ImportThread";
            thread.Start();
        }

        /// <summary>
        /// 通知信息事件
        /// </summary>
        /// <param name="message">通知信息</param>
        private void prepareImport_NoticeMessageEvent(string message)
        {
            // Returns when there is no current WPF application, because the dispatcher cannot be
            // reached.
            if (Application.Current == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The resource text is a format string that receives the notice from
                // PrepareImport.
                this.ProgressItem = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_3"), message);
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 通知进度
        /// </summary>
        /// <param name="currCount"></param>
        /// <param name="totalCount"></param>
        private void prepareImport_NoticeProgressEvent(int currCount, int totalCount)
        {
            // Ignored on the re-parse, so the bar keeps the state it reached during the copy and
            // conversion stages.
            if (Application.Current == null || _isAgainImport) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressText = String.Format("{0}/{1}", currCount, totalCount);
                // For example, 3 of 8 gives 37.5. 0 of 0 gives NaN and is skipped. A count over a
                // zero total gives infinity, which is not NaN and is clamped to 100 below.
                double percentage = Math.Round(((double)currCount / (double)totalCount) * 100, 4);
                if (!double.IsNaN(percentage))
                {
                    if (percentage > 100)
                    {
                        percentage = 100;
                    }
                    // Convert.ToInt32 rounds half to even, so 37.5 shows as "38%" and 36.5 as
                    // "36%".
                    this.ProgressValText = Convert.ToInt32(percentage) + "%";
                    // The percentage is turned into pixels. With ProgramWidth 400, 37.5 percent
                    // gives 150.
                    this.ProgressValue = percentage * ProgramWidth / 100;
                    this.ControlPercentVisible();
                    if (this.ProgressValue > ProgramWidth)
                    {
                        this.ProgressValue = ProgramWidth;
                    }
                    this.ProgressMiniValue = percentage * MiniProgressWidth / 100;
                    this.ProgressAnimation();
                }
            }));
        }

        /// <summary>
        /// 导入每个音乐解析完成事件
        /// </summary>
        /// <param name="prepareObject">解析对象</param>
        /// <param name="stateType">状态类型</param>
        private void prepareImport_TrackPrepareCompleteEvent(object prepareObject, StateType stateType)
        {
            // Without an application or a prepared object, nothing is logged or recorded.
            if (Application.Current == null) return;
            if (prepareObject == null) return;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ResultDataManager resultManager = ResultDataManager.getInstence();
                string showString = "";

                // Only NewTrack and AppModel produce a name and state. Any other object type adds
                // an empty row to the log.
                if (prepareObject is NewTrack)
                {
                    NewTrack newTrack = prepareObject as NewTrack;
                    showString = newTrack.FileName + " " + stateType.ToString();
                    // NotSupport and Failed tracks are recorded as skipped under that reason key.
                    // Other states are only shown in the log.
                    if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                    {
                        resultManager.AddSkipToCollection(newTrack.FileName, "Ex_Op_NotAllowed_File_Invalided");
                    }
                }
                else if (prepareObject is AppModel)
                {
                    // Apps follow the same rule as tracks: a NotSupport or Failed state is
                    // recorded as a skip with the same reason key.
                    AppModel newApp = prepareObject as AppModel;
                    showString = newApp.AppName + " " + stateType.ToString();
                    if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                    {
                        if (stateType == StateType.NotSupport || stateType == StateType.Failed)
                        {
                            resultManager.AddSkipToCollection(newApp.AppName, "Ex_Op_NotAllowed_File_Invalided");
                        }
                    }
                }
                this.AddMessageToListView(showString);
            }));
        }

        /// <summary>
        /// 解析文件完成事件
        /// </summary>
        private void prepareImport_PrepareCompleteEvent()
        {
            // Removing with a new delegate works because delegates compare equal by target and
            // method. This keeps a later ParseFile from receiving each event twice.
            PrepareImport prepareImport = PrepareImport.getInstence();
            prepareImport.NoticeProgressEvent -= new PrepareImport.NoticeProgressHandler(prepareImport_NoticeProgressEvent);
            prepareImport.PrepareCompleteEvent -= new PrepareImport.PrepareCompleteHandler(prepareImport_PrepareCompleteEvent);
            prepareImport.TrackPrepareCompleteEvent -= new PrepareImport.TrackPrepareCompleteHandler(prepareImport_TrackPrepareCompleteEvent);
            prepareImport.NoticeMessageEvent -= new PrepareImport.NoticeMessageHandler(prepareImport_NoticeMessageEvent);

            this.MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_4");
            this.AddMessageToListView(this.MessageTitle);
            // On the first pass the percent label is hidden and the bar is reset, so the copy
            // stage starts from an empty bar.
            if (!_isAgainImport)
            {
                this.PercentVisible = Visibility.Collapsed;
                this.ReInitProgress();
            }
            // A stop during preparation ends the run here, without copying, installing or
            // converting anything.
            if (_isStop)
            {
                this.MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_5");
                this.AddMessageToListView(this.MessageTitle);
                this.TransferComplete("MSG_COM_Transfer_Completed", null);
            }
            else
            {
                // Swaps the parse animation for the copy panel on the UI thread before the copy
                // stage starts.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    //关闭解析动画,同时开启导入步骤展示
                    SetMainWindowTaskBarState(TaskbarItemProgressState.None);
                    CloseTransferAnimation(1);

                    this.ParsePanelVisible = Visibility.Collapsed;
                    this.ConvertVisible = Visibility.Collapsed;
                    this.CopyPanelVisible = Visibility.Visible;

                    StartTransferAnimation(0);
                }));

                // Runs on whichever thread raised PrepareCompleteEvent, not on the dispatcher.
                ImportTrackFile();
            }
        }
        #endregion

        #region >>>导入歌曲文件<<<
        /// <summary>
        /// 导入歌曲文件
        /// </summary>
        private void ImportTrackFile()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            ResultDataManager resultManager = ResultDataManager.getInstence();
            // Reset only on the first pass. On the re-parse _currCount carries on from the earlier
            // stages, so the bar keeps moving forward.
            if (!_isAgainImport)
            {
                this._currCount = 0;
                this.ProgressText = LanguageResManager.GetResourceValue("Common_id_5");
                this.ProgressItem = LanguageResManager.GetResourceValue("Common_id_5");
            }

            // Tracks or playlists go first. iProgress_FileProgressCompleteEvent then chains to
            // apps and conversion, so this check only picks the first stage.
            if (prepareImport.PrepareTracks.Count > 0 || prepareImport.PreparePlaylists.Count > 0)
            {
                TransferMedia();
            }
            else if (prepareImport.TransApps.Count > 0)
            {
                // Apps come before conversion, so both are counted. For example, 2 apps and 3
                // tracks to convert show "0/5".
                this._totalCount = prepareImport.ConvertTracks.Count + prepareImport.TransApps.Count;
                this.ProgressText = String.Format("{0}/{1}", this._currCount, this._totalCount);
                TransferApps();
            }
            else if (prepareImport.ConvertTracks.Count > 0)
            {
                // Only conversion remains, so its track count is the whole denominator.
                this._totalCount = prepareImport.ConvertTracks.Count;
                ConvertMediaFiles();
            }
            else
            {
                // Nothing was prepared. The parsed total is passed on to the results on the first
                // pass, and the run ends.
                if (!_isAgainImport)
                {
                    resultManager.TotalCount = Convert.ToInt32(this.TotalCount);

                }

                TransferComplete("MSG_COM_Transfer_Completed", null);
            }
        }


        /// <summary>
        /// 传输歌曲文件到传输队列
        /// </summary>
        private void TransferMedia()
        {
            this.MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_6");
            this.AddMessageToListView(this.MessageTitle);
            PrepareImport prepareImport = PrepareImport.getInstence();
            // CheckIsSyncDevice chooses between AirSync and FileImporter. Both get the Add control
            // type and the node kind.
            if (CheckIsSyncDevice())
            {
                // Playlist mode passes the prepared playlists. Otherwise the prepared tracks are
                // passed with _playlistID, which is 0 when no playlist was given.
                if (prepareImport.PreparePlaylist)
                {
                    this.iProgress = new AirSync(targetPod, SyncCtrType.Add, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    this.iProgress = new AirSync(targetPod, SyncCtrType.Add, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }
            else
            {
                if (prepareImport.PreparePlaylist)
                {
                    this.iProgress = new FileImporter(targetPod, SyncCtrType.Add, _nodes, prepareImport.PreparePlaylists);
                }
                else
                {
                    this.iProgress = new FileImporter(targetPod, SyncCtrType.Add, _nodes, prepareImport.PrepareTracks, _playlistID);
                }
            }
            // All handlers are attached before startProgress so no early event is missed. The
            // completion handler removes most of them again.
            this.iProgress.SyncCigErrorMsgEvent += new AbstractProgress.SyncCigErrorMsgHandler(iProgress_SyncCigErrorMsgEvent);
            this.iProgress.TransferFileCountEvent += new AbstractProgress.TransferFileCountHandler(iProgress_TransferFileCountEvent);
            this.iProgress.CurrentTransferTypeEvent += new AbstractProgress.CurrentTransferTypeHandler(iProgress_CurrentTransferTypeEvent);
            this.iProgress.StartProgressEvent += new AbstractProgress.StartProgressHandler(iProgress_StartProgressEvent);
            this.iProgress.FileProgressMessageEvent += new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
            this.iProgress.FileErrorMessageEvent += new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
            this.iProgress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
            this.iProgress.ProgressFileNameEvent += new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
            this.iProgress.TrackCreateCompletedEvent += new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
            this.iProgress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            // When the engine finishes, iProgress_FileProgressCompleteEvent clears the prepared
            // lists and picks the next stage.
            this.iProgress.startProgress();
        }


        /// <summary>
        /// 转换媒体文件
        /// </summary>
        private void ConvertMediaFiles()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            // Null or empty convert lists end the run straight away in the else branch.
            if (prepareImport.ConvertTracks != null && prepareImport.ConvertTracks.Count > 0)
            {
                // CheckNeedConvert is true only when ffmpeg.static.exe is beside the program.
                // Without it, every track that needs conversion is recorded as failed and the run
                // ends.
                if (!CheckNeedConvert())
                {
                    this.ProgressItem = LanguageResManager.GetResourceValue("ImportSync_id_7");
                    this.AddMessageToListView(this.ProgressItem);

                    foreach (NewTrack track in prepareImport.ConvertTracks)
                    {
                        string fileName = Path.GetFileName(track.FilePath);
                        this.ProgressItem = string.Format(LanguageResManager.GetResourceValue("ImportSync_id_8"), fileName);
                        this.AddMessageToListView(this.ProgressItem);
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddFailedToCollection(fileName);
                        OnEncodeFinishedEvent(false, null, null, null);
                    }
                    this.ProgressItem = LanguageResManager.GetResourceValue("ImportSync_id_9");
                    this.AddMessageToListView(this.ProgressItem);
                    TransferComplete("MSG_COM_Transfer_Completed", null);
                    return;
                }

                // A stop before conversion records every pending convert track as skipped and ends
                // the run.
                if (_isStop)
                {
                    foreach (NewTrack track in prepareImport.ConvertTracks)
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddSkipToCollection(track.FileName);
                    }
                    TransferComplete("MSG_COM_Transfer_Completed", null);
                    return;
                }



                this.MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_10");
                this.AddMessageToListView(this.MessageTitle);
                // Shows the conversion panel and its animation on the UI thread before files are
                // queued.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ConvertVisible = Visibility.Visible;
                    this.ParsePanelVisible = Visibility.Collapsed;
                    this.CopyPanelVisible = Visibility.Collapsed;
                    StartTransferAnimation(2);
                }));
                MediaConverter mConverter = MediaConverter.getInstence();
                // Each track is queued with the device's supported formats. A false return leaves
                // it out of the queue and logs a message. A stop breaks the loop, recording only
                // the current track as skipped.
                for (int i = 0; i < prepareImport.ConvertTracks.Count; i++)
                {
                    NewTrack track = prepareImport.ConvertTracks[i];
                    if (_isStop)
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddSkipToCollection(track.FileName);
                        break;
                    }
                    bool isTargetConvert = mConverter.CreateConvertInfo(track.FilePath, prepareImport.SupportVideoConvert, prepareImport.SupportAudioConvert, prepareImport.SupportVideo, prepareImport.SupportAudio);
                    if (!isTargetConvert)
                    {
                        string fileName = Path.GetFileName(track.FilePath);
                        string replyHeader = LanguageResManager.GetResourceValue("ImportSync_id_11");
                        AddMessageToListView(string.Format(replyHeader, fileName));
                    }
                }

                // Encoding starts only when something was queued and no stop was requested.
                // Otherwise the run ends here.
                if (mConverter.ConvertDescrQueue.Length > 0 && !this._isStop)
                {
                    // These five handlers are removed in OnAllEncodeFinishedEvent, which also
                    // decides whether to re-parse the outputs.
                    mConverter.EncodeProgressEvent += new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
                    mConverter.EncodeFinishedEvent += new MediaConverter.EncodeFinishedHandler(OnEncodeFinishedEvent);
                    mConverter.EncodeProgressMessageEvent += new MediaConverter.EncodeProgressMessageHandler(OnEncodeProgressMessageEvent);
                    mConverter.EncodePopupEvent += new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
                    mConverter.AllEncodeFinishedEvent += new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);

                    // Converted files go to a "Convert" subfolder of the program's temp path for
                    // this device's serial number. The subfolder is created if missing.
                    string serialNumber = targetPod.DeviceInfo.SerialNumber;
                    string tempPath = ToolsHelper.Tool.CommonTools.GetProgramTempPath(serialNumber);
                    tempPath = System.IO.Path.Combine(tempPath, "Convert");
                    if (!System.IO.Directory.Exists(tempPath))
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                    try
                    {
                        bool isTargetOpen = false;
                        // The second argument to ConvertMedia is true only when importing from the
                        // RingTones menu.
                        if (this.menuItem == MenuItemCategory.RingTones)
                        {
                            isTargetOpen = true;
                        }
                        else
                        {
                            isTargetOpen = false;
                        }

                        mConverter.CleanConvertThumbnail();
                        mConverter.ConvertMedia(tempPath, isTargetOpen);
                    }
                    catch (Exception ex)
                    {
                        // A failure while starting the converter is logged, and the run ends
                        // instead of waiting for AllEncodeFinishedEvent.
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        TransferComplete("MSG_COM_Transfer_Completed", null);
                    }
                }
                else
                {
                    TransferComplete("MSG_COM_Transfer_Completed", null);
                    return;
                }
            }
            else
            {
                TransferComplete("MSG_COM_Transfer_Completed", null);
            }
        }


        /// <summary>
        /// 传输App到noride目录
        /// </summary>
        private void TransferApps()
        {
            PrepareImport prepareImport = PrepareImport.getInstence();
            List<AppModel> tempApps = prepareImport.TransApps;
            // With no apps, nothing is installed and control goes straight to ConvertMediaFiles
            // below.
            if (tempApps != null && tempApps.Count > 0)
            {
                SetImportAnimation(MenuItemCategory.Apps);
                AppManager appManager = null;
                // Reuses the device's existing AppManager when it has one, and creates one
                // otherwise.
                if (targetPod.AppObject == null)
                    appManager = new AppManager(targetPod);
                else appManager = targetPod.AppObject;
                // The export setting selects a Plain archive when true and Encryption otherwise.
                ArchiveTypeEnum appArType = SettingModel.GetInstance().IsExportAppOnlyToOtherDevice ? ArchiveTypeEnum.Plain : ArchiveTypeEnum.Encryption;
                appManager.AppMessageEvent += new AppManager.AppMessageHandle(appmanager_AppMessageEvent);
                appManager.TransSingleValueEvent += new AppManager.TransSingleValueHanlder(appmanager_TransAppValueEvent);
                appManager.AppCofirmMessageEvent += new AppManager.AppCofirmMessageHandle(appManager_AppCofirmMessageEvent);
                foreach (AppModel app in tempApps)
                {
                    // After a stop, each remaining app is recorded as skipped. The loop continues
                    // rather than breaks so every app gets a record, and skipped apps do not
                    // advance the progress count.
                    if (_isStop)
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddSkipToCollection(app.AppName);
                        continue;
                    }
                    // The installing message is set on the UI thread before InstallApplication is
                    // called on the current thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _installApp = GetMessageText("MSG_App_Installing", new object[] { app.AppName });
                        this.ProgressItem = _installApp;
                        this.AddMessageToListView(_installApp);
                    }));
                    // A successful install marks the data for refresh and records a success.
                    // Passing null to iProgress_TrackCreateCompletedEvent skips the track event
                    // but still updates the free-item count.
                    if (appManager.InstallApplication(appArType, app, true))
                    {
                        this.IsRefreshData = true;
                        //该App是已导入成功,加入文件清单
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddSuccessToCollection(app.AppName);
                        ///Update config file
                        iProgress_TrackCreateCompletedEvent(null);
                    }
                    else
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddFailedToCollection(app.AppName);
                    }
                    // Every app that reached the install step, whether it succeeded or failed,
                    // advances progress by one.
                    InstallSingeAppComplete();
                }
                // The three AppManager handlers are removed, so a reused manager does not call
                // into this view model later.
                appManager.AppMessageEvent -= new AppManager.AppMessageHandle(appmanager_AppMessageEvent);
                appManager.TransSingleValueEvent -= new AppManager.TransSingleValueHanlder(appmanager_TransAppValueEvent);
                appManager.AppCofirmMessageEvent -= new AppManager.AppCofirmMessageHandle(appManager_AppCofirmMessageEvent);

                // The list is cleared so a later completion check or re-parse does not install
                // these apps again.
                prepareImport.TransApps.Clear();
            }
            // Conversion always follows the app stage. ConvertMediaFiles ends the run itself when
            // there is nothing to convert.
            ConvertMediaFiles();
        }

        /// <summary>
        /// 容量检验失败消息
        /// </summary>
        /// <param name="errorCode">错误代码</param>
        private void iProgress_SyncCigErrorMsgEvent(int errorCode)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string showMsg = "";
                // Error code -2 and -1 each map to a resource text. Any other code shows the
                // dialog with an empty message.
                if (errorCode == -2)
                {
                    showMsg = LanguageResManager.GetResourceValue("Common_id_33");
                }
                else if (errorCode == -1)
                {
                    showMsg = LanguageResManager.GetResourceValue("Common_id_34");
                }
                // Dispatcher.Invoke is synchronous, so the thread that raised the error waits
                // until the modal dialog is dismissed.
                ConfirmWindow cWindow = new ConfirmWindow(ButtonType.Ok, showMsg);
                if (transferWindow != null)
                {
                    cWindow.Owner = transferWindow;
                }
                cWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// 导入开始
        /// </summary>
        private void iProgress_StartProgressEvent()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.MessageTitle = LanguageResManager.GetResourceValue("ImportSync_id_12");
                this.AddMessageToListView(this.MessageTitle);
            }));
        }

        /// <summary>
        /// 导入失败消息
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void iProgress_FileErrorMessageEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = GetMessageText(messID, parms);
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 要传输的总数量
        /// </summary>
        /// <param name="transCount"></param>
        private void iProgress_TransferFileCountEvent(double transCount)
        {
            // The copy engine's count is added to the pending conversion and app counts. For
            // example, 10 files, 2 conversions and 1 app give 13, so one bar spans all later
            // stages. The event is ignored on the re-parse.
            if (!this._isAgainImport)
            {
                PrepareImport prepareImport = PrepareImport.getInstence();
                this._totalCount = (int)transCount + prepareImport.ConvertTracks.Count + prepareImport.TransApps.Count;
            }
        }

        /// <summary>
        /// 当前传输文件的类型
        /// </summary>
        /// <param name="typeName"></param>
        private void iProgress_CurrentTransferTypeEvent(String typeName)
        {
            // Media type names are mapped to the matching menu animation. Names not listed leave
            // the animation unchanged.
            if (typeName == MediaType.Audio.ToString())
            {
                this.SetImportAnimation(MenuItemCategory.Music);
            }
            else if (typeName == MediaType.Video.ToString())
            {
                this.SetImportAnimation(MenuItemCategory.Videos);
            }
            else if (typeName == MediaType.eBooks.ToString() || typeName == MediaType.Audiobooks.ToString())
            {
                this.SetImportAnimation(MenuItemCategory.iBooks);
            }
            else if (typeName == MediaType.HighQualityPhoto.ToString())
            {
                this.SetImportAnimation(MenuItemCategory.Photos);
            }
        }

        /// <summary>
        /// 传输的文件名
        /// </summary>
        /// <param name="fileName"></param>
        private void iProgress_ProgressFileNameEvent(string fileName)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = fileName;
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 列表总数量信息
        /// </summary>
        private void iProgress_FileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            // The message arguments are ignored. Each event counts as one finished step.
            this.SetTransProgress();
        }

        /// <summary>
        /// 设置传输进度
        /// </summary>
        private void SetTransProgress()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The increment runs on the UI thread, so steps reported from different threads
                // are applied one at a time.
                this._currCount++;
                this.ProgressText = String.Format("{0}/{1}", this._currCount, this._totalCount);
                // For example, 4 of 13 gives 30.7692, shown as "31%". A zero total gives infinity,
                // which is clamped to 100.
                double percentage = Math.Round(((double)this._currCount / (double)this._totalCount) * 100, 4);
                if (!double.IsNaN(percentage))
                {
                    if (percentage > 100)
                    {
                        percentage = 100;
                    }
                    this.ProgressValText = Convert.ToInt32(percentage) + "%";
                    this.ProgressValue = percentage * ProgramWidth / 100;
                    if (this.ProgressValue > ProgramWidth)
                    {
                        this.ProgressValue = ProgramWidth;
                    }
                    this.ControlPercentVisible();
                    this.ProgressAnimation();
                    this.ProgressMiniValue = percentage * MiniProgressWidth / 100;
                    // The taskbar progress mirrors the window bar using the same clamped
                    // percentage.
                    this.SetMainWindowTaskBar(percentage);
                }
            }));
        }

        /// <summary>
        /// 单条进度信息
        /// </summary>
        private void iProgress_FileProgressMessageEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string reStr = GetMessageText(messID, parms);
                this.ProgressItem = reStr;
                this.AddMessageToListView(reStr);
            }));
        }

        /// <summary>
        /// 歌曲Track创建完成回调
        /// </summary>
        /// <param name="track"></param>
        private void iProgress_TrackCreateCompletedEvent(object track)
        {
            // Only a Track object raises ImportTrackCompletedEvent. A null, which TransferApps
            // passes, skips it.
            if (track != null && track is Track)
            {
                if (ImportTrackCompletedEvent != null)
                {
                    ImportTrackCompletedEvent(track as Track);
                }
            }
            ProgramValidTools validTools = ProgramValidTools.getInstance();
            // Records one less than the current FreeItems. For example, 20 becomes 19, once per
            // created track or installed app.
            int usedItems = validTools.FreeItems - 1;
            validTools.RecordTransFreeCount(usedItems);
        }

        /// <summary>
        /// 单条文件传输完成消息
        /// </summary>
        private void iProgress_FileProgressCompleteEvent(string messID, params object[] parms)
        {
            // The copy engine's per-file handlers are detached once it reports completion, so a
            // re-parse with a new engine does not leave this one calling in.
            iProgress.TransferFileCountEvent -= new AbstractProgress.TransferFileCountHandler(iProgress_TransferFileCountEvent);
            iProgress.CurrentTransferTypeEvent -= new AbstractProgress.CurrentTransferTypeHandler(iProgress_CurrentTransferTypeEvent);
            iProgress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(iProgress_FileProgressCompleteEvent);
            iProgress.FileProgressMessageEvent -= new AbstractProgress.FileProgressMessageHandler(iProgress_FileProgressMessageEvent);
            iProgress.FileErrorMessageEvent -= new AbstractProgress.FileErrorMessageHandler(iProgress_FileErrorMessageEvent);
            iProgress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(iProgress_FileTotalProgressMessageEvent);
            iProgress.ProgressFileNameEvent -= new AbstractProgress.ProgressFileNameHandler(iProgress_ProgressFileNameEvent);
            iProgress.TrackCreateCompletedEvent -= new AbstractProgress.TrackCreateCompletedHandler(iProgress_TrackCreateCompletedEvent);
            PrepareImport prepareImport = PrepareImport.getInstence();
            // The prepared tracks and playlists are cleared so a later ImportTrackFile call does
            // not copy them again.
            prepareImport.PrepareTracks.Clear();
            prepareImport.PreparePlaylists.Clear();

            this.IsRefreshData = true;

            // The next stage is chosen in the same order as ImportTrackFile: apps, then
            // conversion, otherwise finish.
            if (prepareImport.TransApps.Count > 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Import apps to device.");
                TransferApps();
            }
            else if (prepareImport.ConvertTracks.Count > 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Convert media files.");
                ConvertMediaFiles();
            }
            else
            {
                TransferComplete("MSG_COM_Transfer_Completed", null);
            }
        }

        /// <summary>
        /// 传输导入数据成功
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void TransferComplete(string messID, params object[] parms)
        {
            ToolsHelper.SysLog.LogMessager.WriteInfo("transfer complete method.");
            // The final message and the closing of the copy animation run on the UI thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string reStr = GetMessageText(messID, parms);
                this.ProgressItem = reStr;
                this.MessageTitle = reStr;
                this.AddMessageToListView(reStr);

                CloseTransferAnimation(0);
            }));
            this.SetMainWindowTaskBarState(TaskbarItemProgressState.None);
            // Marks the transfer as complete before the window is closed.
            this.TransComplete = true;

            ProgramValidTools validTools = ProgramValidTools.getInstance();
            // Reloads the config data that RecordTransFreeCount wrote during the run.
            validTools.ReadConfigFileData();
            // Stops the timer started by InitViewProgress on the first pass.
            this.CloseTimer();

            ToolsHelper.SysLog.LogMessager.WriteInfo("Close transfer windows.");
            this.CloseTransferWindow();
        }

        /// <summary>
        /// 是否确认继续操作
        /// </summary>
        /// <param name="messID">信息ID</param>
        /// <param name="parms">参数</param>
        /// <returns></returns>
        private bool appManager_AppCofirmMessageEvent(string messID, params object[] parms)
        {
            bool result = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Dispatcher.Invoke runs synchronously, so result holds the dialog's answer before
                // it is returned. If the lambda never runs, false is returned.
                String replyString = GetMessageText(messID, parms);
                ConfirmWindow cWindow = new ConfirmWindow(ButtonType.OkCancel, replyString);
                if (transferWindow != null)
                {
                    cWindow.Owner = transferWindow;
                }
                cWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                cWindow.ShowDialog();
                result = cWindow.Result;
            }));
            return result;
        }



        /// <summary>
        /// 单个App安装完成
        /// </summary>
        private void InstallSingeAppComplete()
        {
            // Each installed app counts as one step toward _totalCount, the same as a copied file.
            SetTransProgress();
        }


        /// <summary>
        /// App管理器消息回调
        /// </summary>
        /// <param name="messID">消息ID</param>
        /// <param name="parms">参数</param>
        private void appmanager_AppMessageEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = GetMessageText(messID, parms);
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 传输APP增长回调事件
        /// </summary>
        /// <param name="transValue"></param>
        private void appmanager_TransAppValueEvent(long transValue)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Appends the reported value to the installing text, for example " (45%)". Each
                // report adds a new row to the log.
                this.ProgressItem = _installApp + " (" + transValue + "%)";
                this.AddMessageToListView(this.ProgressItem);
            }));
        }
        #endregion >>>

        #region >>>转换器的方法和事件<<<
        /// <summary>
        /// 静态文件转换进度事件
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="CurrItemDateTime"></param>
        /// <param name="CurrItemTotalDateTime"></param>
        /// <param name="CurrDateTime"></param>
        /// <param name="TotalDateTime"></param>
        /// <param name="SingleProgressValue"></param>
        /// <param name="TotalProgressValue"></param>
        private void OnEncodeProgressEvent(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Only the file name and the single-file percentage are shown. The time and total
                // values are not used here.
                this.ProgressItem = FileName + " " + SingleProgressValue + "%";
                string replyStr = LanguageResManager.GetResourceValue("ImportSync_id_13");
                this.AddMessageToListView(string.Format(replyStr, this.ProgressItem));
            }));
        }

        /// <summary>
        /// 转换出错消息
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="errLevel"></param>
        /// <param name="parms"></param>
        private void OnEncodePopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Resolves the message ID and arguments to text and adds it to the log.
                String replyString = GetMessageText(messID, parms);
                this.AddMessageToListView(replyString);
            }));
        }

        /// <summary>
        /// 静态文件转换完成事件
        /// </summary>
        /// <param name="Success"></param>
        /// <param name="EncodedMediaPath"></param>
        /// <param name="ThumbnailPath"></param>
        /// <param name="EncodingLog"></param>
        private void OnEncodeFinishedEvent(bool Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
            }));
        }

        /// <summary>
        /// 转换器发送的进度消息
        /// </summary>
        /// <param name="fileName"></param>
        private void OnEncodeProgressMessageEvent(string fileName)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.ProgressItem = fileName;
                this.AddMessageToListView(this.ProgressItem);
            }));
        }

        /// <summary>
        /// 所有文件转换完成
        /// </summary>
        private void OnAllEncodeFinishedEvent(string messID, params object[] parms)
        {
            // All five converter handlers are removed first, so the re-parse or the next import
            // starts with no subscriptions.
            MediaConverter mConverter = MediaConverter.getInstence();
            mConverter.EncodePopupEvent -= new MediaConverter.EncodePopupHandler(OnEncodePopupEvent);
            mConverter.EncodeProgressEvent -= new MediaConverter.EncodeProgressHandler(OnEncodeProgressEvent);
            mConverter.EncodeFinishedEvent -= new MediaConverter.EncodeFinishedHandler(OnEncodeFinishedEvent);
            mConverter.AllEncodeFinishedEvent -= new MediaConverter.AllEncodeFinishedHandler(OnAllEncodeFinishedEvent);
            mConverter.EncodeProgressMessageEvent -= new MediaConverter.EncodeProgressMessageHandler(OnEncodeProgressMessageEvent);

            CloseTransferAnimation(2);
            GC.Collect();
            // When conversion produced output files, they become the new import list and the
            // import restarts from parsing.
            if (	mConverter.OutputPathList != null && mConverter.OutputPathList.Count > 0)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo(string.Format("Convert complete, convert files:{0}", mConverter.OutputPathList.Count));
                this._importFiles = mConverter.OutputPathList.ToArray();
                PrepareImport prepareImport = PrepareImport.getInstence();
                // Clears what PrepareImport held from the first pass and reinitializes the
                // converter before the re-parse.
                prepareImport.OnDispose();
                mConverter.ReInit();
                GC.Collect();
                // Passes the converter's artwork to PrepareImport for the next preparation.
                prepareImport.ConvertArtwork = mConverter.ConvertArtwork;
                // Opens Explorer on the first converted file, which is safe here because the list
                // was checked to be non-empty.
                OpenConvertFolder(this._importFiles[0]);
                if (Application.Current == null) return;
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ControlTargetImage(OperatingType.Import);
                    // The flag must be set before ParseFile so the second pass keeps the totals
                    // and takes the plain-file branch.
                    this._isAgainImport = true;
                    this.ParseFile();
                }));
                return;
            }
            // No outputs were produced, so the shared state is reset and the run ends with the
            // converter's message.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Convert media files not exist, Import complete!");
            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            mConverter.ReInit();
            GC.Collect();
            this.TransferComplete(messID, parms);
        }

        /// <summary>
        /// 打开转换文件所在的文件夹
        /// </summary>
        /// <param name="convertPath"></param>
        private void OpenConvertFolder(string convertPath)
        {
            try
            {
                // Explorer's /select switch opens the folder with the file highlighted. Any
                // failure to start it is ignored.
                System.Diagnostics.Process.Start("Explorer", String.Format("/select,\"{0}\"", convertPath));
            }
            catch { }
        }
        #endregion

        #region >>>UI Control<<<
        /// <summary>
        /// 添加消息到列表
        /// </summary>
        /// <param name="message">消息文本</param>
        private void AddMessageToListView(string message)
        {
            // Goes through the dispatcher so any thread can call it. Each call appends one row,
            // even an empty one.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                PrepareViewModel newPre = new PrepareViewModel();
                newPre.PrepareName = message;
                RepareDatas.Add(newPre);
            }));
        }


        /// <summary>
        /// 设置导入动画
        /// </summary>
        /// <param name="menuitem"></param>
        private void SetImportAnimation(MenuItemCategory menuitem)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The transfer control is created on first use, on the UI thread.
                if (this.TransferTemplete == null)
                {
                    this.TransferTemplete = new TransferControl();
                }
                this.TransferTemplete.SetAnimationImage(menuitem);
            }));
        }

        /// <summary>
        /// 检查是否需要转换媒体文件
        /// </summary>
        /// <returns></returns>
        private bool CheckNeedConvert()
        {
            // Conversion depends only on ffmpeg.static.exe being present in the program's startup
            // folder.
            string assemblyLocation = ToolsHelperView.GetStartupPath();
            string encodingFFMpegPath = Path.Combine(assemblyLocation, "ffmpeg.static.exe");
            if (File.Exists(encodingFFMpegPath))
            {
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Raised for each Track the copy engine reports as created. Subscribers receive the new
        /// Track.
        /// </summary>
        public event ImportTrackCompletedHandler ImportTrackCompletedEvent;
        public delegate void ImportTrackCompletedHandler(Track track);
    }
}
