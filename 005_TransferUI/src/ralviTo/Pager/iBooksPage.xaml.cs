/*
 * Code-behind for a page that lists the e-books on one device, totals their size, searches them
 * and imports, exports, deletes or reloads them. The device object is looked up once in the
 * constructor from a key, and every action reads its track list through FilterMediaInfo.
 * FilterMediaInfo keeps the epub and pdf tracks in TrackListFindAll, and searching only filters
 * that cached list, so the cache must be rebuilt after any change on the device. Long operations
 * run in modal progress or message windows owned by the host window taken from the page's Tag.
 * Their completion callbacks marshal back to the UI thread before they refilter the grid.
 */
using CalrivioPodLib.CPod;
using CalrivioPodLib.Databinding;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes;
using ralviTo.Classes.DataGridComparer;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.ProgressMessage;
using ralviTo.Classes.ResManager;
using ralviTo.Dialog;
using Microsoft.Win32;
using ToolsHelper.Tool;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
namespace ralviTo.Pager
{
    /// <summary>
    /// iBooksPage.xaml 的交互逻辑
    /// </summary>
    public partial class iBooksPage : Page
    {
        /// <summary>
        /// Device key from the constructor; when null, Pod is never resolved and Page_Loaded does
        /// nothing.
        /// </summary>
        private object Infinity = "";
        /// <summary>
        /// Filter name passed to FilterMediaInfo on every refresh; only the iBooks category value
        /// selects any tracks.
        /// </summary>
        private string MediaTypeInfo = "";
        private CalrivioPodLib.CPod.CIPod Pod;
        /// <summary>
        /// Set after the first full load so later Loaded events take the lighter rebind path.
        /// </summary>
        private bool isLoadPage = false;
        /// <summary>
        /// Cached epub and pdf tracks from the last FilterMediaInfo call; searches filter this list
        /// instead of querying the device again.
        /// </summary>
        private List<Track> TrackListFindAll;
        /// <summary>
        /// Loading window opened by ShowLoadingFrm and closed by CloseLoadingFrm or by
        /// FilterMediaInfo when the device has no track list.
        /// </summary>
        private MessageFrm messFrm;
        private ResourceHelper resource;
        private bool CheckThreadClose = false;
        private Thread WatchLoadingThread;
        private int selectrows = 0;
        private Window ParentWindow;
        /// <summary>
        /// Header of the checked search menu item, either "All" or one of the localized search
        /// types; SearchInfo does nothing while it is empty.
        /// </summary>
        private string ChbMusicSearchStr = "";
        private string tips = "";
        /// <summary>
        /// Reload progress window, kept so the timer callback can close it after the refresh
        /// succeeds.
        /// </summary>
        private MessageFrm msg;
        /// <summary>
        /// One-shot timer that delays the post-reload refresh; it is set to null after it fires.
        /// </summary>
        private Timer timerGetAlarms;
        /// <summary>
        /// Delete progress window, kept so OnCompleteSuccessEvent can close it.
        /// </summary>
        private MessageFrm delTrackDiag;
        /// <summary>
        /// Last search text handled, so TextChanged only searches when the text really differs.
        /// </summary>
        private string SourceSearchText = "";
        public iBooksPage()
        {
            InitializeComponent();
        }

