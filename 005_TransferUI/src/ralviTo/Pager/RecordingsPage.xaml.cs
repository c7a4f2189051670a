/*
 * Lists a device's voice recordings in a grid and lets the user reload, delete, sort and export
 * them. The device object is found through the key passed to the constructor, and its file-system
 * provider is cast to IPhone for every read and delete. ReadRecording is the single refresh path:
 * it replaces the grid source and the summary label, and delete and reload both call it. Reload
 * starts on a background delegate but marshals its work back to the dispatcher, then a one-shot
 * timer closes the message it showed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using ralviTo.Classes.ResManager;
using IPhoneConnector;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.Recordings;
using ralviTo.Classes;
using ralviTo.Dialog;
using ToolsHelper.Tool;
using CalrivioPodLib.Parsers;
namespace ralviTo.Pager
{
    public partial class RecordingsPage : Page
    {
        /// <summary>
        /// Exists so ReloadMediaInfo can start ThreadFunc with BeginInvoke and get its completion
        /// through an AsyncCallback.
        /// </summary>
        private delegate Int32 FuncDicHanlder();
        #region Variables and Properties
        private CIPod Pod;
        private RecordingEntry RecordingItem;
        private List<RecordingEntry> RecodingList;
        private List<String> ChbSearchList;
        /// <summary>
        /// Key object whose ToString is used both to look up the CIPod and to hand to the exporter;
        /// when null, the page loads nothing and export is refused.
        /// </summary>
        private Object Infinity;
        private Int32 selectrows;
        private Window ParentWindow;
        private Boolean isLoadPage;
        /// <summary>
        /// Message window from the last reload, kept so the timer callback can close it.
        /// </summary>
        private MessageFrm msg;
        /// <summary>
        /// Created per reload and disposed by its own first callback, so it fires only once.
        /// </summary>
        System.Threading.Timer timerGetAlarms;
        #endregion
        #region Constructors
        public RecordingsPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Tag is checked again by AsWindow on every Loaded, so a Tag assigned after construction
        /// still sets ParentWindow.
        /// </summary>
        public RecordingsPage(Object _infinity)
        {
            this.Infinity = _infinity;
            InitializeComponent();
            if (this.Tag!=null&&this.Tag is Window)
            {
                ParentWindow = this.Tag as Window;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// isLoadPage limits the device lookup and first read to the first Loaded event, since
        /// Loaded can fire again when the page re-enters the visual tree.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AsWindow();
            if (Infinity != null && !isLoadPage)
            {
                Pod = CIPodManager.getInstence().GetCIPodByKey(this.Infinity.ToString());
                ReadRecording();
                isLoadPage = true;
            }
        }
        private void AsWindow()
        {
            if (this.Tag != null && this.Tag is Window)
            {
                ParentWindow = this.Tag as Window;
            }
        }
        /// <summary>
        /// Returns an empty string for a null or empty list. For three entries, the text is "3
        /// items," followed directly by the summed time string and then the summed size string,
        /// with no separator added between them.
        /// </summary>
        private String StatisticeRecord(List<RecordingEntry> RecordList)
        {
            StringBuilder tip = new StringBuilder();
            if (RecordList != null && RecordList.Count > 0)
            {
                Int64 Timelength=0;
                Int64 Sizelength = 0;
                foreach(var record in RecordList)
                {
                    Timelength += (Int64)record.Timelength;
                    Sizelength += record.Sizelength;
                }
                tip.Append(RecordList.Count.ToString());
                tip.Append(" items,");
                tip.Append(Helpers.GetTimeString(Timelength,true));
                tip.Append(CommonTools.GetFileSizeString(Sizelength,2));
            }
            return tip.ToString() ;
        }
        /// <summary>
        /// When the provider is null, the list, grid and label keep their previous contents. A
        /// provider of another type makes the cast throw.
        /// </summary>
        private void ReadRecording()
        {
            Object provider = Pod != null ? Pod.FileSystem.GetProvider() : null;
            if (provider != null)
            {
                IPhone iphone = (IPhone)provider;
               
                // The grid is bound straight to this list, so sorting later works on the default
                // view of this same instance.
                RecodingList = Pod.GetRecordingList(iphone);
                lblClew.Content= StatisticeRecord(RecodingList);
                DgRecording.ItemsSource = RecodingList;
            }
        }
        /// <summary>
        /// The selection is checked before the dialog opens. A new FolderBrowserDialog starts with
        /// an empty SelectedPath, so cancelling leaves OutPath empty and nothing is exported.
        /// </summary>
        private void FolderDialogShow()
        {
            System.Collections.IList list= DgRecording.SelectedItems;

            String OutPath = "";
            if (Infinity != null && list != null && list.Count>0)
            {
                var fdg = new System.Windows.Forms.FolderBrowserDialog();
                fdg.ShowDialog();
                if (fdg.SelectedPath != string.Empty)
                {
                    OutPath = fdg.SelectedPath;
                }
                if (!string.IsNullOrEmpty(OutPath))
                {
                    // The exporter receives the grid's selected-items list itself, together with
                    // the device key and the target folder, and runs inside the modal progress
                    // window.
                    ralviTo.Classes.ProgressMessage.AbstractProgress ExpProgress = new ralviTo.Classes.ProgressMessage.RecordingExporter(this.Infinity.ToString(), OutPath,list,ParentWindow);
                    ProgressInfoFrm msg = new ProgressInfoFrm(ExpProgress);
                    StatisticsTool.SetWindowOwner(msg, ParentWindow);
                    msg.ShowDialog();

                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
        }
       
        #endregion

        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            FolderDialogShow();
        }

        private void BtnReload_Click(object sender, RoutedEventArgs e)
        {
            ReloadMediaInfo();
        }
        /// <summary>
        /// ThreadFunc runs on a thread-pool thread, and OnComplete is then called on that worker
        /// thread.
        /// </summary>
        private void ReloadMediaInfo()
        {
            FuncDicHanlder MediaFunc = new FuncDicHanlder(ThreadFunc);
            AsyncCallback objCallBack = new AsyncCallback(this.OnComplete);
            MediaFunc.BeginInvoke(objCallBack, null);
        }
        private int ThreadFunc()
        {
            // Dispatcher.Invoke is synchronous, so ThreadFunc returns, and OnComplete runs, only
            // after this lambda, including msg.ShowDialog, has returned.
            this.Dispatcher.Invoke(new Action(() =>
            {
                this.ReadRecording();
                msg = new MessageFrm(ResourceHelper.getInstence().GetMessage("IREF002"), true);
                StatisticsTool.SetWindowOwner(msg, ParentWindow);
                OnRefreshCompleteSuccessEvent();
                msg.ShowDialog();
            }));
            return 0;
        }

        /// <summary>
        /// EndInvoke completes the asynchronous call and rethrows here any exception that
        /// ThreadFunc raised.
        /// </summary>
        void OnComplete(IAsyncResult Result)
        {
            System.Runtime.Remoting.Messaging.AsyncResult result = (System.Runtime.Remoting.Messaging.AsyncResult)Result;
            FuncDicHanlder caller = (FuncDicHanlder)result.AsyncDelegate;
            caller.EndInvoke(Result);
        }

        /// <summary>
        /// Due time 1000 ms and period 5000 ms. RefreshDate disposes the timer on its first tick,
        /// so it fires once, about one second later.
        /// </summary>
        private void OnRefreshCompleteSuccessEvent()
        {

            if (msg != null)
            {
                timerGetAlarms = new System.Threading.Timer(RefreshDate, null, 1000, 5000);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Close must be marshalled to the dispatcher because the
        /// window belongs to the UI thread.
        /// </summary>
        private void RefreshDate(object state)
        {
            timerGetAlarms.Dispose();
            timerGetAlarms = null;
            this.Dispatcher.Invoke(new Action(() =>
              {
                  this.msg.Close();
              }));
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // For example, a 600-high page with a 40-high menu and a 30-high tip bar gives 530.
            // 530 / 22 is about 24.09, which Convert.ToInt32 rounds to 24 rows for the background
            // canvas.
            Double PageHeitht = e.NewSize.Height - this.TopWpMenu.ActualHeight - this.SpBtmTips.ActualHeight;
            this.DgRecording.Height = PageHeitht;
            this.CentPage.Height = PageHeitht;
            StatisticsTool.CreateDataGridCanvas(DgPanel, DgRecording, Convert.ToInt32(PageHeitht / 22));
        }

        /// <summary>
        /// result stays 0 unless DeleteRecordingItem runs and reports deletions, so the success
        /// message and reload only follow an actual delete.
        /// </summary>
        private void BtnDelete_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Int32 result = 0;
            System.Collections.IList list= DgRecording.SelectedItems;
            if (list != null && list.Count > 0)
            {
                Dictionary<int, String> DicIds = new Dictionary<int, string>();
                foreach (var item in list)
                {
                    RecordingEntry record=item as RecordingEntry;
                    // A single selected entry with Timelength -1 shows a warning, empties the
                    // dictionary and stops the loop, so that whole batch deletes nothing.
                    if (record.Timelength == -1)
                    {
                        MessageFrm MsgExit = new MessageFrm(ResourceHelper.getInstence().GetMessage("ITIP057"), false,true);
                        StatisticsTool.SetWindowOwner(MsgExit, ParentWindow);
                        MsgExit.ShowDialog();
                        DicIds.Clear();
                        break;
                    }
                    // The dictionary is keyed by Z_PK, so Add throws if two selected entries share
                    // one.
                    DicIds.Add(record.Z_PK, record.Path);
                }
                if (DicIds != null && DicIds.Count > 0 && Pod != null)
                {
                    IPhone pod =Pod.FileSystem.GetProvider() as IPhone;
                    result = Pod.DeleteRecordingItem(pod, DicIds);
                }
            }
            else
            {
                StatisticsTool.NoSelectMessage(ParentWindow);
            }
            if (result > 0)
            {
                String message = ResourceHelper.getInstence().GetMessage("ICOM004") + "!\n"+ResourceHelper.getInstence().GetMessage("ITIP058");
                MessageFrm MsgSuccess = new MessageFrm(message, true,2000);
                StatisticsTool.SetWindowOwner(MsgSuccess, ParentWindow);
                MsgSuccess.ShowDialog();
                // Rereading refreshes both the grid and the count, time and size label after the
                // delete.
                ReadRecording();
            }
        }

        /// <summary>
        /// Only the Time and Size columns are handled here. Other columns keep the grid's default
        /// sorting.
        /// </summary>
        private void DgRecording_Sorting(object sender, Microsoft.Windows.Controls.DataGridSortingEventArgs e)
        {
            if (e.Column.SortMemberPath == "Time" || e.Column.SortMemberPath == "Size")
            {
                //Sort Order
                Int32 member = 0;
                if (e.Column.SortMemberPath == "Size")
                {
                    member = 1;
                }

                var dataGridColumn = e.Column;
                // Marking the event handled stops the grid from applying its own sort on top of
                // the custom comparer.
                e.Handled = true;
                // An unsorted or descending column becomes ascending, and an ascending column
                // becomes descending.
                var direction = (dataGridColumn.SortDirection != ListSortDirection.Ascending)
                                ? ListSortDirection.Ascending
                                : ListSortDirection.Descending;
                dataGridColumn.SortDirection = direction;

                // The default view of a List source is a ListCollectionView, whose CustomSort
                // takes an IComparer. When the view is empty, only the column's arrow changes.
                var lcv = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(DgRecording.ItemsSource);
                if (lcv != null && lcv.Count > 0)
                {
                    // member 0 selects Time ordering and member 1 selects Size ordering in the
                    // comparer.
                    System.Collections.IComparer currentComparer = new ralviTo.Classes.DataGridComparer.RecordingDateComparer(direction, member);
                    lcv.CustomSort = currentComparer;
                }
            }
        }

        private void DgRecording_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectrows = DgRecording.SelectedItems.Count;
        }

        private void DgRecording_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
