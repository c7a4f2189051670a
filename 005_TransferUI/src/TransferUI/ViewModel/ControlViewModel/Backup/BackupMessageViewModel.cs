/*
 * Loads text-message conversations from a selected device backup or iCloud backup and shows them
 * as a contact list plus chat bubbles in WPF. LoadData records the chosen tree node and flags
 * IsRefresh, and then Refresh or MessageWindowLoaded opens a modal progress window. That window's
 * event runs OnRefreshEvent, which resolves database paths, builds a MessageManager and fills
 * ContactList through CreateSMSContactData; a full copy is kept in _smsContactList for search and
 * restore. GetContactMessageData draws one conversation into MsgPanel, while the Create...Control
 * methods set bindable properties instead. Most work runs on worker threads, so every UI change
 * goes through Application.Current.Dispatcher.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CalrivioPodLib.Parsers.Information;
using System.Collections.ObjectModel;
using System.IO;
using CalrivioPodLib;
using BackupAndRestoreCommon;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using System.Windows.Threading;
using TransferUI.Converts.IconConvert;
using TransferUI.Transfer;
using TransferUI.BackupData;

namespace TransferUI.ViewModel.ControlViewModel.Backup
{
    /// <summary>
    /// Overrides LoadData, Refresh, Export, SearchData and HasSelectedItems from
    /// BackupViewModelBase. IsHasData, OnPropertyChanged and IsICloudView are not declared here, so
    /// they come from the base; IsHasData is Visible when there is nothing to show and Collapsed
    /// otherwise.
    /// </summary>
    public class BackupMessageViewModel : BackupViewModelBase
    {
        /// <summary>
        /// Full path of the message database, set by GetDataBaseFromBackup. For an iCloud node, the
        /// value "-1" makes that method show a message window instead of loading anything.
        /// </summary>
        private string _smsPath = "";
        /// <summary>
        /// Contacts database path. It is set only when the message database file exists, and it is
        /// passed with _smsPath to the MessageManager constructor.
        /// </summary>
        private string _contactPath = "";
        /// <summary>
        /// Last text passed to SearchData. An empty value means "show the full cached list again"
        /// in both IsCheckSearch and OnSerarchMessage.
        /// </summary>
        private string _searchString = "";

        /// <summary>
        /// Unfiltered contacts from the last successful load. ContactList may show a filtered
        /// subset, and this list is what searches filter and what RestoreDataContent refills from.
        /// Both lists hold the same SMSContactViewModel objects, so selection flags are shared
        /// between them.
        /// </summary>
        List<SMSContactViewModel> _smsContactList = new List<SMSContactViewModel>();
        /// <summary>
        /// Tree node whose backup is currently loaded. LoadData compares new nodes against it by
        /// reference to decide whether cached data can be reused.
        /// </summary>
        private TreeViewItemModel currentModel;
        /// <summary>
        /// Modal progress window used for a non-iCloud refresh and for searches. OnRefreshEvent
        /// closes it, unhooks it and sets it to null; messageManager_ExtractMessageDataEvent writes
        /// progress tips into it while it is set.
        /// </summary>
        private LoadingWindow _loadingWindow = null;
        /// <summary>
        /// Progress window used instead of _loadingWindow when IsICloudView is true. OnRefreshEvent
        /// closes and clears it the same way.
        /// </summary>
        private ICloudDownLoadWindow _iCloudDownloadWin = null;
        /// <summary>
        /// Sms Data Manager
        /// </summary>
        private MessageManager _messageManager;
        /// <summary>
        /// SmsContacts loaded complete
        /// </summary>
        public delegate void LoadedCompleteHanderl();
        /// <summary>
        /// Raised after OnRefreshEvent finishes (whether or not data loaded), after
        /// RestoreDataContent refills the list, and after a non-empty search. It can be raised on a
        /// worker thread, so handlers that touch UI must marshal to the dispatcher themselves.
        /// </summary>
        public event LoadedCompleteHanderl LoadedCompleteEvent;
        /// <summary>
        /// True only while the OnRefreshEvent worker thread is running its body.
        /// </summary>
        public bool IsLoaded = false;
        /// <summary>
        /// Set by LoadData for a new node or a forced reload, and by Refresh. MessageWindowLoaded
        /// reloads only when it is true, and it is passed to GetDeviceMessageInfo. This class only
        /// ever sets it to true.
        /// </summary>
        public bool IsRefresh = false;

        #region Properties

        private string _statisticalText = "";
        /// <summary>
        /// Statistical Text
        ///  3 Contacts, 8 Messages
        /// </summary>
        public string StatisticalText
        {
            set
            {
                _statisticalText = value;
                OnPropertyChanged("StatisticalText");
            }
            get { return _statisticalText; }
        }

        private string _itemName = "";
        /// <summary>
        /// Item Name
        /// </summary>
        public string ItemName
        {
            set
            {
                _itemName = value;
                OnPropertyChanged("ItemName");
            }
            get { return _itemName; }
        }
        /// <summary>
        /// Unlike most properties here, the setter raises no PropertyChanged, so a binding sees
        /// only the value present when it first reads.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage _defaultImage = null;
        /// <summary>
        /// Default image
        /// </summary>
        public BitmapImage DefaultImage
        {
            set
            {
                _defaultImage = value;
            }
            get
            { return _defaultImage; }
        }
        /// <summary>
        /// Tail graphic under incoming (left) bubbles in CreateMsgTextElement. It is loaded from a
        /// relative resource URI when the view model is built.
        /// </summary>
        private BitmapImage _leftImage = new BitmapImage(new Uri("/Resources/Image/Message/mu_left.png", UriKind.Relative));
        /// <summary>
        /// Left Image;
        /// </summary>
        public BitmapImage LeftImage
        {
            get { return _leftImage; }
            set { _leftImage = value; }
        }
        /// <summary>
        /// Tail graphic for outgoing (right) bubbles when isiMessage is true; it is paired with the
        /// #1bb0f4 background.
        /// </summary>
        private BitmapImage _msgrightImage = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
        /// <summary>
        /// Right Image
        /// </summary>
        public BitmapImage MsgrightImage
        {
            get { return _msgrightImage; }
            set { _msgrightImage = value; }
        }
        /// <summary>
        /// Tail graphic for outgoing (right) bubbles when isiMessage is false; it is paired with
        /// the #5bda2c background.
        /// </summary>
        private BitmapImage _imsgrightImage = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
        /// <summary>
        /// Right Image
        /// </summary>
        public BitmapImage ImsgrightImage
        {
            get { return _imsgrightImage; }
            set { _imsgrightImage = value; }
        }
        /// <summary>
        /// Bound contact list. The setter raises no change notification, so the code always clears
        /// and refills this same instance on the dispatcher rather than replacing it.
        /// </summary>
        private ObservableCollection<SMSContactViewModel> _contactList = new ObservableCollection<SMSContactViewModel>(); 
        public ObservableCollection<SMSContactViewModel> ContactList
        {
            get { return _contactList; }
            set { _contactList = value; }
        }
        
        private ObservableCollection<MessageViewModel> _messagesCollection = new ObservableCollection<MessageViewModel>();
        public ObservableCollection<MessageViewModel> MessagesCollection
        {
            get { return _messagesCollection; }
            set
            {
                _messagesCollection = value;
                OnPropertyChanged("MessagesCollection");
            }
        }

        /// <summary>
        /// Panel supplied by the view that receives the conversation elements.
        /// GetContactMessageData does nothing while it is null, and each Create...Element method
        /// appends to its Children on the UI thread.
        /// </summary>
        public VirtualizingStackPanel MsgPanel;

        /// <summary>
        /// Borders supplied by the view. ConvertUIMsgBorderToImage renders TempLBorder when isRead
        /// is true and TempRBorder otherwise, so both must be set and laid out before that call.
        /// </summary>
        public Border TempLBorder;
        public Border TempRBorder;
       
        #endregion

        #region Methods

        /// <summary>
        /// Does not load anything itself. It either reuses the cached list or records the node and
        /// sets IsRefresh, so the next MessageWindowLoaded or Refresh opens the loading window. A
        /// null model is ignored and leaves the current state untouched.
        /// </summary>
        public override void LoadData(TreeViewItemModel model,bool refresh)
        {
            if (model == null)
            {
                return;
            }
           
            // The cache is reused only for the same node object when no refresh was requested. Any
            // other node, or refresh == true, falls through to mark a reload.
            if (currentModel != null && model == currentModel && !refresh)
            {
                // An encrypted backup that has not been decrypted yet is not served from cache, so
                // it goes through the reload path once decryption can happen.
                if(!currentModel.Parent.IsEncrypted || currentModel.Parent.HasDecripted)
                {
                    RestoreDataContent();
                    return;
                }
            }
            // The node is stored before IsRefresh is set. OnRefreshEvent later reads currentModel
            // on its worker thread to find the backup to load.
            currentModel = model; 
            IsRefresh = true;
        }

        /// <summary>
        /// Puts the full cached list back on screen after a search. It sets IsHasData from the
        /// cache, then refills ContactList only when the counts differ. Example: with 10 cached and
        /// 3 shown, it clears selections, refills all 10 and raises LoadedCompleteEvent. With 10
        /// cached and 10 shown, nothing is refilled and no event fires.
        /// </summary>
        private void RestoreDataContent()
        {
            if (_smsContactList != null)
            {
                if (_smsContactList.Count == 0)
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
            // An empty cache never triggers a refill, so ContactList keeps whatever it holds,
            // which is empty when called from OnSerarchMessage.
            if (_smsContactList.Count > 0 && _smsContactList.Count != ContactList.Count)
            {
                // Selections are cleared before the refill, so contacts selected while filtered do
                // not stay silently selected for Export.
                CleanSelectItems();
                // Invoke is synchronous, so the list is complete before LoadedCompleteEvent fires.
                // This method can run on the search worker thread, and the bound
                // ObservableCollection may only change on the UI thread.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ContactList.Clear();
                    foreach (var item in _smsContactList)
                    {
                        ContactList.Add(item);
                    }
                }));
                if (LoadedCompleteEvent != null)
                {
                    LoadedCompleteEvent();
                }
            }
        }

        /// <summary>
        /// Forces a full reload of currentModel by flagging IsRefresh and showing the progress
        /// window right away.
        /// </summary>
        public override void Refresh()
        {
            IsRefresh = true;
            OpenLoadingWindow();
        }

        /// <summary>
        /// Called when the message view appears. It opens the loading window only if a reload is
        /// pending; otherwise the list already placed by RestoreDataContent stays as it is.
        /// </summary>
        public void MessageWindowLoaded() {
            if (IsRefresh)
            {
                OpenLoadingWindow();
            }
        }

        /// <summary>
        /// Open refresh message progress window and start refresh and extract data
        /// </summary>
        public void OpenLoadingWindow()
        {
            Thread th = new Thread(new ThreadStart(delegate 
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // iCloud views get ICloudDownLoadWindow with a localized title; other views
                    // get LoadingWindow in refresh mode. Both end up calling OnRefreshEvent.
                    if (IsICloudView)
                    {
                        _iCloudDownloadWin = new ICloudDownLoadWindow(LanguageResManager.GetResourceValue("Common_id_5"));
                        MainWindowViewModel mainvm = MainViewManager.getInstence().MainWindowVM;
                        // The device serial number goes into Tag only when the main view model,
                        // current device and its iPod object are all present; otherwise Tag stays
                        // unset.
                        if (mainvm != null && mainvm.CurrDeviceVM != null && mainvm.CurrDeviceVM.iPod != null)
                        {
                            _iCloudDownloadWin.Tag = mainvm.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                      
                        // The window is owned by the main window and centred on it, so it stays
                        // above the main window as a modal dialog.
                        _iCloudDownloadWin.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _iCloudDownloadWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        // The handler is attached before ShowDialog, which does not return until
                        // the window closes, so any event the window raises while open reaches
                        // OnRefreshEvent.
                        _iCloudDownloadWin.DownloadingEvent += new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        _iCloudDownloadWin.ShowDialog();
                    }
                    else
                    {
                        _loadingWindow = new LoadingWindow(TipsType.Refresh);
                        MainWindowViewModel mainvm = MainViewManager.getInstence().MainWindowVM;
                        if (mainvm != null && mainvm.CurrDeviceVM != null && mainvm.CurrDeviceVM.iPod != null)
                        {
                            _loadingWindow.Tag = mainvm.CurrDeviceVM.iPod.DeviceInfo.SerialNumber;
                        }
                        _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                        _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        // Same wiring as the iCloud branch: LoadDataEvent starts OnRefreshEvent,
                        // and OnRefreshEvent detaches it again before closing the window.
                        _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.ShowDialog();
                    }
                }));
            }));
            th.Start();
        }

        /// <summary>
        /// Event of refresh
        /// </summary>
        private void OnRefreshEvent()
        {
            Thread t1 = new Thread(new ThreadStart(delegate
            {
                IsLoaded = true;
                //Get database from device backup
                if (currentModel != null && GetDataBaseFromBackup(currentModel))
                {
                    // Local backups pass the backup folder path; iCloud backups pass a true flag
                    // and the node's iOS version instead.
                    if (!currentModel.IsiCloud)
                        _messageManager = new MessageManager(_smsPath, _contactPath,currentModel.BackupFolderPath);
                    else
                        _messageManager = new MessageManager(_smsPath, _contactPath, true, currentModel.IosVersion);
                    // Progress messages from the manager are turned into localized text and shown
                    // in the loading window while GetDeviceMessageInfo runs.
                    _messageManager.ExtractMessageDataEvent += new MessageManager.ExtractMessageDataHandler(messageManager_ExtractMessageDataEvent);
                    // Starts as -1, so an exception leaves a non-zero status and the list-building
                    // step is skipped.
                    int rStatue = -1;
                    try
                    {
                        // IsRefresh is passed through to the manager. An exception is logged and
                        // treated like any other failed status.
                        rStatue = _messageManager.GetDeviceMessageInfo(IsRefresh);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.WriteInfo("get device message info ex:" + ex.Message);
                        rStatue = -1;
                    }
                    // Only status 0 counts as success. Any other value leaves ContactList and the
                    // cache as they were before this load.
                    if (rStatue == 0)
                    {
                        // IsHasData is set before the list is built: Visible for a null or empty
                        // result, Collapsed otherwise.
                        var SMSChatList = _messageManager.SMSContactList;
                        if (SMSChatList != null)
                        {
                            if (SMSChatList.Count == 0)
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
                        // For a null or empty result CreateSMSContactData changes nothing, so the
                        // empty-state view shows while ContactList keeps its earlier items.
                        CreateSMSContactData(SMSChatList);
                        System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // Removal with a fresh delegate works because delegate equality
                            // compares target and method, so the earlier subscription is matched
                            // and removed.
                            _messageManager.ExtractMessageDataEvent -= new MessageManager.ExtractMessageDataHandler(messageManager_ExtractMessageDataEvent);
                        }));
                    }
                }
                // Raised even when loading failed, so listeners can always stop waiting.
                if (LoadedCompleteEvent != null)
                {
                    LoadedCompleteEvent();
                }
                // The window belongs to the UI thread, so it is unhooked, closed and nulled there.
                // Nulling it stops later progress tips from reaching a closed window.
                if (_loadingWindow != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        _loadingWindow.LoadDataEvent -= new LoadingWindow.LoadDataHandler(OnRefreshEvent);
                        _loadingWindow.Close();
                        _loadingWindow = null;
                    }));
                }
                // The iCloud window is cleaned up the same way; at most one of the two windows is
                // normally open.
                if (_iCloudDownloadWin != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        _iCloudDownloadWin.DownloadingEvent -= new ICloudDownLoadWindow.DownloadingDataHandler(OnRefreshEvent);
                        _iCloudDownloadWin.Close();
                        _iCloudDownloadWin = null;
                    }));
                }
                IsLoaded = false;
            }));
            // Naming the thread makes this load easy to pick out in a debugger thread list.
            t1.Name = "Load_SMS_Thread";
            t1.Start();
        }
        /// <summary>
        /// Get database from device backup
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private bool GetDataBaseFromBackup(TreeViewItemModel model)
        {
            ManifestDataManage dataManager = new ManifestDataManage(currentModel, true);
            // The message database is looked up by the node's iOS version, while the contacts
            // database below is looked up by a BackupDisplayNode value.
            _smsPath = dataManager.GetDatabasePathByNode(currentModel.IosVersion);
            if (!string.IsNullOrEmpty(_smsPath) && System.IO.File.Exists(_smsPath))
            {
                _contactPath = dataManager.GetDatabasePathByNode(BackupDisplayNode.Contacts);
                return true;
            }
            else if (currentModel.IsiCloud && !string.IsNullOrEmpty(_smsPath) && _smsPath == "-1")
            {
                // The notice opens on its own thread, so this method returns false and the load
                // thread goes on to clean up without waiting for it.
                Thread thred = new Thread(new ThreadStart(delegate
                {
                    ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("iCloud_id_12"));
                }));
                thred.Start();
            }
            return false;
        }

        /// <summary>
        /// Turns a resource ID plus arguments into localized text on the UI thread and shows it as
        /// the loading window's tip. The iCloud path opens ICloudDownLoadWindow instead, so it gets
        /// no tips from here.
        /// </summary>
        private void messageManager_ExtractMessageDataEvent(string messID, params object[] parms)
        {
            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                string message = TransferHelper.GetResourceMessage(messID, parms);
                if (_loadingWindow != null)
                {
                    _loadingWindow.SetLoadingTips(message);
                }
            }));
        }

        /// <summary>
        /// For a non-empty list, clears ContactList and adds one SMSContactViewModel per chat, each
        /// on its own dispatcher call, so the list fills progressively. Each view model gets a date
        /// text, avatar and last-message preview. At the end the cache is rebuilt from ContactList.
        /// A null or empty list changes neither the display nor the cache.
        /// </summary>
        public void CreateSMSContactData(List<SMSChatModel> SMSChatList)
        {
            DateTime lastDate;
            if (SMSChatList != null && SMSChatList.Count > 0)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>                
                {
                    ContactList.Clear();
                }));
                foreach (var item in SMSChatList)
                {
                    SMSContactViewModel smsContactVM = new SMSContactViewModel(item);
                    // The Now default is always replaced, because both branches below assign
                    // lastDate from the contact's Date.
                    lastDate = DateTime.Now;
                    // IsNewDate picks the 2001-based conversion helper; otherwise the 1970-based
                    // one is used.
                    if (!smsContactVM.IsNewDate)
                    {
                        lastDate = ToolsHelperView.GetDateTimeFromTimeStamp1970(smsContactVM.Date);
                    }
                    else
                    {
                        lastDate = ToolsHelperView.GetDateTimeFromTimeStamp2001(smsContactVM.Date);
                    }
                    smsContactVM.DateText = ToolsHelperView.ConvertDateTimeToDateText(lastDate);
                    smsContactVM.DateText = ToolsHelperView.ConvertDateTimeToDateText(lastDate);
                    if (item.ImageBytes != null)
                    {
                        smsContactVM.ContactImageData = item.ImageBytes;
                    }
                    // Messages are fetched on the worker thread, outside the dispatcher, so a long
                    // conversation does not freeze the UI; only the last one is used for the
                    // preview.
                    List<MessageModel> messages = smsContactVM.GetMessages(smsContactVM.IsNewDate);
                    // The avatar is built after ContactImageData is set above, because
                    // GetMessageContactImage chooses between that data and the default picture.
                    GetMessageContactImage(item, smsContactVM);
                     System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>                
                     {
                         if (messages != null && messages.Count > 0)
                         {
                             // Line breaks are dropped without a space. For example, "Hi\r\nthere"
                             // becomes "Hi\rthere" after the first Replace and "Hithere" after the
                             // second.
                             string msgText = messages[messages.Count - 1].MsgText.Replace("\n", "");
                             smsContactVM.LastestTextMessage = msgText.Replace("\r", "");
                         }
                         ContactList.Add(smsContactVM);
                     }));
                }
                // The cache is copied from ContactList on the UI thread, so it holds exactly the
                // objects now displayed. Search and restore depend on this shared identity.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    _smsContactList.Clear();
                    if (ContactList.Count > 0)
                    {
                        _smsContactList.AddRange(ContactList.ToList());
                    }
                }));
            }
        }

        /// <summary>
        /// Get contact image
        /// </summary>
        /// <param name="item"></param>
        /// <param name="smsContactVM"></param>
        private void GetMessageContactImage(SMSChatModel item, SMSContactViewModel smsContactVM)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (smsContactVM.ContactImageData != null)
                    {
                        smsContactVM.ContacctImage = ImageHelper.ConvertBytesToBitmapSource(smsContactVM.ContactImageData);
                    }
                    else
                    {
                        smsContactVM.ContacctImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                    }
                }));
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("get message contact image ex:" + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Draws one conversation into MsgPanel on a worker thread and returns at once. It clears
        /// the panel, adds a service header, then adds, for each message, an optional date line,
        /// its attachments and its text bubbles. The service name picks the iMessage or text
        /// styling for the whole conversation.
        /// </summary>
        public void GetContactMessageData(SMSContactViewModel contactItem)
        {
            if (MsgPanel == null)
            {
                return;
            }
            if (contactItem == null)
            {
                return;
            }
            
            Thread th = new Thread(new ThreadStart(delegate 
            {
                bool selected = false;
                // The check is case-insensitive on the first letter. "iMessage" lowercases to
                // "imessage" and sets selected, "SMS" does not, and a null or empty name becomes
                // "" and counts as a text message.
                string _smsSerName = !string.IsNullOrEmpty(contactItem.ServiceName) ? contactItem.ServiceName.ToLower() : "";
                if (_smsSerName.StartsWith("i"))
                {
                    selected = true;
                }
                // Messages are read off the UI thread; only element creation is marshalled.
                List<MessageModel> messages = contactItem.GetMessages(contactItem.IsNewDate);
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // The previous conversation is removed before anything new is added. A contact
                    // with no messages leaves the panel empty, without even the header.
                    if (MsgPanel != null && MsgPanel.Children.Count > 0)
                    {
                        MsgPanel.Children.Clear();
                    }
                }));
                if (messages != null && messages.Count > 0)
                {
                    // One header per conversation, saying either the iMessage label or the
                    // text-message label.
                    CreateMessageTypeElement(selected);
                    foreach (var item in messages)
                    {
                        // Attachments are built inside the Invoke because GetMessageAttachment
                        // creates bitmaps. They are read after it returns, which is safe because
                        // Invoke waits for the delegate to finish.
                        List<AttachmentViewModel> Attachments = null;
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // GroupMsgDate is nullable; a value adds a centred black time line
                            // above the message.
                            if (item.GroupMsgDate != null)
                            {
                                DateTime date = (DateTime)item.GroupMsgDate;
                                TextBlock timeText = new TextBlock();
                                timeText.Foreground = new SolidColorBrush(Colors.Black);
                                timeText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                                timeText.Text = ToolsHelperView.ConvertDateTimeToDateDetailedText(date);
                                timeText.Margin = new System.Windows.Thickness(0, 5, 0, 5);
                                MsgPanel.Children.Add(timeText);
                            }
                            if (item.IsAttachments)
                            {
                                Attachments = GetMessageAttachment(item.AttachmentList, item.IsRead);
                            }
                        }));
                        // Non-text-media messages show only their attachments, and their text is
                        // not drawn.
                        if (item.IsTextMedia == false)
                        {
                            if (Attachments != null && Attachments.Count > 0)
                            {
                                foreach (var att in Attachments)
                                {
                                    CreateAttachemntElement(att, selected, item.IsRead, contactItem.ContacctImage);
                                }
                            }
                        }
                        else
                        {
                            // IsRead decides the side: true draws on the left. Sent messages are
                            // forced to the right here, but the attachment calls below pass
                            // item.IsRead unchanged.
                            bool IsRead = item.IsRead;
                            if (item.IsSent) {
                                IsRead = false;
                            }
                            // The text is split on a placeholder character, and attachments are
                            // drawn between the segments in order. Example with one attachment and
                            // "A￼B": the segments are "A" and "B"; "A" is drawn, then
                            // Attachments[0], then "B", with no attachment after it because the
                            // text does not end with the placeholder.
                            if (item.MsgText.Contains("￼"))
                            {
                                string[] texts = item.MsgText.Split('￼');
                                if (texts != null && texts.Count() > 0)
                                {
                                    // index only advances while attachments exist, so it always
                                    // equals i. Segments past the last attachment get text only.
                                    int index = 0;
                                    for (int i = 0; i < texts.Length; i++)
                                    {
                                        CreateMsgTextElement(texts[i], selected,IsRead,contactItem.ContacctImage);
                                        if (Attachments != null && Attachments.Count > 0)
                                        {
                                            if (i == texts.Length - 1)
                                            {
                                                // 65532 is the numeric code of the same character
                                                // used in Split. When the text ends with it, the
                                                // final segment is empty and the last attachment is
                                                // drawn after it.
                                                if (item.MsgText[item.MsgText.Length - 1] == 65532)
                                                {
                                                    CreateAttachemntElement(Attachments.Last(), selected, item.IsRead, contactItem.ContacctImage);
                                                }
                                            }
                                            else if (index < Attachments.Count)
                                            {
                                                CreateAttachemntElement(Attachments[index], selected, item.IsRead, contactItem.ContacctImage);
                                            }
                                            index++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                CreateMsgTextElement(item.MsgText, selected, IsRead,contactItem.ContacctImage);
                            }
                        }
                    }
                }
            }));
            th.Start();
        }

        /// <summary>
        /// Builds one text bubble and appends it to MsgPanel on the UI thread. An outer Border sets
        /// the side; inside it, a horizontal panel holds an optional avatar and a vertical panel
        /// containing the rounded text border (at most 300 wide) and a 12x12 tail image. isRead
        /// picks a left grey bubble; otherwise a right coloured bubble is drawn.
        /// </summary>
        private void CreateMsgTextElement(string msgData, bool isiMessage,bool isRead,BitmapSource headerImage)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    Border borderSms = new Border();
                    StackPanel panel1 = new StackPanel();
                    panel1.Orientation = Orientation.Horizontal;
                    StackPanel panel2 = new StackPanel();
                    Border border = new Border();
                    border.CornerRadius = new System.Windows.CornerRadius(10);
                    border.MaxWidth = 300;
                    border.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    TextBlock textMsg = new TextBlock();
                    textMsg.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    textMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    textMsg.Margin = new System.Windows.Thickness(20, 10, 20, 5);
                    textMsg.TextWrapping = TextWrapping.Wrap;
                    textMsg.LineHeight = 20;
                    textMsg.Text = msgData;
                    border.Child = textMsg;
                    Image leftImage = new Image();
                    leftImage.VerticalAlignment = VerticalAlignment.Bottom;
                    leftImage.Width = 12;
                    leftImage.Height = 12;
                    if (isRead)
                    {
                        borderSms.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        leftImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        leftImage.Source = LeftImage;
                        // The negative margins shift the tail 7 left and 10 up so it overlaps the
                        // bubble's lower corner; the right-side branch mirrors this with -7 on the
                        // right.
                        leftImage.Margin = new Thickness(-7, -10, 0, 0);
                        border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#e6e6e6"));
                        textMsg.Foreground = new SolidColorBrush(Colors.Black);
                        borderSms.Margin = new Thickness(30, 10, 0, 10);
                        if (headerImage != null)
                        {
                            Image headerImg = new Image();
                            headerImg.Source = headerImage;
                            headerImg.Height = 48;
                            headerImg.Width = 48;
                            // A circle centred at (24,24) with radius 24 exactly fits the 48x48
                            // image, so the clip turns the avatar into a round picture.
                            EllipseGeometry Egeomtry = new EllipseGeometry();
                            Egeomtry.Center = new Point(24, 24);
                            Egeomtry.RadiusX = 24;
                            Egeomtry.RadiusY = 24;
                            headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                            headerImg.Margin = new Thickness(0, 0, 10, 0);
                            headerImg.Clip = Egeomtry;
                            panel1.Children.Add(headerImg);
                        }
                    }
                    else
                    {
                        leftImage.Margin = new Thickness(0, -10, -7, 0);
                        borderSms.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        leftImage.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        // On the right side, isiMessage picks the blue background with
                        // MsgrightImage; otherwise the green background with ImsgrightImage is
                        // used. The text turns white either way.
                        if (isiMessage)
                        {
                            leftImage.Source = MsgrightImage;
                            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1bb0f4"));
                        }
                        else
                        {
                            leftImage.Source = ImsgrightImage;
                            border.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#5bda2c"));
                        }
                        textMsg.Foreground = new SolidColorBrush(Colors.White);
                        borderSms.Margin = new Thickness(0, 10, 30, 10);
                    }
                    panel2.VerticalAlignment = VerticalAlignment.Bottom;
                    panel2.Children.Add(border);
                    panel2.Children.Add(leftImage);
                    panel1.Children.Add(panel2);
                    // The right-side avatar is added after the bubble panel, so it appears to the
                    // right. The contact image only decides whether it is shown; the picture
                    // itself is always the packaged default.
                    if (!isRead)
                    {
                        if (headerImage != null)
                        {
                            Image headerImg = new Image();
                            headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/message_default_image_win.png", UriKind.Relative));
                            headerImg.Height = 48;
                            headerImg.Width = 48;
                            EllipseGeometry Egeomtry = new EllipseGeometry();
                            Egeomtry.Center = new Point(24, 24);
                            Egeomtry.RadiusX = 24;
                            Egeomtry.RadiusY = 24;
                            headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                            headerImg.Margin = new Thickness(10, 0, 0, 0);
                            headerImg.Clip = Egeomtry;
                            panel1.Children.Add(headerImg);
                        }
                    }
                    borderSms.Child = panel1;
                    MsgPanel.Children.Add(borderSms);
                }));
        }

        /// <summary>
        /// Adds a centred header such as "&lt; label &gt;", using the localized iMessage or
        /// text-message label. The string is built on the calling thread, and only the TextBlock is
        /// created on the dispatcher.
        /// </summary>
        private void CreateMessageTypeElement(bool isiMessage)
        {
            string serviceName = "";
            if (isiMessage)
            {
                serviceName = "< " + LanguageResManager.GetResourceValue("Message_iMessage") + " >";
            }
            else
            {
                serviceName = "< " + LanguageResManager.GetResourceValue("Message_TextMessage") + " >";
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    TextBlock newText = new TextBlock();
                    newText.Text = serviceName;
                    newText.Foreground = new SolidColorBrush(Colors.Black);
                    newText.Margin = new System.Windows.Thickness(0, 10, 0, 10);
                    newText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    MsgPanel.Children.Add(newText);
                }));
        }

        /// <summary>
        /// Appends one attachment to MsgPanel. Items with no AttachmentSource, meaning no image or
        /// icon could be loaded, are skipped. Audio and Size types are drawn as an image at most
        /// 186 wide next to an avatar; every other type becomes a file card. Side and margin come
        /// from the values GetMessageAttachment stored on the item.
        /// </summary>
        private void CreateAttachemntElement(AttachmentViewModel attachItem, bool isiMessage, bool isRead, BitmapSource headerBitmap)
        {
            if (attachItem.AttachmentSource == null)
            {
                return;
            }
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (attachItem.AttType != AttachmentType.Audio && attachItem.AttType != AttachmentType.Size)
                    {
                        CreateAttachementFileElemnet(attachItem, isiMessage);
                        // This return ends only the dispatcher delegate; the file card has already
                        // been added by CreateAttachementFileElemnet.
                        return;
                    }

                    Border border = new Border();
                    StackPanel stackpanel = new StackPanel();
                    stackpanel.Orientation = Orientation.Horizontal;
                    border.Tag = attachItem.FilePath;
                    border.Margin = attachItem.ImageMargin;
                    border.HorizontalAlignment = attachItem.HorizontalImage;
                    Image image = new Image();
                    image.Source = attachItem.AttachmentSource;
                    image.MaxWidth = 186;
                    Image headerImg = new Image();
                    headerImg.Height = 48;
                    headerImg.Width = 48;
                    EllipseGeometry Egeomtry = new EllipseGeometry();
                    Egeomtry.Center = new Point(24, 24);
                    Egeomtry.RadiusX = 24;
                    Egeomtry.RadiusY = 24;
                    headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                    // Received items place the avatar (the contact's or the default) before the
                    // image; sent items place the default avatar after it.
                    if (isRead)
                    {
                        if (headerBitmap != null)
                        {
                            headerImg.Source = headerBitmap;
                        }
                        else
                        {
                            headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/message_default_image_win.png", UriKind.Relative));
                        }
                        headerImg.Margin = new Thickness(0, 0, 10, 0);
                        stackpanel.Children.Add(headerImg);
                        stackpanel.Children.Add(image);
                        
                    }
                    else
                    {
                        headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/message_default_image_win.png", UriKind.Relative));
                        headerImg.Margin = new Thickness(10, 0, 0, 0);
                        stackpanel.Children.Add(image);
                        stackpanel.Children.Add(headerImg);
                    }
                    border.Child = stackpanel;
                    MsgPanel.Children.Add(border);
                }));
        }

        /// <summary>
        /// Does no dispatching of its own, so it must run on the UI thread; CreateAttachemntElement
        /// calls it from inside its Invoke. It builds a card with a thin grey border, a 32-high
        /// icon and the file name, trimmed with an ellipsis and shown in full in the tooltip. The
        /// side follows attachItem.HorizontalImage.
        /// </summary>
        private void CreateAttachementFileElemnet(AttachmentViewModel attachItem, bool isiMessage)
        {
            Border border = new Border();
            border.CornerRadius = new System.Windows.CornerRadius(10);
            border.BorderThickness = new System.Windows.Thickness(1);
            border.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 196, 196, 196));
            StackPanel stackpanel = new StackPanel();
            stackpanel.Margin = new System.Windows.Thickness(10);
            Image image = new Image();
            image.Margin = new System.Windows.Thickness(5);
            image.Height = 32;
            image.Height = 32;
            image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            image.Source = attachItem.AttachmentSource;
            // Nearest-neighbour scaling keeps small icon bitmaps crisp instead of blurring them
            // when resized.
            System.Windows.Media.RenderOptions.SetBitmapScalingMode(image, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
            stackpanel.Children.Add(image);

            TextBlock textblock = new TextBlock();
            textblock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textblock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            textblock.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            textblock.ToolTip = attachItem.FileName;
            textblock.Margin = new System.Windows.Thickness(5);
            textblock.Text = attachItem.FileName;
            stackpanel.Children.Add(textblock);

            border.Child = stackpanel;

            if (attachItem.HorizontalImage == System.Windows.HorizontalAlignment.Left)
            {
                border.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                textblock.Foreground = new SolidColorBrush(Colors.Black);
                border.Margin = new Thickness(30, 10, 0, 10);
            }
            else
            {
                border.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                textblock.Foreground = new SolidColorBrush(Colors.Black);
                border.Margin = new Thickness(0, 10, 30, 10);
            }

            MsgPanel.Children.Add(border);
        }

        /// <summary>
        /// Returns null for a null or empty input, otherwise a list that may be empty. For each
        /// attachment it prefers a preview detail, then the first image file, and loads that image
        /// from disk; without either, file attachments use their first detail and a shell icon.
        /// Attachments that match none of these are skipped. isRead sets the side.
        /// </summary>
        public List<AttachmentViewModel> GetMessageAttachment(List<AttachmentModel> attachmentList, bool isRead)
        {
            if (attachmentList == null || attachmentList.Count == 0) { return null; }
            List<AttachmentViewModel> result = new List<AttachmentViewModel>();
            foreach (var item in attachmentList)
            {
                // Attachments with no detail entries are skipped entirely, including file
                // attachments.
                if (item.AttachDetailList == null || item.AttachDetailList.Count == 0) { continue; }
                //attachment First image
                AttachDetailModel fimage = item.AttachDetailList.Find(a => a.IsPerviewImage);
                if (fimage == null)
                {
                    var images = item.AttachDetailList.FindAll(a => a.IsImageFile);
                    if (images != null && images.Count > 0)
                    {
                        fimage = images.First();
                    }
                }
                if (fimage != null)
                {
                    AttachmentViewModel att = new AttachmentViewModel();

                    att.AttType = item.AttachmentType;
                    att.FileName = fimage.FileName;
                    att.Duration = fimage.Duration;
                    att.FilePath = fimage.AttachFilePath;
                    if (isRead)
                    {
                        // Received items sit on the left with a 30 left margin; sent items sit on
                        // the right with a 30 right margin. These match the margins used for text
                        // bubbles.
                        att.ImageMargin = new Thickness(30, 10, 0, 10);
                        att.HorizontalImage = System.Windows.HorizontalAlignment.Left;
                    }
                    else
                    {
                        att.ImageMargin = new Thickness(0, 10, 30, 10);
                        att.HorizontalImage = System.Windows.HorizontalAlignment.Right;
                    }
                    // A failed read leaves AttachmentSource null. The item is still added, but
                    // CreateAttachemntElement will skip drawing it.
                    var imageSource = ReadAttachmentImage(fimage.AttachFilePath);
                    if (imageSource != null)
                    {
                        att.AttachmentSource = imageSource;
                    }
                    result.Add(att);
                }
                else if (item.IsFile)
                {
                    if(fimage == null){
                        fimage = item.AttachDetailList[0];
                    }
                    if(fimage != null)
                    {                        
                        AttachmentViewModel att = new AttachmentViewModel();
                        att.AttType = item.AttachmentType;
                        att.IsFile = item.IsFile;
                        att.FileName = fimage.FileName;
                        att.Duration = fimage.Duration;
                        att.FilePath = fimage.AttachFilePath;
                        if(isRead){
                            att.ImageMargin = new Thickness(30, 10, 0, 10);
                            att.HorizontalImage = System.Windows.HorizontalAlignment.Left;
                        }else{
                            att.ImageMargin = new Thickness(0, 10, 30, 10);
                            att.HorizontalImage = System.Windows.HorizontalAlignment.Right;
                        }
                        // The icon comes from the file at att.FilePath. When no icon is returned,
                        // AttachmentSource stays null and the card is not drawn.
                        var fileIamge = IconExtractor.GetIcon(att.FilePath, false,false);
                        if(fileIamge != null){
                            att.AttachmentSource = fileIamge;
                        }
                        result.Add(att);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null for an empty path, a missing file or any read or decode error. Otherwise it
        /// reads the whole file into one byte array sized to the file length and decodes it with
        /// ImageHelper.
        /// </summary>
        private BitmapSource ReadAttachmentImage(string filePath)
        {
            BitmapSource image = null;
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }
            if (File.Exists(filePath))
            {
                try
                {
                    FileStream sourceStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    byte[] image1 = new byte[sourceStream.Length];
                    sourceStream.Read(image1, 0, (int)image1.Length);
                    sourceStream.Close();
                    if (image1 != null)
                    {
                        image = ImageHelper.ConvertBytesToBitmapSource(image1);
                    }
                }
                catch (Exception)
                {
                    image = null;
                }
            }
            return image;
        }

        /// <summary>
        /// Reports how the loaded messages were read: ReadType is "Backup" when IsBackupSms is true
        /// and "FileRelay" otherwise, along with the IsToday flag and SmsDateTime. It needs
        /// _messageManager, which is only created in OnRefreshEvent, so call it only after a load.
        /// </summary>
        public Dictionary<string, object> ReadBackupMessage()
        {
            Dictionary<string, object> paramDict = new Dictionary<string, object>();
            if (_messageManager.IsBackupSms)
                paramDict.Add("ReadType", "Backup");
            else paramDict.Add("ReadType", "FileRelay");
            paramDict.Add("IsToday", _messageManager.IsToday);
            paramDict.Add("DateTime", _messageManager.SmsDateTime);
            return paramDict;
        }

        /// <summary>
        /// Export
        /// </summary>
        public override void Export()
        {
            var selectItems = GetSelectedItems();
            if (selectItems != null && selectItems.Count > 0)
            {
                bool validTimes = true;
                // For unregistered software the register window decides; a false result ends the
                // export silently.
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                {
                    ProgramValidTools pvTools = ProgramValidTools.getInstance();
                    validTimes = pvTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false);
                }
                if (validTimes)
                {
                    // Invoke transfer windows
                    SingleTransfer singleT = SingleTransfer.GetInstance();
                    singleT.TransferType = OperatingType.toPC;
                    // If the transfer window cannot be prepared, the export is abandoned before
                    // any thread starts.
                    if (!singleT.PrepareTransferWindow(false)) return;
                    // The thread starts before ShowTransferWindow, so preparation and generation
                    // run while the window is displayed. The selection count sizes the preparation
                    // step.
                    Thread prepareT = new Thread(() =>
                    {
                        singleT.PrepareData(selectItems.Count);//Prepare Data
                        singleT.PrepareDataComplted();//Prepare Data Completed
                        GenerateHelper.GenerateMessage(this, false);
                        singleT.TransferCompleted(false);//Transfer Completed
                    });
                    prepareT.Start();//Invoke Prepare Thread
                    singleT.ShowTransferWindow();//Show Transfer Windows
                }
            }
            else
            {
                TransferUI.Utilities.ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
        }
        /// <summary>
        /// Runs the generator with true on the caller's thread, with no selection check,
        /// registration check or transfer window.
        /// </summary>
        public void ExportAll()
        {
            GenerateHelper.GenerateMessage(this, true);
        }

        /// <summary>
        /// Get Selected Files
        /// </summary>
        /// <returns></returns>
        public List<SMSContactViewModel> GetSelectedItems()
        {
            if (ContactList != null && ContactList.Count > 0)
            {
                var msgs = ContactList.Where(n => n.IsSelected);
                if (msgs != null && msgs.Count() > 0)
                {
                    return msgs.ToList();
                }
            }
            return null;
        }
        
        /// <summary>
        /// Returns a snapshot copy of the displayed contacts, or null when there are none.
        /// </summary>
        public List<SMSContactViewModel> GetAllItems()
        {
            if (ContactList != null && ContactList.Count > 0)
            {
                return ContactList.ToList();
            }
            return null;
        }

        /// <summary>
        /// all message
        /// </summary>
        /// <returns></returns>
        public List<MessageModel> GetAllMessages()
        {
            List<MessageModel> msgs = new List<MessageModel>();
            if (ContactList != null && ContactList.Count > 0)
            {
                List<MessageModel> temp;
                foreach (var item in ContactList)
                {
                    temp = item.GetMessages(item.IsNewDate);
                    if (temp != null && temp.Count > 0)
                    {
                        msgs.AddRange(temp);
                    }
                }
            }
            return msgs;
        }   
         #endregion

        #region Search Data
        
        /// <summary>
        /// Search handler
        /// </summary>
        /// <param name="searchString"></param>
        public override void SearchData(string searchString)
        {
            _searchString = searchString;
            if (IsCheckSearch())
            {
                _loadingWindow = new LoadingWindow(TipsType.Delete);
                string msg = LanguageResManager.GetResourceValue("MSG_Id_3");
                _loadingWindow.SetLoadingTips(msg);
                _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                _loadingWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                _loadingWindow.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnSerarchMessage);
                _loadingWindow.ShowDialog();
            }
        }
        /// <summary>
        /// Check Is Search
        /// </summary>
        /// <returns></returns>
        private bool IsCheckSearch()
        {
            bool IsSearch = false;
            int count = _smsContactList.Count;
            if (string.IsNullOrEmpty(_searchString))
            {
                if (ContactList.Count != count)
                {
                    IsSearch = true;
                }
                else
                {
                    IsSearch = false;
                }
            }
            else
            {
                if (_smsContactList == null || _smsContactList.Count == 0)
                {
                    IsSearch = false;
                }
                else
                {
                    IsSearch = true;
                }
            }
            return IsSearch; 
        }

        /// <summary>
        /// search Message Contact
        /// </summary>
        private void OnSerarchMessage()
        {
            Thread t1 = new Thread(new ThreadStart(delegate
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    ContactList.Clear();
                }));
                // ContactList was just cleared, so RestoreDataContent sees 0 against the cached
                // count and refills whenever the cache is non-empty.
                if (String.IsNullOrEmpty(_searchString))
                {
                    RestoreDataContent();
                }
                else
                {
                    // First and last names are compared case-insensitively, SMSName
                    // case-sensitively. For example, "ann" matches a FirstName of "Joanne" because
                    // "joanne" contains it, but matches an SMSName only with the same letter case.
                    List<SMSContactViewModel> smsContacts = _smsContactList.FindAll(p => p.FirstName.ToLower().Contains(_searchString.ToLower()) || p.LastName.ToLower().Contains(_searchString.ToLower()) || p.SMSName.Contains(_searchString));
                    if (smsContacts != null)
                    {
                        if (smsContacts.Count == 0)
                        {
                            IsHasData = Visibility.Visible;
                        }
                        else
                        {
                            IsHasData = Visibility.Collapsed;
                        }
                    }
                    // Clears selections on all cached contacts, so contacts hidden by this filter
                    // cannot stay selected and be exported.
                    CleanSelectItems();
                    System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        ContactList.Clear();
                        foreach (SMSContactViewModel item in smsContacts)
                        {
                            ContactList.Add(item);
                        }
                    }));
                    if (LoadedCompleteEvent != null)
                    {
                        LoadedCompleteEvent();
                    }
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (_loadingWindow != null)
                    {
                        _loadingWindow.Close();
                    }
                }));
            }));
            t1.Start();
        }
        /// <summary>
        /// Clean SeleItem
        /// </summary>
        private void CleanSelectItems()
        {
            if (_smsContactList.Count > 0)
            {
                var selectItems = _smsContactList.FindAll(s => s.IsSelected == true);
                if (selectItems != null && selectItems.Count > 0)
                {
                    foreach (var item in selectItems)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// The argument is ignored. Only the displayed list is checked, and the method returns true
        /// at the first selected contact.
        /// </summary>
        public override bool HasSelectedItems(object para)
        {
            foreach (SMSContactViewModel item in ContactList)
            {
                if (item.IsSelected)
                {
                    return true;
                }
            }
            return false;
        }

        #region  current Control

        /// <summary>
        /// Hex colour of the sent-message bubble, set to "#1bb0f4" or "#5bda2c" by the
        /// Create...Control methods. Received-side calls leave it unchanged.
        /// </summary>
        private string _bgColor = "";
        public string BgColor
        {
            get { return _bgColor; }
            set { _bgColor = value; OnPropertyChanged("BgColor"); }
        }

        /// <summary>
        /// LeftControl and RightControl hold the content (text or image) of a received or sent
        /// item. LeftImageControl and RightImageControl hold its avatar. Each setter raises
        /// PropertyChanged so the bound view updates.
        /// </summary>
        private ContentControl _leftControl;
        public ContentControl LeftControl
        {
            get { return _leftControl; }
            set { _leftControl = value; OnPropertyChanged("LeftControl"); }
        }
        private ContentControl _rightControl;
        public ContentControl RightControl
        {
            get { return _rightControl; }
            set { _rightControl = value; OnPropertyChanged("RightControl"); }
        }
        private ContentControl _leftImageControl;
        public ContentControl LeftImageControl
        {
            get { return _leftImageControl; }
            set { _leftImageControl = value; OnPropertyChanged("LeftImageControl"); }
        }
        private ContentControl _rightImageControl;
        public ContentControl RightImageControl
        {
            get { return _rightImageControl; }
            set { _rightImageControl = value; OnPropertyChanged("RightImageControl"); }
        }

        /// <summary>
        /// Tail image for the sent side, replaced with the blue or green graphic alongside BgColor.
        /// </summary>
        private BitmapSource _iMsgImage;
        public BitmapSource IMsgImage
        {
            get { return _iMsgImage; }
            set { _iMsgImage = value; OnPropertyChanged("IMsgImage"); }
        } 
        #endregion


        #region  Creat Attachemnt Content

        /// <summary>
        /// Shows one attachment through the bindable side properties instead of appending to
        /// MsgPanel. Non-Audio/Size types become a file card placed by attachItem.HorizontalImage;
        /// Audio and Size become an image at most 186 wide placed by isRead. Sent items also set
        /// BgColor and IMsgImage. The nested Invoke calls run inline because they are already on
        /// the UI thread.
        /// </summary>
        public void CreateAttachemntContent(AttachmentViewModel attachItem, bool isiMessage, bool isRead, BitmapSource headerBitmap)
        {
            if (attachItem.AttType != AttachmentType.Audio && attachItem.AttType != AttachmentType.Size)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                 {
                     StackPanel stackpanel = new StackPanel();
                     stackpanel.Margin = new System.Windows.Thickness(10);
                     Image image = new Image();
                     image.Margin = new System.Windows.Thickness(5);
                     image.Height = 32;
                     image.Height = 32;
                     image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                     image.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                     image.Source = attachItem.AttachmentSource;
                     System.Windows.Media.RenderOptions.SetBitmapScalingMode(image, System.Windows.Media.BitmapScalingMode.NearestNeighbor);
                     stackpanel.Children.Add(image);

                     TextBlock textblock = new TextBlock();
                     textblock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                     textblock.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                     textblock.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
                     textblock.ToolTip = attachItem.FileName;
                     textblock.Margin = new System.Windows.Thickness(5);
                     textblock.Text = attachItem.FileName;
                     stackpanel.Children.Add(textblock);

                     EllipseGeometry Egeomtry = new EllipseGeometry();
                     Egeomtry.Center = new Point(24, 24);
                     Egeomtry.RadiusX = 24;
                     Egeomtry.RadiusY = 24;

                     Image headerImg = new Image();
                     headerImg.Height = 48;
                     headerImg.Width = 48;
                     headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                     // The avatar is clipped to a 48x48 circle and falls back to the packaged
                     // default when no header bitmap is given.
                     headerImg.Clip = Egeomtry;
                     if (headerBitmap != null)
                     {
                         headerImg.Source = headerBitmap;
                     }
                     else
                     {
                         headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                     }
                     // The left branch sets only the left controls, so BgColor and IMsgImage keep
                     // whatever a previous sent item set.
                     if (attachItem.HorizontalImage == System.Windows.HorizontalAlignment.Left)
                     {
                         System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                         {
                             LeftControl = new ContentControl();
                             LeftControl.Content = stackpanel;
                             LeftImageControl = new ContentControl();
                             LeftImageControl.Content = headerImg;

                         }));
                     }
                     else
                     {
                         if (isiMessage)
                         {
                             BgColor = "#1bb0f4";
                             IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                         }
                         else
                         {
                             BgColor = "#5bda2c";
                             IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                         }
                         System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                         {
                             RightControl = new ContentControl();
                             RightControl.Content = stackpanel;
                             RightImageControl = new ContentControl();
                             RightImageControl.Content = headerImg;
                         }));
                     }
                 }));
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    Image leftImage = new Image();
                    leftImage.Source = attachItem.AttachmentSource;
                    // Unlike the file-card branch, this avatar gets no fixed size, so it takes the
                    // natural size of its source clipped to the 48-diameter circle.
                    leftImage.MaxWidth = 186;
                    EllipseGeometry Egeomtry = new EllipseGeometry();
                    Egeomtry.Center = new Point(24, 24);
                    Egeomtry.RadiusX = 24;
                    Egeomtry.RadiusY = 24;

                    Image headerImg = new Image();
                    headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                    headerImg.Clip = Egeomtry;
                    if (headerBitmap != null)
                    {
                        headerImg.Source = headerBitmap;
                    }
                    else
                    {
                        headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                    }
                    // Received items fill the left controls; sent items set colour and tail first,
                    // then the right controls.
                    if (isRead)
                    {
                        LeftImageControl = new ContentControl();
                        LeftImageControl.Content = headerImg;

                        LeftControl = new ContentControl();
                        LeftControl.Content = leftImage;
                    }
                    else
                    {
                        if (isiMessage)
                        {
                            BgColor = "#1bb0f4";
                            IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                        }
                        else
                        {
                            BgColor = "#5bda2c";
                            IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                        }
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            RightControl = new ContentControl();
                            RightControl.Content = leftImage;
                            RightImageControl = new ContentControl();
                            RightImageControl.Content = headerImg;
                        }));
                    }
                }));
            }
        }

        /// <summary>
        /// Puts one message text into the left or right bindable controls. Unlike
        /// CreateMsgTextElement, both sides use the contact's avatar when one is given. Sent text
        /// turns white and also sets the bubble colour and tail image by isiMessage.
        /// </summary>
        public void CreateMsgTextControl(string msgData, bool isiMessage, bool isRead, BitmapSource headerImage)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                TextBlock textMsg = new TextBlock();
                textMsg.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                textMsg.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                textMsg.TextWrapping = TextWrapping.Wrap;
                textMsg.LineHeight = 20;
                textMsg.Text = msgData;

                EllipseGeometry Egeomtry = new EllipseGeometry();
                Egeomtry.Center = new Point(24, 24);
                Egeomtry.RadiusX = 24;
                Egeomtry.RadiusY = 24;

                Image headerImg = new Image();
                headerImg.Height = 48;
                headerImg.Width = 48;
                headerImg.VerticalAlignment = VerticalAlignment.Bottom;
                headerImg.Clip = Egeomtry;
                if (headerImage != null)
                {
                    headerImg.Source = headerImage;
                }
                else
                {
                    headerImg.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                }
                if (isRead)
                {
                    LeftControl = new ContentControl();
                    LeftControl.Content = textMsg;
                    LeftImageControl = new ContentControl();
                    LeftImageControl.Content = headerImg;
                }
                else
                {
                    RightControl = new ContentControl();
                    RightControl.Content = textMsg;
                    if (isiMessage)
                    {
                        BgColor = "#1bb0f4";
                        IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
                    }
                    else
                    {
                        BgColor = "#5bda2c";
                        IMsgImage = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
                    }
                    textMsg.Foreground = new SolidColorBrush(Colors.White);
                    RightImageControl = new ContentControl();
                    RightImageControl.Content = headerImg;
                }
            }));
        }

        /// <summary>
        /// Applies the same placeholder-split and interleave rule as GetContactMessageData to one
        /// message. Split text segments go through CreateMsgTextElement, which appends to MsgPanel,
        /// while attachments go to the bindable controls. A message without the placeholder uses
        /// CreateMsgTextControl. Sent messages are forced to the right for text, and attachments
        /// use item.IsRead.
        /// </summary>
        public void CreateMessageDataToControl(SMSContactViewModel contactItem, bool isiMessage, MessageModel item, List<AttachmentViewModel> Attachments)
        {
            bool IsRead = item.IsRead;
            if (item.IsSent)
            {
                IsRead = false;
            }
            if (item.MsgText.Contains("￼"))
            {
                string[] texts = item.MsgText.Split('￼');
                if (texts != null && texts.Count() > 0)
                {
                    int index = 0;
                    for (int i = 0; i < texts.Length; i++)
                    {
                        CreateMsgTextElement(texts[i], isiMessage, IsRead, contactItem.ContacctImage);
                        if (Attachments != null && Attachments.Count > 0)
                        {
                            if (i == texts.Length - 1)
                            {
                                // The last segment gets Attachments.Last() only when the text
                                // itself ends with the placeholder character.
                                if (item.MsgText[item.MsgText.Length - 1] == 65532)
                                {
                                    CreateAttachemntContent(Attachments.Last(), isiMessage, item.IsRead, contactItem.ContacctImage);
                                }
                            }
                            else if (index < Attachments.Count)
                            {
                                CreateAttachemntContent(Attachments[index], isiMessage, item.IsRead, contactItem.ContacctImage);
                            }
                            index++;
                        }
                    }
                }
            }
            else
            {
                CreateMsgTextControl(item.MsgText, isiMessage, IsRead, contactItem.ContacctImage);
            }
        }

        /// <summary>
        /// Renders TempLBorder (when isRead) or TempRBorder into a System.Drawing.Image on the UI
        /// thread, at the border's current laid-out size. It returns null if drawing fails, for
        /// example when the chosen border is null and reading its size throws inside the try, or if
        /// encoding fails later.
        /// </summary>
        public System.Drawing.Image ConvertUIMsgBorderToImage(bool isRead)
        {
            System.Drawing.Image imageData = null;
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                Border border = null;
                if (isRead)
                {
                    border = TempLBorder;
                }
                else
                {
                    border = TempRBorder;
                }
                bool statue = true;
                DrawingVisual drawingVisual = new DrawingVisual();
                try
                {
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // Stretch.None paints the border at its own size into a rectangle of
                        // exactly that size, starting at the origin.
                        VisualBrush v_brush = new VisualBrush(border) { Stretch = System.Windows.Media.Stretch.None };
                        drawingContext.DrawRectangle(v_brush, null, new System.Windows.Rect(0, 0, border.ActualWidth, border.ActualHeight));
                        drawingContext.Close();
                    }
                }
                catch (Exception ee)
                {
                    statue = false;
                    ToolsHelper.SysLog.LogMessager.WriteInfo("VisualBrush Border Exception：" + ee.Message);
                }

                if (statue)
                {
                    imageData = ConvertVisualBrushToImage(border, drawingVisual);
                }
            }));
            return imageData;
        }

        /// <summary>
        /// Rasterises the drawing at 96 DPI in Pbgra32, so one device-independent unit becomes one
        /// pixel: a 200x80 border gives a 200x80 bitmap. A border with zero size fails here and
        /// returns null. The bitmap is PNG-encoded into a stream, then copied into a new Bitmap.
        /// </summary>
        private System.Drawing.Image ConvertVisualBrushToImage(Border boder, DrawingVisual drawingVisual)
        {
            bool statue = true;
            System.Drawing.Image image = null;
            MemoryStream ms = new MemoryStream();
            try
            {
                // The casts truncate fractional sizes; an ActualWidth of 200.6 gives 200 pixels.
                RenderTargetBitmap renderBitmap = new RenderTargetBitmap((int)boder.ActualWidth, (int)boder.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                renderBitmap.Render(drawingVisual);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBitmap));
                ms = new MemoryStream();
                encoder.Save(ms);
            }
            catch (Exception ee)
            {
                statue = false;
                ToolsHelper.SysLog.LogMessager.WriteInfo("RenderTargetBitmap Encoder Exception：" + ee.Message);
            }

            if (!statue) { return image; }
            try
            {
                // GDI+ requires the source stream to stay open for the lifetime of an image made
                // by FromStream. Copying into a new Bitmap lets the stream be closed below while
                // the returned image stays usable.
                using (System.Drawing.Image streamImage = System.Drawing.Image.FromStream(ms))
                {
                    image = new System.Drawing.Bitmap(streamImage);
                }
            }
            catch (Exception ee)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("FromStream Exception：" + ee.Message);
            }
            ms.Close();
            return image;
        }

        /// <summary>
        /// Picks a name from 9999 to 99999 (Next excludes its upper bound) with a .jpg extension,
        /// such as 12345.jpg, and retries while that file already exists in the folder. The file is
        /// not created here.
        /// </summary>
        private string CreateImageFilePath(string folderPath)
        {
            string filePath = "";
            do
            {
                Random randomGenerator = new Random();
                int imageRandom = randomGenerator.Next(9999, 100000);
                string imageName = imageRandom + ".jpg";
                filePath = Path.Combine(folderPath, imageName);
            } while (File.Exists(filePath));
            return filePath;
        }
        #endregion
    }
}