        public iBooksPage(object infinity, string FilterType)
        {
            // Pod stays null when infinity is null; every later Pod access is reached only through
            // paths that first check Infinity, or through toolbar actions.
            Infinity = infinity;
            MediaTypeInfo = FilterType;
            InitializeComponent();
            if (Infinity != null)
            {
                Pod = CalrivioPodLib.CPod.CIPodManager.getInstence().GetCIPodByKey(Infinity.ToString());
            }           
        }
        //首次加载要有BI提示
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The owner window must be read first because every dialog below is parented to it.
            AsWindow();
            // The first load shows the missing-app notice, waits for the device database, fills
            // the grid and builds the search menu. Later loads only rebind when
            // ReBindListValueTool reports that the list is stale.
            if (Infinity != null && !isLoadPage)
            {
                ResourceHelper resHelper = ResourceHelper.getInstence();
                if (!CheckiBooksApp())
                {
                    MessageFrm msg = new MessageFrm(resHelper.GetMessage("ITIP056"), false, true);
                    StatisticsTool.SetWindowOwner(msg, ParentWindow);
                    msg.ShowDialog();                    
                }
                ShowLoadingFrm();                
                // Blocks until the device database is ready, so FilterMediaInfo sees a complete
                // track list.
                Pod.WaitForMusicDBReady();
                FilterMediaInfo(MediaTypeInfo);
                // Runs after the grid is filled, which leaves the "All" search type checked.
                LoadSearchComboBox();
                isLoadPage = true;
                ReBindListValueTool.ReCalculateReBindValue(Pod, MediaTypeInfo);
                if (Pod.iPod.MediaDamage)
                {
                    MessageFrm msg = new MessageFrm(string.Format(resHelper.GetMessage("ITIP028"), Pod.DeviceInfo.DeviceName), true);
                    StatisticsTool.SetWindowOwner(msg, ParentWindow);
                    msg.ShowDialog();
                }
                CloseLoadingFrm();
            }
            else if (Infinity != null && ReBindListValueTool.IsNeedReBindList(Pod, MediaTypeInfo))
            {
                ShowLoadingFrm();
                FilterMediaInfo(MediaTypeInfo);
                ReBindListValueTool.ReCalculateReBindValue(Pod, MediaTypeInfo);
                CloseLoadingFrm();
            }
        }

        private void ShowLoadingFrm()
        {
            messFrm = new MessageFrm(ResourceHelper.getInstence().GetMessage("IREF002"),false);
            StatisticsTool.SetWindowOwner(messFrm, ParentWindow);
            messFrm.Show();
        }
        private void CloseLoadingFrm()
        {
            // The 500 ms pause runs on the calling thread, so the loading window stays visible for
            // at least that long after the work.
            Thread.Sleep(500);
            if (messFrm != null)
            {
                messFrm.Close();
            }
        }

        private bool CheckiBooksApp()
        {
            // With no device the check passes, so the missing-app notice is skipped.
            bool bResult = true;
            if (Pod != null)
            {
                bResult = Pod.iPod.CheckiBooksExist();
            }
            return bResult;
        }

        private void AsWindow()
        {
            // The host puts its window in Tag; if Tag holds anything else, ParentWindow stays null
            // and dialogs open without an owner.
            if (this.Tag != null && this.Tag is Window)
            {
                ParentWindow = this.Tag as Window;
            }
        }
        /// <summary>
        /// 筛选条件查询
        /// </summary>
        /// <param name="FilterType">FilterType的选项决定TableView那个表格显示</param>
        #region FilterMediaInfo
        public void FilterMediaInfo(string FilterType)
        {
            // MediaTypeInfo is only replaced when it is empty; otherwise the stored filter stays.
            if (string.IsNullOrEmpty(MediaTypeInfo.ToString()))
            {
                MediaTypeInfo = FilterType;
            }           
            if (Pod.Tracks != null)
            {
                DataBoundList<Track> tracks = Pod.Tracks.BindingList;
                // Only the iBooks category rebuilds the cache; for any other filter
                // TrackListFindAll keeps its previous value, which may be null.
                if (FilterType == NodeType.Nodes.Category_iBooks.ToString())
                {
                    TrackListFindAll = tracks.FindAll(track => { return track.MediaType == MediaType.EBook || track.MediaType == MediaType.Pdf; });
                }
                BindingDataGrid(TrackListFindAll);
            }
            else
            {
                // With no track list on the device, the loading window is closed here and the
                // status label shows zero items.
                if (messFrm != null)
                {
                    messFrm.Close();
                    lblClew.Content = "0 items";
                }
            }
        }
        #endregion

