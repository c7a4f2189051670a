using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer.MediaOperate;
using CalrivioPodLib.Transfer.MediaTrans;
using CalrivioPodLib.Transfer.ResultData;
using ToolsHelper.SysLog;
using TransferUI.Model;
using TransferUI.Transfer;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// The books page of a device: the books (EPUB and PDF) by collection, with import, export to
    /// this computer or the media library, and delete.
    /// </summary>
    public class IBookViewModel : DataBaseViewModel
    {
        #region 成员
        private IPod _ipod;
        private List<Track> _books = new List<Track>();
        private BookTypeViewModel _currCollection;
        private ObservableCollection<BookTypeViewModel> _bookCollections = new ObservableCollection<BookTypeViewModel>();
        private ObservableCollection<IBookItemViewModel> _bookDetailList = new ObservableCollection<IBookItemViewModel>();
        private LoadingWindow _loadWin;
        private List<Track> _selectedBooks = new List<Track>();

        public delegate void BackToManagementHandl();
        public event BackToManagementHandl BackToManagementEvent;

        public delegate void SwitchLeafContentMenuItemsHandler(bool isCommand);
        public event SwitchLeafContentMenuItemsHandler LeafContentSwitchMenuVisibilityEvent;
        #endregion

        public IBookViewModel(IPod ipod, MenuItemModel menuItem)
        {
            IsSearchVisiable = Visibility.Collapsed;
            _ipod = ipod;
            this.menuItemModel = menuItem;
            ItemName = menuItem.MenuItemName;
            BookCollections.Add(CreateCollection(MediaType.Book, "iBookView_Books"));
            BookCollections.Add(CreateCollection(MediaType.PdfBook, "iBookView_PDFs"));
            LoadBooks();
        }

        #region 属性
        public ObservableCollection<BookTypeViewModel> BookCollections
        {
            get { return _bookCollections; }
            set { _bookCollections = value; OnPropertyChanged("BookCollections"); }
        }

        public ObservableCollection<IBookItemViewModel> BookDetailList
        {
            get { return _bookDetailList; }
            set { _bookDetailList = value; OnPropertyChanged("BookDetailList"); }
        }

        /// <summary>Whether the device takes books.</summary>
        public bool InstalledBook
        {
            get { return _ipod != null && _ipod.DeviceInfo.IsSupportIBook; }
        }

        public bool IsDropImport { get; set; }

        public string[] DropFilePathes { get; set; }
        #endregion

        #region 命令
        public ICommand AddCommand
        {
            get { return new RelayCommand(param => ImportiBooksCommand()); }
        }

        public ICommand DeleteCommand
        {
            get { return new RelayCommand(param => DeleteBooks(), CanExecuteCommand); }
        }

        public ICommand ToPCCommand
        {
            get { return new RelayCommand(param => ExportSelectedItemsToPC(), CanExecuteCommand); }
        }

        public ICommand ToiTunesCommand
        {
            get { return new RelayCommand(param => ExportBooksToiTunes(GetSelectedBooks()), CanExecuteCommand); }
        }

        public ICommand RefreshCommand
        {
            get { return new RelayCommand(param => RefreshBooks()); }
        }

        public ICommand BackToDeviceManageViewCommand
        {
            get { return new RelayCommand(param => BackToDeviceManageViewMethod()); }
        }

        public ICommand LeafContentMenuItemsVisiableCommand
        {
            get { return new RelayCommand(param => LeafContentMenuItemSwitchMethod((string)param)); }
        }

        public bool CanExecuteCommand(object para)
        {
            return BookDetailList.Any(b => b.IsSelected);
        }
        #endregion

        #region 方法
        public override void LoadViewModelData()
        {
        }

        /// <summary>Reads the books of the device and shows the current collection.</summary>
        public void LoadBooks()
        {
            _books = _ipod.Tracks.FindAll(t => t.MediaType == MediaType.Book || t.MediaType == MediaType.PdfBook);
            long totalSize = 0;
            foreach (Track book in _books)
            {
                totalSize += book.Size;
            }
            menuItemModel.CountNumber = _books.Count;
            StatisticalDatas(_books.Count, totalSize);
            IsHasData = _books.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            RefreshCollectionBooks(_currCollection ?? BookCollections[0]);
        }

        public void RefreshCollectionBooks(BookTypeViewModel collection)
        {
            if (collection == null)
            {
                return;
            }
            _currCollection = collection;
            foreach (BookTypeViewModel item in BookCollections)
            {
                item.IsSelected = item == collection;
            }
            BookDetailList.Clear();
            foreach (Track book in _books.FindAll(b => (int)b.MediaType == collection.CollectionKey))
            {
                IBookItemViewModel item = new IBookItemViewModel();
                item.BookTrack = book;
                item.BookName = book.Title;
                item.BookAlbum = book.Album;
                item.Author = book.Artist;
                item.BookType = book.MediaType;
                item.Size = book.Size;
                item.FilePath = book.FilePath;
                item.FileType = Path.GetExtension(book.FilePath);
                item.IsFileExist = book.FileIsExist;
                BookDetailList.Add(item);
            }
        }

        private BookTypeViewModel CreateCollection(MediaType type, string nameKey)
        {
            BookTypeViewModel collection = new BookTypeViewModel();
            collection.CollectionKey = (int)type;
            collection.CollectionName = LanguageResManager.GetResourceValue(nameKey);
            return collection;
        }

        private List<Track> GetSelectedBooks()
        {
            return BookDetailList.Where(b => b.IsSelected).Select(b => b.BookTrack).ToList();
        }

        /// <summary>Adds chosen (or dropped) book files to the device through the transfer window.</summary>
        public void ImportiBooksCommand()
        {
            string[] filepathes = null;
            if (IsDropImport)
            {
                filepathes = DropFilePathes;
            }
            else
            {
                filepathes = ToolsHelperView.FileChooseDialog(ToolsHelperView.GetMediaFilter(MenuItemCategory.iBooks, false), true);
            }
            IsDropImport = false;
            DropFilePathes = null;
            if (filepathes == null || filepathes.Length == 0)
            {
                return;
            }

            ProgramValidTools validTools = ProgramValidTools.getInstance();
            if (!validTools.OpenRegisterWindow(TimingEnum.PrepareT, false, false))
            {
                return;
            }
            ImportViewModel transferVM = new ImportViewModel(filepathes, MenuItemCategory.iBooks, _ipod);
            TransferWindow transferWin = new TransferWindow();
            transferWin.Tag = _ipod.DeviceInfo.SerialNumber;
            transferWin.DataContext = transferVM;
            if (MainViewManager.getInstence().MainWindowObject != null)
            {
                transferWin.Owner = MainViewManager.getInstence().MainWindowObject;
            }
            transferWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            transferWin.ShowDialog();

            LoadBooks();
            TransferHelper.OpenResultWindow(false);
        }

        private void DeleteBooks()
        {
            _selectedBooks = GetSelectedBooks();
            if (_selectedBooks.Count == 0)
            {
                ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected"));
                return;
            }
            string content = LanguageResManager.GetResourceValue(_selectedBooks.Count == 1 ? "MSG_COM_Confirm_Before_Delete_2" : "MSG_COM_Confirm_Before_Delete");
            if (!ToolsHelperView.OpenConfirmWindow(content, ButtonType.YesNO))
            {
                return;
            }
            _loadWin = new LoadingWindow(TipsType.Delete);
            _loadWin.Tag = _ipod.DeviceInfo.SerialNumber;
            _loadWin.Owner = MainViewManager.getInstence().MainWindowObject;
            _loadWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _loadWin.LoadDataEvent += new LoadingWindow.LoadDataHandler(OnDeleteDataEvent);
            _loadWin.ShowDialog();
        }

        private void OnDeleteDataEvent()
        {
            Thread deleteThread = new Thread(delegate ()
            {
                AbstractProcedure procedure = new DeleteTrack(_ipod, _selectedBooks, CalrivioPodLib.CommonEnum.Nodes.MediaBooks.ToString());
                procedure.ProcedureCompeleteEvent += new AbstractProcedure.ProcedureCompeleteHandler(procedure_ProcedureCompeleteEvent);
                procedure.StartProcedure();
            });
            deleteThread.Name = "Delete Books Thread";
            deleteThread.Start();
        }

        private void procedure_ProcedureCompeleteEvent(string messID, params object[] parms)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                LoadBooks();
                if (_loadWin != null)
                {
                    _loadWin.Close();
                    _loadWin = null;
                }
            }));
        }

        private void RefreshBooks()
        {
            _ipod.RefreshMusic();
            LoadBooks();
        }

        public override int GetExportCount()
        {
            return _books.Count;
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
        /// Exports every book inside the transfer the device page's export all runs (its window, count and
        /// end are the page's), as the media pages do; a stopped transfer skips them.
        /// </summary>
        private void ExportAll(OperatingType type)
        {
            if (_books.Count == 0)
            {
                return;
            }
            SingleTransfer transferBg = SingleTransfer.GetInstance();
            if (transferBg.IsBreak)
            {
                foreach (Track book in _books)
                {
                    ResultDataManager.getInstence().AddSkipToCollection(book.Title);
                }
                return;
            }
            CopyBooks(transferBg, new List<Track>(_books), type);
        }

        public override void ExportSelectedItemsToPC()
        {
            ExportBooksToPC(GetSelectedBooks());
        }

        private void ExportBooksToPC(List<Track> books)
        {
            RunExport(books, OperatingType.toPC);
        }

        private void ExportBooksToiTunes(List<Track> books)
        {
            RunExport(books, OperatingType.toiTunes);
        }

        /// <summary>
        /// Copies books out through the transfer window: to the export folder, or into the media
        /// library's Books folder. The trial gate is asked before and the transfer counted after.
        /// </summary>
        private void RunExport(List<Track> books, OperatingType type)
        {
            if (books == null || books.Count == 0)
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
                if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister && books.Count > validTools.FreeItems)
                {
                    transferBg.IsExceedLimit = true;
                    validTools.IsExceedLimit = true;
                    books = books.GetRange(0, validTools.FreeItems);
                }
                transferBg.PrepareData(books.Count);
                transferBg.PrepareDataComplted();
                CopyBooks(transferBg, books, type);
                transferBg.TransferCompleted(isToiTunes || IsDragExport);
                IsDragExport = false;
                DragExportFolderPath = string.Empty;
            });
            exportThread.Start();
            transferBg.ShowTransferWindow();
        }

        /// <summary>
        /// Copies the books out within a running transfer, counting each in it: to the export folder, or
        /// through an emptied temp folder into the media library. It stops once the transfer is stopped
        /// or has counted all it may.
        /// </summary>
        private void CopyBooks(SingleTransfer transferBg, List<Track> books, OperatingType type)
        {
            bool isToiTunes = type == OperatingType.toiTunes;
            transferBg.OnCurrentState(string.Format(LanguageResManager.GetResourceValue("Common_id_17"), menuItemModel.MenuItemName), MenuItemCategory.iBooks);

            AbstractProgress exporter;
            if (isToiTunes)
            {
                if (Directory.Exists(GetiTunesTempFolder()))
                {
                    Directory.Delete(GetiTunesTempFolder(), true);
                }
                exporter = new ExportiBookToiTunes(_ipod.DeviceInfo.SerialNumber, books, GetiTunesTempFolder());
            }
            else
            {
                string exportPath = IsDragExport && !string.IsNullOrEmpty(DragExportFolderPath) ? DragExportFolderPath : transferBg.GetExportPath(MenuItemCategory.iBooks);
                exporter = new BooksExporter(_ipod.DeviceInfo.SerialNumber, books, exportPath);
            }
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
                AddBooksToiTunes();
            }
            LogMessager.WriteInfo("--------------Export books completed!-------------------------");
        }

        private string GetiTunesTempFolder()
        {
            return Path.Combine(ToolsHelper.Tool.CommonTools.GetProgramTempPath(_ipod.DeviceInfo.SerialNumber), "iBooksToiTunes");
        }

        /// <summary>Adds the books copied out for the media library to it.</summary>
        private void AddBooksToiTunes()
        {
            string booksFolder = Path.Combine(GetiTunesTempFolder(), "Books");
            if (!Directory.Exists(booksFolder))
            {
                return;
            }
            iTunesAnalyze.iTunesLibCom.TrackCOM iTunesManager = new iTunesAnalyze.iTunesLibCom.TrackCOM();
            foreach (string file in Directory.GetFiles(booksFolder))
            {
                if (!iTunesManager.AddFileToiTunesLib(file, iTunesAnalyze.iTunesLibCom.AddFileEnum.Book))
                {
                    ResultDataManager.getInstence().AddFailedToCollection(Path.GetFileName(file));
                }
            }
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
