using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BackupAndRestoreCommon;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Backup;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// The device's messages page. The messages are read from the device's newest backup: loading
    /// first backs the device up, and when that fails the newest earlier backup is read.
    /// </summary>
    public class MessageViewModel : DataBaseViewModel
    {
        private const string SmsDatabase = "Library/SMS/sms.db";
        private const string AddressBookDatabase = "Library/AddressBook/AddressBook.sqlitedb";

        private IPod _ipod;
        private MessageManager _messageManager;
        private DeviceBackUp _deviceBackup;
        private LoadingWindow _loadingWindow;
        private ObservableCollection<SMSContactViewModel> _contactList = new ObservableCollection<SMSContactViewModel>();

        public delegate void LoadedCompleteHanderl();
        public event LoadedCompleteHanderl LoadedCompleteEvent;
        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;
        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;

        public bool IsLoaded = false;
        public bool IsRefresh = false;

        /// <summary>
        /// The conversation shown in the page; the control gives its panel and the two borders that
        /// hold a received (left) and a sent (right) bubble while it is drawn for a PDF.
        /// </summary>
        public Panel MsgPanel;
        public Border TempLBorder;
        public Border TempRBorder;

        public MessageViewModel(IPod pod, MenuItemModel menuItem)
        {
            this._ipod = pod;
            this.menuItemModel = menuItem;
            this.ItemName = menuItem.MenuItemName;
        }

        public ObservableCollection<SMSContactViewModel> ContactList
        {
            get { return _contactList; }
            set
            {
                _contactList = value;
                OnPropertyChanged("ContactList");
            }
        }

        #region Load

        /// <summary>
        /// Shows the loading window; the window's LoadDataEvent backs the device up and reads its messages.
        /// </summary>
        public void LoadMessageData()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _loadingWindow = new LoadingWindow(IsRefresh ? TipsType.Refresh : TipsType.Loading);
                if (_ipod != null)
                    _loadingWindow.Tag = _ipod.DeviceInfo.SerialNumber;
                if (MainViewManager.getInstence().MainWindowObject != null)
                {
                    _loadingWindow.Owner = (Window)MainViewManager.getInstence().MainWindowObject;
                    _loadingWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                _loadingWindow.LoadDataEvent += OnLoadDataEvent;
                _loadingWindow.ShowDialog();
            }));
        }

        public void RefreshCommandMethod()
        {
            IsRefresh = true;
            LoadMessageData();
        }

        private void OnLoadDataEvent()
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (_ipod == null)
                {
                    ReadMessages();
                    return;
                }
                _deviceBackup = new DeviceBackUp(_ipod.DeviceInfo.SerialNumberForHashing, PipeType.HideFile);
                _deviceBackup.ProgressErrorEvent += deviceBackup_ProgressErrorEvent;
                _deviceBackup.ProgressCompleteEvent += deviceBackup_ProgressCompleteEvent;
                try
                {
                    _deviceBackup.PrepareBackUp();
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Backup Device For Message Failed. Exception:" + ex.Message);
                    deviceBackup_ProgressErrorEvent("Unkown Error", null);
                }
            }));
            thread.IsBackground = true;
            thread.Start();
        }

        private void deviceBackup_ProgressCompleteEvent()
        {
            CancelBackupEvents();
            ReadMessages();
        }

        private void deviceBackup_ProgressErrorEvent(string messID, params object[] parms)
        {
            CancelBackupEvents();
            LogMessager.WriteInfo("Backup Device For Message Error:" + messID);
            ReadMessages();
        }

        private void CancelBackupEvents()
        {
            if (_deviceBackup != null)
            {
                _deviceBackup.ProgressErrorEvent -= deviceBackup_ProgressErrorEvent;
                _deviceBackup.ProgressCompleteEvent -= deviceBackup_ProgressCompleteEvent;
            }
        }

        /// <summary>
        /// Reads the conversations of the device's backup, fills the list, closes the loading window
        /// and tells the control.
        /// </summary>
        private void ReadMessages()
        {
            List<SMSChatModel> chats = null;
            string backupFolder = _ipod == null ? null : Path.Combine(ToolsHelperView.GetBackupFolderPath(), _ipod.DeviceInfo.SerialNumberForHashing);
            if (!string.IsNullOrEmpty(backupFolder) && Directory.Exists(backupFolder))
            {
                string smsPath = Path.Combine(backupFolder, BackupFileName("HomeDomain", SmsDatabase));
                string contactPath = Path.Combine(backupFolder, BackupFileName("HomeDomain", AddressBookDatabase));
                _messageManager = new MessageManager(smsPath, contactPath, backupFolder);
                if (_messageManager.GetDeviceMessageInfo(IsRefresh) == 0)
                    chats = _messageManager.SMSContactList;
                else
                    LogMessager.WriteInfo("Read message database failed:" + smsPath);
            }
            CreateSMSContactData(chats ?? new List<SMSChatModel>());
            IsLoaded = true;
            IsRefresh = false;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.IsHasData = ContactList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
                StatisticalCount(ContactList.Count);
                if (_loadingWindow != null)
                {
                    _loadingWindow.LoadDataEvent -= OnLoadDataEvent;
                    _loadingWindow.Close();
                    _loadingWindow = null;
                }
            }));
            if (LoadedCompleteEvent != null)
                LoadedCompleteEvent();
        }

        /// <summary>
        /// A backup keeps each device file under the SHA1 of "domain-path".
        /// </summary>
        private static string BackupFileName(string domain, string path)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(domain + "-" + path));
                StringBuilder text = new StringBuilder();
                foreach (byte b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        private void CreateSMSContactData(List<SMSChatModel> chats)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ContactList.Clear();
                foreach (SMSChatModel item in chats)
                {
                    SMSContactViewModel smsContactVM = new SMSContactViewModel(item);
                    DateTime lastDate = smsContactVM.IsNewDate
                        ? ToolsHelperView.GetDateTimeFromTimeStamp2001(smsContactVM.Date)
                        : ToolsHelperView.GetDateTimeFromTimeStamp1970(smsContactVM.Date);
                    smsContactVM.DateText = ToolsHelperView.ConvertDateTimeToDateText(lastDate);
                    if (item.ImageBytes != null)
                    {
                        smsContactVM.ContactImageData = item.ImageBytes;
                        smsContactVM.ContacctImage = ImageHelper.ConvertBytesToBitmapSource(item.ImageBytes);
                    }
                    else
                    {
                        smsContactVM.ContacctImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Message/message_default_image_win.png"));
                    }
                    List<MessageModel> messages = smsContactVM.GetMessages(smsContactVM.IsNewDate);
                    if (messages.Count > 0)
                        smsContactVM.LastestTextMessage = messages[messages.Count - 1].MsgText.Replace("\n", "").Replace("\r", "");
                    ContactList.Add(smsContactVM);
                }
            }));
        }

        /// <summary>
        /// How the list was read: from a backup, of which date, and whether that is today.
        /// </summary>
        public Dictionary<string, object> ReadBackupMessage()
        {
            if (_messageManager == null)
                return null;
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ReadType", _messageManager.IsBackupSms ? "Backup" : "Device");
            dic.Add("IsToday", _messageManager.IsToday);
            dic.Add("DateTime", _messageManager.SmsDateTime.ToString("yyyy-MM-dd HH:mm"));
            return dic;
        }

        #endregion

        #region Show a conversation

        /// <summary>
        /// Shows the messages of one conversation in MsgPanel.
        /// </summary>
        public void GetContactMessageData(SMSContactViewModel contactItem)
        {
            if (MsgPanel == null || contactItem == null)
                return;
            bool isiMessage = !string.IsNullOrEmpty(contactItem.ServiceName) && contactItem.ServiceName.ToLower().StartsWith("i");
            List<MessageModel> messages = contactItem.GetMessages(contactItem.IsNewDate);
            MsgPanel.Children.Clear();
            foreach (MessageModel item in messages)
            {
                if (item.GroupMsgDate != null)
                {
                    TextBlock timeText = new TextBlock();
                    timeText.HorizontalAlignment = HorizontalAlignment.Center;
                    timeText.Margin = new Thickness(0, 5, 0, 5);
                    timeText.Text = ToolsHelperView.ConvertDateTimeToDateDetailedText(item.GroupMsgDate.Value);
                    MsgPanel.Children.Add(timeText);
                }
                bool isRead = item.IsRead && !item.IsSent;
                List<AttachmentViewModel> attachments = item.IsAttachments ? GetMessageAttachment(item.AttachmentList, isRead) : null;
                if (!string.IsNullOrEmpty(item.MsgText.Replace("\uFFFC", "")))
                    MsgPanel.Children.Add(CreateBubble(CreateTextElement(item.MsgText.Replace("\uFFFC", ""), isRead), isiMessage, isRead));
                if (attachments != null)
                {
                    foreach (AttachmentViewModel att in attachments)
                        MsgPanel.Children.Add(CreateBubble(CreateAttachmentElement(att), isiMessage, isRead));
                }
            }
        }

        public List<AttachmentViewModel> GetMessageAttachment(List<AttachmentModel> attachmentList, bool isRead)
        {
            if (attachmentList == null || attachmentList.Count == 0)
                return null;
            List<AttachmentViewModel> result = new List<AttachmentViewModel>();
            foreach (AttachmentModel item in attachmentList)
            {
                if (item.AttachDetailList == null || item.AttachDetailList.Count == 0)
                    continue;
                AttachDetailModel detail = item.AttachDetailList.Find(a => a.IsPerviewImage) ?? item.AttachDetailList.Find(a => a.IsImageFile);
                if (detail == null && !item.IsFile)
                    continue;
                if (detail == null)
                    detail = item.AttachDetailList[0];
                AttachmentViewModel att = new AttachmentViewModel();
                att.AttType = item.AttachmentType;
                att.IsFile = item.IsFile;
                att.FileName = detail.FileName;
                att.Duration = detail.Duration;
                att.FilePath = detail.AttachFilePath;
                att.ImageMargin = isRead ? new Thickness(30, 10, 0, 10) : new Thickness(0, 10, 30, 10);
                att.HorizontalImage = isRead ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                if (!item.IsFile && !string.IsNullOrEmpty(detail.AttachFilePath) && File.Exists(detail.AttachFilePath))
                {
                    try
                    {
                        att.AttachmentSource = ImageHelper.ConvertBytesToBitmapSource(File.ReadAllBytes(detail.AttachFilePath));
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Read message attachment image error:" + ex.Message);
                    }
                }
                result.Add(att);
            }
            return result;
        }

        #endregion

        #region Draw a bubble for the PDF

        /// <summary>
        /// Puts one attachment into the left (received) or right (sent) bubble border.
        /// </summary>
        public void CreateAttachemntContent(AttachmentViewModel attachItem, bool isiMessage, bool isRead, BitmapSource headerBitmap)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                SetBubble(CreateAttachmentElement(attachItem), isiMessage, isRead);
            }));
        }

        /// <summary>
        /// Puts the text of one message (and the attachments named in it) into the bubble border of its side.
        /// </summary>
        public void CreateMessageDataToControl(SMSContactViewModel contactItem, bool isiMessage, MessageModel item, List<AttachmentViewModel> Attachments)
        {
            bool isRead = item.IsRead && !item.IsSent;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                StackPanel content = new StackPanel();
                content.Children.Add(CreateTextElement(item.MsgText.Replace("\uFFFC", ""), isRead));
                if (Attachments != null)
                {
                    foreach (AttachmentViewModel att in Attachments)
                        content.Children.Add(CreateAttachmentElement(att));
                }
                SetBubble(content, isiMessage, isRead);
            }));
        }

        /// <summary>
        /// Draws the bubble border of the given side into a PNG image.
        /// </summary>
        public System.Drawing.Image ConvertUIMsgBorderToImage(bool isRead)
        {
            System.Drawing.Image image = null;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Border border = isRead ? TempLBorder : TempRBorder;
                if (border == null || border.Child == null)
                    return;
                try
                {
                    border.Measure(new Size(400, double.PositiveInfinity));
                    border.Arrange(new Rect(border.DesiredSize));
                    int width = Math.Max(1, (int)Math.Ceiling(border.DesiredSize.Width));
                    int height = Math.Max(1, (int)Math.Ceiling(border.DesiredSize.Height));
                    RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    bitmap.Render(border);
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bitmap));
                    MemoryStream ms = new MemoryStream();
                    encoder.Save(ms);
                    ms.Position = 0;
                    image = System.Drawing.Image.FromStream(ms);
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo("Render message bubble exception:" + ex.Message);
                    image = null;
                }
            }));
            return image;
        }

        private void SetBubble(UIElement content, bool isiMessage, bool isRead)
        {
            Border border = isRead ? TempLBorder : TempRBorder;
            if (border == null)
                return;
            border.Child = null;
            border.Child = CreateBubble(content, isiMessage, isRead);
        }

        private Border CreateBubble(UIElement content, bool isiMessage, bool isRead)
        {
            Border bubble = new Border();
            bubble.CornerRadius = new CornerRadius(10);
            bubble.Padding = new Thickness(10, 6, 10, 6);
            bubble.Margin = new Thickness(5);
            bubble.MaxWidth = 380;
            bubble.HorizontalAlignment = isRead ? HorizontalAlignment.Left : HorizontalAlignment.Right;
            bubble.Background = new SolidColorBrush(isRead ? Color.FromRgb(0xe5, 0xe5, 0xea)
                : (Color)ColorConverter.ConvertFromString(isiMessage ? "#1bb0f4" : "#5bda2c"));
            bubble.Child = content;
            return bubble;
        }

        private static TextBlock CreateTextElement(string text, bool isRead)
        {
            TextBlock textMsg = new TextBlock();
            textMsg.TextWrapping = TextWrapping.Wrap;
            textMsg.LineHeight = 20;
            textMsg.Text = text;
            textMsg.Foreground = isRead ? Brushes.Black : Brushes.White;
            return textMsg;
        }

        private static UIElement CreateAttachmentElement(AttachmentViewModel attachItem)
        {
            StackPanel panel = new StackPanel();
            if (attachItem.AttachmentSource != null)
            {
                Image image = new Image();
                image.Source = attachItem.AttachmentSource;
                image.MaxWidth = 186;
                panel.Children.Add(image);
            }
            TextBlock name = new TextBlock();
            name.TextTrimming = TextTrimming.CharacterEllipsis;
            name.Text = attachItem.FileName;
            panel.Children.Add(name);
            return panel;
        }

        #endregion

        #region Selection and export

        public List<SMSContactViewModel> GetSelectedItems()
        {
            return ContactList.Where(c => c.IsSelected).ToList();
        }

        public List<SMSContactViewModel> GetAllItems()
        {
            return ContactList.ToList();
        }

        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    this.ExportSelectedItemsToPC();
                }, (param) =>
                {
                    return ContactList.Any(c => c.IsSelected);
                });
            }
        }

        public override int GetExportCount()
        {
            return ContactList.Count;
        }

        public override void ExportAllToPc()
        {
            GenerateHelper.GenerateMessage(this, true);
        }

        public override void ExportAllToItunes()
        {
        }

        public override void ExportSelectedItemsToPC()
        {
            List<SMSContactViewModel> toExportItems = GetSelectedItems();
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
                        GenerateHelper.GenerateMessage(this, false);
                        singleT.TransferCompleted(false);
                    }));
                    thread.Start();
                    singleT.ShowTransferWindow();
                }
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
