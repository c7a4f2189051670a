/*
 * Drives the dialog for one running transfer procedure. Each constructor records which list view
 * model the job belongs to and, for the list variants, the main window's current layout; it then
 * subscribes to the procedure's events and starts it. Progress messages become the bound Message
 * text, while errors and product limits open modal windows on the UI thread. Removal events take
 * the matching tracks out of the filter, selection or playlist collections. On completion the
 * filter view may be reloaded, the message, error, limit and completion handlers are detached, and
 * a timer closes the dialog after RefreshTimer seconds; the two removal handlers stay attached.
 */
using CalrivioPodLib;
using CalrivioPodLib.Transfer;
using CalrivioPodLib.Transfer.MediaOperate;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using TransferUI.Utilities;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ShareViewModel;
using ToolsHelper.RegisterInfo;
using TransferUI.View;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// 缁撴灉寮圭獥灞曠ず绫?
    /// </summary>
    public class ProcedureViewModel : ViewModelBase
    {
        #region 绉佹湁瀛楁
        /// <summary>
        /// Started only when the procedure completes; its Tick handler stops it and closes the
        /// dialog, so the first tick ends its work.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// The procedure this view model follows; RegistMethod subscribes to its events, and the
        /// completion handler later unhooks four of them through this same reference.
        /// </summary>
        private AbstractProcedure Procedure = null;
        private string _message = "";
        /// <summary>
        /// The list constructors set at most one of these two list view models; the removal
        /// handlers check the media list first and use the playlist only when it is null. The
        /// procedure-only constructor leaves both null, so removals then change nothing.
        /// </summary>
        private MediaListViewModel _mediaListVM;
        private PlayListViewModel _playListVM;
        private ProcedureView ProcedureViewObject = null;
        /// <summary>
        /// Copied from the main window's view model at construction. Completion and removal compare
        /// it with ViewLayout.Filter to decide whether the filter list must be updated as well.
        /// </summary>
        private ViewLayout viewlayout;
        /// <summary>
        /// Seconds from completion until the dialog closes, 1 by default. It is read only when the
        /// timer starts, so it must be set before completion to have any effect.
        /// </summary>
        private uint _refreshTimer = 1;

        /// <summary>
        /// Media for the three list constructors and PlayList for the procedure-only one;
        /// completion reloads the filter only for Media or Filter.
        /// </summary>
        private Operation _operation;// 澶勭悊绫诲瀷

        /// <summary>
        /// When true, a track removed from the playlist is also removed from the selected tracks of
        /// every media list registered under the same device key.
        /// </summary>
        private bool _isPlaylistMaster;
        #endregion

        #region 灞炴€?

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Equal values return early, so repeating the same progress text raises no change
                // notification.
                if (_message == value)
                    return;

                _message = value;
                this.OnPropertyChanged("Message");
            }
        }

        public uint RefreshTimer
        {
            get
            {
                return _refreshTimer;
            }
            set
            {
                _refreshTimer = value;
            }
        }
        #endregion

        #region 鏋勯€犲嚱鏁?

        /// <summary>
        /// Media-list variant. Subscribing happens before StartProcedure, so events raised once the
        /// procedure starts reach the handlers below.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, MediaListViewModel mediaListVM, ProcedureView procedureViewObject)
        {
            this.Procedure = procedure;
            this._mediaListVM = mediaListVM;
            this._playListVM = null;
            this.ProcedureViewObject = procedureViewObject;
            _operation = Operation.Media;

            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                MainWindowViewModel mainWindowVM = mainWindow.DataContext as MainWindowViewModel;
                if (mainWindowVM != null)
                    this.viewlayout = mainWindowVM.CurrViewlayout;
            }

            if (Procedure != null)
                RegistMethod();

            Procedure.StartProcedure();
        }

        /// <summary>
        /// Playlist variant without the master flag: _isPlaylistMaster keeps its default false, so
        /// a removed track is taken only out of the playlist collection.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, PlayListViewModel playListVM, ProcedureView procedureViewObject)
        {
            this._mediaListVM = null;
            this.Procedure = procedure;
            this._playListVM = playListVM;
            this.ProcedureViewObject = procedureViewObject;
            _operation = Operation.Media;

            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                MainWindowViewModel mainWindowVM = mainWindow.DataContext as MainWindowViewModel;
                if (mainWindowVM != null)
                    this.viewlayout = mainWindowVM.CurrViewlayout;
            }

            if (Procedure != null)
                RegistMethod();

            Procedure.StartProcedure();

        }

        /// <summary>
        /// Same as the playlist variant, but IsIsMaster is stored so removals also clear the track
        /// from the device's media list selections.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, PlayListViewModel playListVM,bool IsIsMaster, ProcedureView procedureViewObject)
        {
            this._mediaListVM = null;
            this.Procedure = procedure;
            this._playListVM = playListVM;
            this._isPlaylistMaster = IsIsMaster;
            this.ProcedureViewObject = procedureViewObject;
            _operation = Operation.Media;

            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                MainWindowViewModel mainWindowVM = mainWindow.DataContext as MainWindowViewModel;
                if (mainWindowVM != null)
                    this.viewlayout = mainWindowVM.CurrViewlayout;
            }

            if (Procedure != null)
                RegistMethod();
            Procedure.StartProcedure();
        }
        /// <summary>
        /// No list view model and no layout lookup; viewlayout keeps its default value, and
        /// Operation.PlayList makes completion skip the filter reload.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, ProcedureView procedureViewObject)
        {
            this.Procedure = procedure;
            this.ProcedureViewObject = procedureViewObject;
            _operation = Operation.PlayList;
            if (Procedure != null)
                RegistMethod();

            Procedure.StartProcedure();
        }
        #endregion

        #region 绉佹湁鏂规硶


        /// <summary>
        /// 娉ㄥ唽浜嬩欢
        /// </summary>
        private void RegistMethod()
        {
            // Removal by index Id and removal by database Id are routed to the two
            // OnRemoveCollection overloads, chosen by parameter type.
            Procedure.ProcedureMessageEvent += new AbstractProcedure.ProcedureMessageHandler(OnProcedureMessageEvent);
            Procedure.ProcedureErrorEvent += new AbstractProcedure.ProcedureErrorHandler(OnProcedureErrorEvent);
            Procedure.ProductLimitShowEvent += new AbstractProcedure.ProductLimitShowHandle(OnProductLimitShowEvent);
            Procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(OnProcedureCompeleteEvent);
            Procedure.RemoveCollectionEvent += new AbstractProcedure.RemoveCollectionHandle(OnRemoveCollection);
            Procedure.RemoveCollectionByDBIDEvent += new AbstractProcedure.RemoveCollectionByDBIDHandle(OnRemoveCollection);
        }

        /// <summary>
        /// 娑堟伅浜嬩欢
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        private void OnProcedureMessageEvent(string messID, params object[] parms)
        {
            // Looks up the resource text for messID and formats it with parms when they are given.
            // For example, a template "{0} of {1}" with parms 3 and 10 becomes "3 of 10". Message
            // is set on whatever thread raises the event.
            this.Message = parms != null ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
        }

        /// <summary>
        /// 閿欒浜嬩欢
        /// </summary>
        /// <param name="messID">娑堟伅ID</param>
        /// <param name="parms">閿欒娑堟伅娉ㄥ叆鐨勫弬鏁?/param>
        private void OnProcedureErrorEvent(string messID, params object[] parms)
        {
            //寮圭獥鐨勫噯澶?
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The whole block runs through Dispatcher.Invoke, which is synchronous, so the
                // thread that raised the error waits until the user closes the message box.
                MessageView mesView = null;
                MessageViewModel msgVM = null;

                mesView = new MessageView();
                string mess = parms != null ? string.Format(LanguageResManager.GetResourceValue(messID), parms) : LanguageResManager.GetResourceValue(messID);
                msgVM = new MessageViewModel(mess);
                // The main window is the default owner; it is replaced by the progress dialog
                // whenever one was passed in, so the message box stays above that dialog.
                mesView.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                mesView.DataContext = msgVM;
                if (ProcedureViewObject != null)
                {
                    mesView.Owner = ProcedureViewObject;
                }
                mesView.ShowDialog();
            }));
        }


        /// <summary>
        /// 产品限制时弹出信息窗口
        /// </summary>
        /// <param name="pod"></param>
        /// <param name="shareDialogName"></param>
        private void OnProductLimitShowEvent(IPod pod, string shareDialogName)
        {
            // Both arguments are ignored; whether a window appears depends only on the program
            // type checked in DialogInformationWindow.
            DialogInformationWindow();
        }


        /// <summary>
        /// 进度完成事件
        /// </summary>
        /// <param name="messID"></param>
        /// <param name="parms"></param>
        /// 
        private void OnProcedureCompeleteEvent(string messID, params object[] parms)
        {
            if (_operation == Operation.Media ||
                _operation == Operation.Filter)
            {
                // The filter list is reloaded only when the job was started from the filter
                // layout.
                if (viewlayout == ViewLayout.Filter && this._mediaListVM != null)
                {
                    this._mediaListVM.LoadFilter();
                }
            }
            // Removing a newly created delegate works because delegate removal matches on target
            // and method, so these lines detach the handlers added in RegistMethod. The two
            // removal events stay subscribed.
            Procedure.ProcedureMessageEvent -= new AbstractProcedure.ProcedureMessageHandler(OnProcedureMessageEvent);
            Procedure.ProcedureErrorEvent -= new AbstractProcedure.ProcedureErrorHandler(OnProcedureErrorEvent);
            Procedure.ProductLimitShowEvent -= new AbstractProcedure.ProductLimitShowHandle(OnProductLimitShowEvent);
            Procedure.ProcedureCompeleteEvent -= new AbstractProcedure.ProcedureCompeleteHandler(OnProcedureCompeleteEvent);
            _timer.Tick += new EventHandler(OnTick);
            // The interval is taken from RefreshTimer at this point. For example, the default 1
            // closes the dialog about one second after completion.
            _timer.Interval = TimeSpan.FromSeconds(RefreshTimer);
            _timer.Start();
            GC.Collect();
        }
        #endregion

        #region 绉佹湁鏂规硶

        private void OnTick(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                // The timer is stopped before closing so that no later tick runs this again. Any
                // exception from Close is swallowed, so the callback never throws.
                _timer.Stop();
                if (ProcedureViewObject != null)
                {
                    try
                    { ProcedureViewObject.Close(); 
                        }
                    catch { }
                }
            }));
        }

        /// <summary>
        /// pro息提醒
        /// </summary>
      
        private void DialogInformationWindow()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // The window is shown for every program type except PortableOEM. It is modal and
                // owned by the main window, and Invoke makes the raising thread wait until it
                // closes.
                SoftwareInfo inst = SoftwareInfo.getInstence();
                if (inst.ProgramBaseInfo.AppType != ProgramType.PortableOEM)//OEM去掉分享，免费版显示
                {
                    InformationWindow infoWindow = new InformationWindow();
                    InformationViewModel infoVM = new InformationViewModel(infoWindow, InformationType.harass);
                    infoWindow.DataContext = infoVM;
                    infoWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                    infoWindow.ShowDialog();//弹出广告信息窗体
                }
            }));
        }

        private void OnRemoveCollection(int TrackId)
        {
            try
            {
                // A media list takes precedence over a playlist. Its lookups and removals all run
                // inside one UI-thread Invoke.
                if (this._mediaListVM != null)
                {
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        // In the filter layout the track is removed through RemoveFiltersDate and
                        // also taken out of AllSelectTracks, so it leaves both lists.
                        if (viewlayout == ViewLayout.Filter && this._mediaListVM.FilterMediaTracks != null)
                        {
                            var result = this._mediaListVM.FilterMediaTracks.Where(a => a.Id == TrackId);
                            if (result != null && result.Any())
                            {
                                TrackViewModel trackzmodel = result.First();
                                this._mediaListVM.RemoveFiltersDate(trackzmodel);
                            }
                        }
                        if (this._mediaListVM.AllSelectTracks != null)
                        {
                            var result = this._mediaListVM.AllSelectTracks.Where(a => a.Id == TrackId);
                            if (result != null)
                            {
                                TrackViewModel trackzmodel = result.First();
                                this._mediaListVM.AllSelectTracks.Remove(trackzmodel);
                            }
                        }
                    }));
                }
                else if (this._playListVM != null)
                {
                    // In the playlist branch the lookup runs on the calling thread; only the
                    // removal and the master sync go through the dispatcher.
                    if (this._playListVM.PlaylistMediaTracks != null)
                    {
                        var result = this._playListVM.PlaylistMediaTracks.Where(a => a.Id == TrackId);
                        if (result != null)
                        {
                            TrackViewModel trackmodel = result.First();
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                this._playListVM.PlaylistMediaTracks.Remove(trackmodel);
                                if (_isPlaylistMaster)
                                {
                                    // _identifyKey selects which device's media lists are searched
                                    // for the same track.
                                    GetMediaViewModel(this._playListVM._identifyKey,trackmodel);
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception)
            {
                //任何时候异常不退出
            }
        }

        /// <summary>
        /// Works like the int overload, but matches tracks on TrackEntity.Track.DBId; it serves
        /// RemoveCollectionByDBIDEvent.
        /// </summary>
        private void OnRemoveCollection(long TrackDBId)
        {
            try
            {
                if (this._mediaListVM != null)
                {                   
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        if (viewlayout == ViewLayout.Filter && this._mediaListVM.FilterMediaTracks != null)
                        {
                            var result = this._mediaListVM.FilterMediaTracks.Where(a => a.TrackEntity.Track.DBId == TrackDBId);
                            if (result != null && result.Any())
                            {
                                TrackViewModel trackzmodel = result.First();
                                this._mediaListVM.RemoveFiltersDate(trackzmodel);
                            }
                        }
                        if (this._mediaListVM.AllSelectTracks != null)
                        {
                            var result = this._mediaListVM.AllSelectTracks.Where(a => a.TrackEntity.Track.DBId == TrackDBId);
                            if (result != null)
                            {
                                TrackViewModel trackzmodel = result.First();
                                this._mediaListVM.AllSelectTracks.Remove(trackzmodel);
                            }
                        }
                    }));
                }
                else if (this._playListVM != null)
                {
                    if (this._playListVM.PlaylistMediaTracks != null)
                    {
                        var result = this._playListVM.PlaylistMediaTracks.Where(a => a.TrackEntity.Track.DBId == TrackDBId);
                        if (result != null)
                        {
                            TrackViewModel trackmodel = result.First();
                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                            {
                                this._playListVM.PlaylistMediaTracks.Remove(trackmodel);
                                if (_isPlaylistMaster)
                                {
                                    GetMediaViewModel(this._playListVM._identifyKey, trackmodel);
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception)
            {
                //任何时候异常不退出
            }
        }

        /// <summary>
        /// Reads the per-device dictionary of view models, keyed by identifyKey, from the
        /// DeviceViewModel singleton. For each MediaListViewModel in it, the first selected track
        /// with the same Id is removed. If the key is missing, the selection is empty or nothing
        /// matches, nothing changes.
        /// </summary>
        private void GetMediaViewModel(string identifyKey, TrackViewModel trackmodel)
        {
            System.Collections.Generic.Dictionary<string, ViewModelBase> currentDeviceVM = null;
            DeviceViewModel deviceVM = DeviceViewModel.getInstence();
            if (deviceVM != null && deviceVM.DictionaryDeviceControl != null
                          && deviceVM.DictionaryDeviceControl.ContainsKey(identifyKey))
            {
                currentDeviceVM = deviceVM.DictionaryDeviceControl[identifyKey];
            }
            if (currentDeviceVM != null)
            {
                foreach (var model in currentDeviceVM)
                {
                    if (model.Value is MediaListViewModel)
                    {
                        MediaListViewModel medialistviewmodle = model.Value as MediaListViewModel;
                      
                        if (medialistviewmodle.AllSelectTracks != null && medialistviewmodle.AllSelectTracks.Count > 0)
                        {
                            var result = medialistviewmodle.AllSelectTracks.Where(a => a.Id == trackmodel.Id);
                            // The Count check makes sure First is called only when a match exists.
                            if (result != null && result.Count() > 0)
                            {
                                medialistviewmodle.AllSelectTracks.Remove(result.First());
                            }

                        }
                    }
                }
            }
        }

        #endregion
    }
}