        #region BindingDataGrid&StatisticsSize
        private void BindingDataGrid(List<Track> FindTrackList)
        {
            // The total is computed before binding, so the status label and the grid describe the
            // same list.
            StatisticsSize(FindTrackList);
            // Invoke lets this run from the timer callback thread as well as the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                DgPodData.ItemsSource = FindTrackList;
            });
        }

        private void StatisticsSize(IEnumerable<Track> TrackList)
        {
            // When the list is null or empty, the builder stays empty and the label is cleared.
            StringBuilder Builder = new StringBuilder();
            if (TrackList != null && TrackList.Count() > 0)
            {
                double totalsize = 0;
                foreach (Track t in TrackList)
                {
                    string TrackSizeMb = t.FileSize.TrackSizeMB;
                    if (!string.IsNullOrEmpty(TrackSizeMb))
                    {
                        // Each size string is converted and added up as megabytes; blank sizes are
                        // skipped rather than counted as zero.
                        totalsize += FileOperating.CalculateSize(TrackSizeMb);
                    }
                }
                Builder.Append(TrackList.ToList().Count.ToString());
                Builder.Append(" items,");
                // Totals above 1024 MB are shown in GB with one decimal, so 1536 MB becomes "1.5
                // GB". A total of exactly 1024 MB stays "1024 MB", and 512.5 stays "512.5 MB".
                if (totalsize > 1024)
                {
                    Builder.Append((totalsize / 1024).ToString("0.0"));
                    Builder.Append(" GB ");
                }
                else
                {
                    Builder.Append(totalsize.ToString());
                    Builder.Append(" MB");
                }
            }
            this.Dispatcher.Invoke(() =>
            {
                lblClew.Content = Builder;
            }
            );

        }


        #endregion

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            FolderDialogShow(ExportType.ExportPC.ToString());
        }

        #region FolderDialogShow
        private void FolderDialogShow(string ExportType)
        {
            // The selected grid rows are the tracks handed to the exporter; nothing is exported
            // without a selection.
            System.Collections.IList SelectList = DgPodData.SelectedItems;
            string FolderPath = "";
            if (Infinity != null && SelectList != null && SelectList.Count > 0)
            {
                #region FolderBrowserDialog
                System.Windows.Forms.FolderBrowserDialog SaveFileFolder = new System.Windows.Forms.FolderBrowserDialog();
                // The dialog result is ignored; a cancel leaves SelectedPath empty, so no export
                // starts.
                SaveFileFolder.ShowDialog();
                if (SaveFileFolder.SelectedPath != string.Empty)
                {
                    FolderPath = SaveFileFolder.SelectedPath;
                }
                #endregion

                if (!string.IsNullOrEmpty(FolderPath))
                {
                    // The exporter receives the folder, the selection and the device key, and the
                    // progress window drives it modally until it finishes.
                    AbstractProgress ShowPregress = new BooksExporter(FolderPath, SelectList, Infinity.ToString(), ParentWindow);
                    ProgressInfoFrm Progress = new ProgressInfoFrm(ShowPregress);
                    StatisticsTool.SetWindowOwner(Progress, ParentWindow);
                    Progress.ShowDialog();

                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }

        }
        #endregion

        private void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog OpenFilesPath = new Microsoft.Win32.OpenFileDialog();
            // Restricts the picker to epub and pdf files, matching the two media types
            // FilterMediaInfo keeps.
            string filterString = "iBooks(*.epub;*.pdf)|*.epub;*.pdf";
            OpenFilesPath.Filter = filterString;
            OpenFilesPath.Multiselect = true;
            if (OpenFilesPath.ShowDialog().Value)
            {
                string[] selecFiles = OpenFilesPath.FileNames;
                // Infinity is dereferenced here without a null check, so this action assumes the
                // page was built with a device key.
                AbstractProgress ShowPregress = new BookFileImporter(selecFiles, Infinity.ToString(), ParentWindow);
                ProgressInfoFrm Progress = new ProgressInfoFrm(ShowPregress);
                StatisticsTool.SetWindowOwner(Progress, ParentWindow);
                Progress.ShowDialog();
                // Runs after the modal import closes, so the rebuilt cache and grid include the
                // new books.
                FilterMediaInfo(MediaTypeInfo);
                ReBindListValueTool.ReCalculateReBindValue(Pod, MediaTypeInfo);
            }
        }

        #region Reload
        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            ReloadMediaInfo();
        }

        private void ReloadMediaInfo()
        {
            // The refresh runs inside a modal message window; the grid update happens later, in
            // OnRefreshCompleteSuccessEvent and RefreshDate.
            AbstractProcedure procedureReload = new RefreshIPod(Pod);
            msg = new MessageFrm(procedureReload);
            msg.CompleteSuccessEvent += OnRefreshCompleteSuccessEvent;
            StatisticsTool.SetWindowOwner(msg, ParentWindow);
            msg.ShowDialog();
        }

        private void OnRefreshCompleteSuccessEvent()
        {
            if (msg != null)
            {
                // The callback first fires one second later with a five second period, but
                // RefreshDate disposes the timer on its first run, so it runs only once.
                timerGetAlarms = new Timer(new TimerCallback(RefreshDate), null, 1000, 5000);
                // A damaged media database is reported right after the reload; the dialog goes
                // through the dispatcher because this event may be raised off the UI thread.
                if (Pod.iPod.MediaDamage)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        MessageFrm mess = new MessageFrm(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), Pod.DeviceInfo.DeviceName), true);
                        StatisticsTool.SetWindowOwner(mess, ParentWindow);
                        mess.ShowDialog();
                    });
                }
            }
        }

        private void RefreshDate(object state)
        {
            // Disposing first stops the five second period from firing the callback again.
            timerGetAlarms.Dispose();
            timerGetAlarms = null;
            // Timer callbacks run on a pool thread, so all UI work and the device refresh are
            // marshalled to the UI thread.
            this.Dispatcher.Invoke(() =>
            {
                msg.Close();
                try
                {
                    Pod.RefreshMusic();
                    // Puts the search type back to "All" so the reloaded list is not filtered by
                    // the old choice.
                    if (SearchMenu.Items != null && SearchMenu.Items.Count > 0)
                    {
                        foreach (var item in SearchMenu.Items)
                        {
                            MenuItem menu = item as MenuItem;
                            if (menu != null && menu.Header == (object)"All")
                            {
                                menu.IsChecked = true;
                                ChbMusicSearchStr = "All";
                            }
                            else
                            {
                                menu.IsChecked = false;
                            }
                        }

                    }

                    // Clearing the text raises TextChanged, which binds the old cache, and
                    // FilterMediaInfo then replaces it with the reloaded tracks.
                    txtSearch.Text = "";
                    FilterMediaInfo(MediaTypeInfo);
                }
                catch (CalrivioPodLib.Exceptions.OutOfDiskSpaceException ex)
                {
                    MessageFrm mess;
                    mess = new MessageFrm(string.Format(ResourceHelper.getInstence().GetMessage(ex.MessageId), ex.MsgParas), false, true);
                    StatisticsTool.SetWindowOwner(mess, ParentWindow);
                    mess.ShowDialog();

                }

            });

        }
        #endregion

        #region Delete&DeleteTracks
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            // A false result means the user declined to close the listed processes, and then
            // nothing is deleted.
            if (!CheckAirSyncProcess())
            {
                return;
            }
            System.Collections.IList SelectList = DgPodData.SelectedItems;
            if (SelectList != null && SelectList.Count > 0)
            {
                // Deletion only proceeds when the confirmation window reports OK in FirmResult.
                ConfirmFrm cf = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ITIP010"), ResourceHelper.getInstence().GetMessage("ITIP004"), ConfirmButton.OKCancel, ConfirmIcon.Information);
                StatisticsTool.SetWindowOwner(cf, ParentWindow);
                cf.ShowDialog();
                if (cf.FirmResult)
                {
                    DeleteTracks(SelectList);
                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }

        }

        private bool CheckAirSyncProcess()
        {
            // Processes are only checked for devices flagged IsAirSync; other devices always pass.
            if (Pod.DeviceInfo.IsAirSync)
            {
                List<ProcessEntry> ProcessList = WinProcessHelper.GetUsedProcess();
                if (ProcessList != null && ProcessList.Count > 0)
                {

                    StringBuilder sb = new StringBuilder();
                    int i = 0;
                    foreach (ProcessEntry p in ProcessList)
                    {
                        // Names are compared in lower case, so "ath.exe" is excluded in any letter
                        // case, both when counting and when killing.
                        if (p.Processname.ToLower() != "ath.exe")
                        {
                            i++;
                            sb.Append(p.Processname + " ");
                        }
                    }
                    // If every listed process was excluded, there is nothing to ask about and
                    // deletion may go ahead.
                    if (i == 0)
                    {
                        return true;
                    }
                    ConfirmFrm cf = new ConfirmFrm(ResourceHelper.getInstence().GetMessage("ESYS003", sb.ToString().TrimEnd()), "Notify", ConfirmButton.OKCancel, ConfirmIcon.Error);
                    StatisticsTool.SetWindowOwner(cf, ParentWindow);
                    cf.ShowDialog();
                    if (cf.FirmResult)
                    {
                        // On OK, every listed process except the excluded name is killed and the
                        // method returns true.
                        foreach (ProcessEntry p in ProcessList)
                        {

                            if (p.Processname.ToLower() != "ath.exe")
                            {
                                WinProcessHelper.KillProc(p.Pid);
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }

                }
            }
            return true;
        }

        private void DeleteTracks(System.Collections.IList TrackList)
        {
            // The delete procedure gets the selection, filter and device, and the modal window
            // runs it; the grid updates only from OnCompleteSuccessEvent.
            AbstractProcedure procedureDel = new DeleteTrack(TrackList, MediaTypeInfo, Pod);
            delTrackDiag = new MessageFrm(procedureDel);
            delTrackDiag.CompleteSuccessEvent += OnCompleteSuccessEvent;
            StatisticsTool.SetWindowOwner(delTrackDiag, ParentWindow);
            delTrackDiag.ShowDialog();
        }

        private void OnCompleteSuccessEvent()
        {
            // Marshalled to the UI thread because the completion event may come from the worker
            // running the procedure.
            this.Dispatcher.Invoke(() =>
            {
                if (delTrackDiag != null)
                {
                    delTrackDiag.Close();
                }
                // Rebuilds the cache from the device, so the deleted rows leave the grid and the
                // size total.
                FilterMediaInfo(MediaTypeInfo);
                ReBindListValueTool.ReCalculateReBindValue(Pod, MediaTypeInfo);
            }
            );

        }

        #endregion
        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The grid gets whatever height remains after the toolbar and status bar, for example
            // 600 − 30 − 40 = 530.
            double DgHeight = e.NewSize.Height - SpBtmTips.ActualHeight - TopToolButton.ActualHeight;
            DgPodData.Height = DgHeight;
            CentPage.Height = DgHeight;
            // Row count passed on at 22 pixels per row, so a height of 530 gives
            // Convert.ToInt32(24.09) = 24.
            StatisticsTool.CreateDataGridCanvas(DgPanel, DgPodData, Convert.ToInt32(DgHeight / 22));
        }

        #region 搜索
        /// <summary>
        /// 加载搜索选项
        /// </summary>
        private void LoadSearchComboBox()
        {
            // If the resource returns null, the menu stays empty and ChbMusicSearchStr keeps its
            // value, which blocks all searches while it is empty.
            List<string> SearchTitles = GetResourceLang.GetMusicSearchType();
            SearchMenu.Items.Clear();
            if (SearchTitles != null)
            {
                MenuItem item = new MenuItem();
                item.Header = "All";
                item.Click += new RoutedEventHandler(OnChbSearchType_Click);
                // "All" starts checked, and IsContains treats it as matching any of the three
                // fields.
                item.IsChecked = true;
                SearchMenu.Items.Add(item);
                ChbMusicSearchStr = "All";
                foreach (var title in SearchTitles)
                {
                    MenuItem subitem = new MenuItem();
                    subitem.Header = title;
                    subitem.Click += new RoutedEventHandler(OnChbSearchType_Click);
                    SearchMenu.Items.Add(subitem);
                }
            }
        }

        private void OnChbSearchType_Click(object sender, RoutedEventArgs e)
        {
            MenuItem Item = (MenuItem)sender;
            object TextMusicSearch = Item.Header;
            // The check marks only change when a different type is chosen, but the search below
            // always reruns with the current text.
            if (TextMusicSearch != null && TextMusicSearch.ToString() != ChbMusicSearchStr)
            {
                ChbMusicSearchStr = TextMusicSearch.ToString();
                ItemCollection menus = SearchMenu.Items;
                if (menus != null)
                {
                    foreach (var menu in menus)
                    {
                        MenuItem menuitem = (MenuItem)menu;
                        if (menuitem.Header.ToString() == ChbMusicSearchStr)
                        {
                            menuitem.IsChecked = true;
                        }
                        else
                        {
                            menuitem.IsChecked = false;
                        }
                    }
                }

            }
            string SearchText = txtSearch.Text;
            SearchInfo(SearchText);
        }


        private void Arrow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Both the search icon and the arrow open the same menu, anchored below the arrow.
            SearchMenu.PlacementTarget = Arrow;
            SearchMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            SearchMenu.IsOpen = true;
        }

        private bool SearchStringOf(string ValidateString, string SearchString)
        {
            // Case-insensitive under the current culture, so "moby" matches "Moby Dick" at index 0
            // and returns true.
            int index = ValidateString.IndexOf(SearchString, StringComparison.CurrentCultureIgnoreCase);
            if (index >= 0)
            {
                return true;
            }
            return false;
        }

        private Predicate<Track> IsContains(string SearchText, string Type)
        {
            Predicate<Track> predicate = null;
            // Only the exact headers "Name", "Author" and "Genre" search a single field; "All" and
            // any other header fall to the default, which matches on any of the three.
            switch (Type)
            {
                case "Name":
                    predicate = track => SearchStringOf(track.Title, SearchText);
                    break;
                case "Author":
                    predicate = track => SearchStringOf(track.Artist, SearchText);
                    break;
                case "Genre":
                    predicate = track => SearchStringOf(track.Genre, SearchText);
                    break;
                default:
                    predicate = track => SearchStringOf(track.Genre, SearchText) || SearchStringOf(track.Artist, SearchText) || SearchStringOf(track.Title, SearchText);
                    break;
            }
            return predicate;
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Setting the same text again does not trigger a second search.
            if (SourceSearchText != txtSearch.Text)
            {
                SourceSearchText = txtSearch.Text;
                SearchInfo(SourceSearchText);
            }
        }

        private void SearchInfo(string SearchText)
        {
            // Empty text shows the whole cache again; otherwise the cache is filtered by the
            // chosen search type and the result is bound with its own size total.
            if (!string.IsNullOrEmpty(SearchText))
            {
                // When the cache is null or empty, or no search type is set, the grid is left as
                // it is.
                if (!string.IsNullOrEmpty(ChbMusicSearchStr) && TrackListFindAll != null && TrackListFindAll.Count() > 0)
                {
                    Predicate<Track> IsConditional = IsContains(SearchText, ChbMusicSearchStr);
                    List<Track> FindTrackList = TrackListFindAll.FindAll(IsConditional);
                    BindingDataGrid(FindTrackList);
                }
            }
            else
            {
                BindingDataGrid(TrackListFindAll);
            }
        }

        #endregion

        #region DgPodData_Sorting
        private void DgPodData_Sorting(object sender, Microsoft.Windows.Controls.DataGridSortingEventArgs e)
        {
            // Only the Size column is sorted here; other columns keep the grid's default sorting
            // because Handled stays false for them.
            if (e.Column.SortMemberPath == "Size")
            {
                Microsoft.Windows.Controls.DataGridColumn column = e.Column;
                e.Handled = true;
                // A column that is unsorted or descending becomes ascending, and an ascending one
                // becomes descending, so repeated clicks alternate.
                ListSortDirection direction = (column.SortDirection != ListSortDirection.Ascending) ? ListSortDirection.Ascending : ListSortDirection.Descending;
                column.SortDirection = direction;
                // A custom comparer on the default view sorts the bound list in place without
                // rebinding.
                ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(DgPodData.ItemsSource);
                System.Collections.IComparer MySort = new TimeComparer(direction, 1);
                lcv.CustomSort = MySort;
            }
        }
        #endregion

        private void FileExist_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is StackPanel)
            {
                StackPanel Sp = sender as StackPanel;
                // Tag holds the bound IsFileExist value; Convert.ToBoolean turns a null Tag into
                // false, so that row shows the damage icon.
                bool IsFileExist = Convert.ToBoolean(Sp.Tag);
                Image img = new Image();
                img.Width = 10;
                img.Height = 10;
                if (IsFileExist)
                {
                    // The relative image paths resolve against the page's location in the
                    // application.
                    img.Source = new BitmapImage(new Uri("../Resource/Image/intact.png", UriKind.Relative));
                }
                else
                {
                    img.Source = new BitmapImage(new Uri("../Resource/Image/damage.png", UriKind.Relative));
                }
                Sp.Children.Clear();
                Sp.Children.Add(img);
            }
        }

        private void DgPodData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Counts the rows that are currently selected, updated on every selection change.
            selectrows = DgPodData.SelectedItems.Count;
        }

        private void DgPodData_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
           
        }
    }
}
