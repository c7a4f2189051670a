/*
 * Builds the post-transfer result view state once, from the constructor. BackToSimpleResultView
 * first sets the summary panels to match the license. CreateTransferResult then reads the shared
 * ResultDataManager singleton, counts transferred and skipped items and fills AllSkippedItems with
 * a localized reason for each. On the UI dispatcher, a data template is picked from the result
 * type and skip count. Paid users get the summary object added to ResultCollection. Free users get
 * Title and Detail TextBlocks built from localized headers, where each '~' becomes a hyperlink,
 * and the skip links and SkipsCommand switch to the detailed list through ShowDetailResult.
 */
using CalrivioPodLib.Transfer.ResultData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using TransferUI.Utilities;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class ResultViewModel : ViewModelBase
    {
        /// <summary>
        /// Window that hosts the embedded web page, toggled with the panels. The field has no
        /// initializer, so it is still null while the constructors run, and the initial
        /// BackToSimpleResultView call skips the web page.
        /// </summary>
        public TransferUI.View.Windows.ResultWinodw resultWin;

        private string _templateName = "";
        /// <summary>
        /// Localized title header chosen by skip count. Each '~' in it marks where a count link is
        /// placed: the first marks the transferred count, the second the skipped count.
        /// </summary>
        private string _titleHeader = "";
        /// <summary>
        /// Filled in LoadFreeResultData from the ResultWindow_result_5 resource; its '~' markers
        /// become the detail hyperlinks built by CreateDetail.
        /// </summary>
        private string _detailHeader = "";
        private Visibility _freePanelVisible = Visibility.Collapsed;
        private Visibility _listViewVisible = Visibility.Collapsed;
        private ResultDetailViewModel resultDetailVM = null;
        private bool _isClone = false;
        private string _freeRemark = "";

        /// <summary>
        /// Built only for free users, in LoadFreeResultData; they stay null on the paid path.
        /// </summary>
        private TextBlock _title;
        private TextBlock _detail;

        private ObservableCollection<ResultDetailViewModel> _resultCollection = new ObservableCollection<ResultDetailViewModel>();
        private ObservableCollection<ResultItemInfoViewModel> _allSkippedItems = new ObservableCollection<ResultItemInfoViewModel>();

        public string TemplateName
        {
            get { return _templateName; }
            set
            {
                _templateName = value;
                this.OnPropertyChanged("TemplateName");
            }
        }

        public TextBlock Title
        {
            get { return _title; }
            set
            {
                _title = value;
                this.OnPropertyChanged("Title");
            }
        }

        public TextBlock Detail
        {
            get { return _detail; }
            set
            {
                _detail = value;
                this.OnPropertyChanged("Detail");
            }
        }

        public Visibility FreePanelVisible
        {
            get { return _freePanelVisible; }
            set
            {
                _freePanelVisible = value;
                this.OnPropertyChanged("FreePanelVisible");
            }
        }
        private Visibility _proPanelVisible;
        public Visibility ProPanelVisible
        {
            get { return _proPanelVisible; }
            set
            {
                _proPanelVisible = value;
                this.OnPropertyChanged("ProPanelVisible");
            }
        }


        public Visibility ListViewVisible
        {
            get { return _listViewVisible; }
            set
            {
                _listViewVisible = value;
                this.OnPropertyChanged("ListViewVisible");
            }
        }

        private Visibility _isUnregisterResultVisiable;
        public Visibility IsUnregisterResultVisiable
        {
            get { return _isUnregisterResultVisiable; }
            set
            {
                _isUnregisterResultVisiable = value;
                this.OnPropertyChanged("IsUnregisterResultVisiable");
            }
        }

        private Visibility _isRegisterResultVisiable;
        public Visibility IsRegisterResultVisiable
        {
            get { return _isRegisterResultVisiable; }
            set
            {
                _isRegisterResultVisiable = value;
                this.OnPropertyChanged("IsRegisterResultVisiable");
            }
        }

        public string FreeRemark
        {
            get { return _freeRemark; }
            set
            {
                _freeRemark = value;
                this.OnPropertyChanged("FreeRemark");
            }
        }

        /// <summary>
        /// Every read returns a fresh RelayCommand that restores the summary panels through
        /// BackToSimpleResultView.
        /// </summary>
        public ICommand BackToSimpleResultViewCommand
        {
            get
            {
                return new RelayCommand(new Action<object>(param =>
                {
                    this.BackToSimpleResultView();
                }));
            }
            set { _backToSimpleResultViewCommand = value; }
        }

        /// <summary>
        /// Holds the count followed directly by the Messsage_items text with no space between, so 3
        /// skipped items give "3" plus that text.
        /// </summary>
        public string AllSkippedCount
        {
            get { return _allSkippedCount; }
            set
            {
                _allSkippedCount = value;
                this.OnPropertyChanged("AllSkippedCount");
            }
        }

        public ObservableCollection<ResultDetailViewModel> ResultCollection
        {
            get { return _resultCollection; }
            set
            {
                _resultCollection = value;
                this.OnPropertyChanged("ResultCollection");
            }
        }

        public ObservableCollection<ResultItemInfoViewModel> AllSkippedItems
        {
            get { return _allSkippedItems; }
            set
            {
                _allSkippedItems = value;
                this.OnPropertyChanged("AllSkippedItems");
            }
        }

        private ICommand _backToSimpleResultViewCommand;

        private string _allSkippedCount;
        /// <summary>
        /// Other is the default, which falls through to the Trans* templates; Clone and Merge pick
        /// their own templates in InitResultDataInfo.
        /// </summary>
        private ResultEnum resultType = ResultEnum.Other;
        /// <summary>
        /// Loads the result data at once, so ResultDataManager must already hold the finished
        /// transfer's collections and total when this runs.
        /// </summary>
        public ResultViewModel()
        {
            InitResultDataInfo();
        }

        public ResultViewModel(ResultEnum resultEnum)
        {
            this.resultType = resultEnum;
            InitResultDataInfo();
        }

        /// <summary>
        /// Shows the summary view: it hides the detailed list and shows the pro or free panel
        /// depending on the license.
        /// </summary>
        private void BackToSimpleResultView()
        {
            if (resultWin != null)
            {
                this.resultWin.ControlWebPageVisibility(Visibility.Visible);
            }

            this.ListViewVisible = Visibility.Collapsed;
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
            {
                this.ProPanelVisible = Visibility.Visible;
                this.FreePanelVisible = Visibility.Collapsed;
            }
            else
            {
                this.ProPanelVisible = Visibility.Collapsed;
                this.FreePanelVisible = Visibility.Visible;
                string productName = ToolsHelperView.GetProductName();
                // The resource text carries a format placeholder that receives the product name;
                // the remark is rebuilt every time a free user returns to the summary.
                FreeRemark = string.Format(LanguageResManager.GetResourceValue("resultView_id_8"), productName);
            }
        }

        /// <summary>
        /// Switches to the detailed skipped-items list: both panels are collapsed and the web page
        /// is hidden when a window is attached.
        /// </summary>
        private void ShowDetailResult()
        {
            this.ProPanelVisible = Visibility.Collapsed;
            this.FreePanelVisible = Visibility.Collapsed;
            this.ListViewVisible = Visibility.Visible;
            if (resultWin != null)
            {
                this.resultWin.ControlWebPageVisibility(Visibility.Collapsed);
            }
        }

        /// <summary>
        /// Order matters here. The panels are reset first, then the result is read, and then
        /// template and content are set on the dispatcher. Dispatcher.Invoke runs synchronously, so
        /// everything is in place when the constructor returns.
        /// </summary>
        private void InitResultDataInfo()
        {
            this.BackToSimpleResultView();
            // Cleared so that ResultCollection holds at most the one summary added below.
            ResultCollection.Clear();
            ResultDetailViewModel resultDetailVM = CreateTransferResult();


            System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                // The template depends on skips and type. For example, a Merge with 2 skipped or
                // failed items uses MergeSuccessOrSkipTemp, while a Merge with none uses
                // MergeAllSuccessTemp.
                if (resultDetailVM.TransferSkipedCount > 0)
                {
                    if (resultType == ResultEnum.Clone)
                    {
                        TemplateName = "CloneSuccessOrSkipTemp";
                    }
                    else if (resultType == ResultEnum.Merge)
                    {
                        TemplateName = "MergeSuccessOrSkipTemp";
                    }
                    else
                    {
                        TemplateName = "TransSuccessOrSkipTemp";
                    }

                    // This header goes with results that have skips; ResultWindow_result_4 below
                    // goes with results that have none. Either header feeds CreateTitle on the
                    // free path.
                    _titleHeader = LanguageResManager.GetResourceValue("ResultWindow_result_3");
                }
                else
                {
                    if (resultType == ResultEnum.Clone)
                    {
                        TemplateName = "CloneAllSuccessTemp";
                    }
                    else if (resultType == ResultEnum.Merge)
                    {
                        TemplateName = "MergeAllSuccessTemp";
                    }
                    else
                    {
                        TemplateName = "TransAllSuccessTemp";
                    }

                    _titleHeader = LanguageResManager.GetResourceValue("ResultWindow_result_4");
                }

                // Free users get formatted TextBlocks instead of the bound summary object, so
                // ResultCollection stays empty for them.
                if (ToolsHelper.RegisterInfo.SoftwareInfo.IsFreeProgram())
                {
                    LoadFreeResultData(resultDetailVM);
                }
                else
                {
                    ResultCollection.Add(resultDetailVM);
                }
            }));
        }

        /// <summary>
        /// Derives the counts from the shared result data and fills AllSkippedItems as a side
        /// effect. Skipped is the number of skipped entries plus the number of failed entries. For
        /// example, a total of 10 with 2 skipped and 1 failed gives 3 skipped and 7 transferred. A
        /// total of 0 forces the transferred count to 0, so it can never go negative.
        /// </summary>
        private ResultDetailViewModel CreateTransferResult()
        {
            ResultDetailViewModel resultVM = new ResultDetailViewModel();
            var resultData = ResultDataManager.getInstence();
            resultVM.TransferSkipedCount = resultData.SkipCollection.Count + resultData.FailedCollection.Count;
            if (resultData.TotalCount == 0)
            {
                resultVM.TransferedCount = 0;
            }
            else
            {
                resultVM.TransferedCount = resultData.TotalCount - resultVM.TransferSkipedCount;
            }
            // Opens the detailed list from the summary template's skip link.
            resultVM.SkipsCommand = new RelayCommand(new Action<object>(param =>
            {
                this.ShowDetailResult();
            }));

            // Failed entries are added before skipped ones, so they head the list.
            List<ResultModel> resultModels = new List<ResultModel>();
            resultModels.AddRange(resultData.FailedCollection);
            resultModels.AddRange(resultData.SkipCollection);
            foreach (ResultModel failedModel in resultModels)
            {
                ResultItemInfoViewModel allSkippedItemInfo = new ResultItemInfoViewModel();
                allSkippedItemInfo.ItemName = failedModel.ResultMessage;

                // The codes "0", "-1" and "-2" are not looked up: "-1" shows
                // ResultWindow_result_1, and "0" and "-2" show ResultWindow_result_2.
                if (failedModel.Reason == "0" || failedModel.Reason == "-1" || failedModel.Reason == "-2")
                {
                    allSkippedItemInfo.Status = failedModel.Reason == "-1" ? LanguageResManager.GetResourceValue("ResultWindow_result_1") : LanguageResManager.GetResourceValue("ResultWindow_result_2");
                }
                else
                {
                    // Any other Reason is treated as a resource key. On an empty lookup the code
                    // falls back to ResultWindow_result_2, because Reason cannot be "-1" in this
                    // branch.
                    string reason = LanguageResManager.GetResourceValue(failedModel.Reason);

                    if (string.IsNullOrEmpty(reason))
                    {
                        allSkippedItemInfo.Status = failedModel.Reason == "-1" ? LanguageResManager.GetResourceValue("ResultWindow_result_1") : LanguageResManager.GetResourceValue("ResultWindow_result_2");
                    }
                    else
                    {
                        switch (failedModel.Reason)
                        {
                            // These three messages contain a placeholder that receives the item's
                            // ResultMessage. If formatting throws, the raw resource text is kept
                            // instead.
                            case "Ex_Op_NotAllowed_File_Invalided":
                            case "Ex_OutOfDiskSpace":
                            case "MSG_TranResult_Skiped_Existed":
                                try
                                {
                                    allSkippedItemInfo.Status = string.Format(reason, failedModel.ResultMessage);
                                }
                                catch
                                {
                                    allSkippedItemInfo.Status = reason;
                                }
                                break;
                            default:
                                allSkippedItemInfo.Status = reason;
                                break;
                        }
                    }

                }

                AllSkippedItems.Add(allSkippedItemInfo);
            }

            // Computed after the loop, so it counts failed and skipped rows together.
            AllSkippedCount = AllSkippedItems.Count + LanguageResManager.GetResourceValue("Messsage_items");
            return resultVM;
        }

        /// <summary>
        /// Builds the free-user summary text. A count above 1 uses Messsage_items and any other
        /// count uses Messsage_item, so both 0 and 1 take the singular form, giving for example "0
        /// " plus the singular text.
        /// </summary>
        private void LoadFreeResultData(ResultDetailViewModel resultDetailVM)
        {
            _detailHeader = LanguageResManager.GetResourceValue("ResultWindow_result_5");

            string skippedFile = "";
            if (resultDetailVM.TransferSkipedCount > 1)
            {
                skippedFile = resultDetailVM.TransferSkipedCount + " " + LanguageResManager.GetResourceValue("Messsage_items");
            }
            else
            {
                skippedFile = resultDetailVM.TransferSkipedCount + " " + LanguageResManager.GetResourceValue("Messsage_item");
            }

            string transferedCount = "";
            if (resultDetailVM.TransferedCount > 1)
            {
                transferedCount = resultDetailVM.TransferedCount + " " + LanguageResManager.GetResourceValue("Messsage_items");
            }
            else
            {
                transferedCount = resultDetailVM.TransferedCount + " " + LanguageResManager.GetResourceValue("Messsage_item");
            }
            // Fresh TextBlocks must exist before CreateTitle and CreateDetail run, since both
            // write into them; assigning them also notifies the bindings.
            Title = new TextBlock();
            Detail = new TextBlock();

            List<string> titleResults = new List<string>();

            // List order follows marker order in the header: the transferred count fills the first
            // '~' and the skipped count the second.
            titleResults.Add(transferedCount);
            titleResults.Add(skippedFile);

            CreateTitle(_titleHeader, titleResults);

            List<string> detailResults = new List<string>();
            // One entry, used as the text of the detail hyperlink.
            detailResults.Add(LanguageResManager.GetResourceValue("ResultWindow_result_6"));

            CreateDetail(_detailHeader, detailResults);
        }

        /// <summary>
        /// Walks the header one character at a time. Plain text between markers becomes 12-point
        /// Runs, and each '~' becomes a Hyperlink whose 14-point content is results[n] for the n-th
        /// marker. The results list needs at least as many entries as there are markers. For
        /// example, "A ~ done, ~ skipped" with ["7 items","3 items"] yields Run "A ", link "7
        /// items", Run " done, ", link "3 items", Run " skipped".
        /// </summary>
        public void CreateTitle(string titleHeader, List<string> results)
        {
            Title.TextWrapping = System.Windows.TextWrapping.Wrap;

            titleHeader.Split('~');
            List<int> titleIndex = new List<int>();
            // Records the position of every marker; IndexOf below turns a position back into its
            // ordinal.
            for (int i = 0; i < titleHeader.Length; i++)
            {
                if (titleHeader[i] == '~')
                {
                    titleIndex.Add(i);
                }
            }

            StringBuilder textTemp = new StringBuilder();

            for (int i = 0; i < titleHeader.Length; i++)
            {
                if (titleIndex.Contains(i))
                {
                    // Flushes the pending text so the link lands after it, in reading order.
                    if (textTemp != null && textTemp.Length > 0)
                    {
                        Run runTemp = new Run(textTemp.ToString());
                        runTemp.FontSize = 12;
                        Title.Inlines.Add(runTemp);
                        textTemp.Clear();
                    }

                    int index = titleIndex.IndexOf(i);
                    Hyperlink hyperlinkTitle = new Hyperlink();

                    object resTemp = index;
                    // The first marker, the transferred count, gets the successlink style and no
                    // command. Every later marker gets the skiplink style and opens the detailed
                    // list.
                    if (index == 0)
                    {
                        resTemp = hyperlinkTitle.TryFindResource("successlink");
                    }
                    else
                    {
                        resTemp = hyperlinkTitle.TryFindResource("skiplink");
                        hyperlinkTitle.Command = new RelayCommand(new Action<object>(param =>
                        {
                            this.ShowDetailResult();
                        }));
                    }

                    // When the style key cannot be resolved or is not a Style, the default
                    // hyperlink look stays.
                    if (resTemp != null && resTemp is Style)
                    {
                        hyperlinkTitle.Style = resTemp as Style;
                    }

                    TextBlock txtTitle = new TextBlock();
                    txtTitle.Text = results[index];
                    txtTitle.FontSize = 14;
                    hyperlinkTitle.Inlines.Add(txtTitle);
                    Title.Inlines.Add(hyperlinkTitle);
                }
                else
                {
                    textTemp.Append(titleHeader[i]);
                }
            }

            // Flushes any text after the last marker, or the whole header when it has no '~'.
            if (textTemp != null && textTemp.Length > 0)
            {
                Run runTemp = new Run(textTemp.ToString());
                runTemp.FontSize = 12;
                Title.Inlines.Add(runTemp);
                textTemp.Clear();
            }
        }

        /// <summary>
        /// Builds the free-user detail line in the same marker-splitting way as CreateTitle, with
        /// 11-point text. The hyperlinks take their text from details by marker ordinal and open
        /// the web page whose address is stored in the resources.
        /// </summary>
        public void CreateDetail(string detailHeader, List<string> details)
        {
            Detail.TextWrapping = System.Windows.TextWrapping.Wrap;

            this._detailHeader.Split('~');

            List<int> titleIndex = new List<int>();
            for (int i = 0; i < _detailHeader.Length; i++)
            {
                if (_detailHeader[i] == '~')
                {
                    titleIndex.Add(i);
                }
            }

            StringBuilder textTemp = new StringBuilder();
            for (int i = 0; i < this._detailHeader.Length; i++)
            {
                if (titleIndex.Contains(i))
                {
                    if (textTemp != null && textTemp.Length > 0)
                    {
                        Run runTemp = new Run(textTemp.ToString());
                        runTemp.FontSize = 11;
                        Detail.Inlines.Add(runTemp);
                        textTemp.Clear();
                        int index = titleIndex.IndexOf(i);
                        Hyperlink hyperlinkTip = new Hyperlink();

                        object resTemp = hyperlinkTip.TryFindResource("generallink");

                        if (resTemp != null && resTemp is Style)
                        {
                            hyperlinkTip.Style = resTemp as Style;
                        }

                        SolidColorBrush brush = new SolidColorBrush();
                        // A local Foreground takes precedence over the style's value in WPF, so
                        // this fixed opaque colour wins over generallink.
                        brush.Color = System.Windows.Media.Color.FromArgb(255, 38, 38, 255);
                        hyperlinkTip.Foreground = brush;


                        // The link text is kept in Tag and shown through an inner TextBlock with a
                        // 20-unit line height.
                        hyperlinkTip.Tag = details[index];
                        TextBlock txtTip = new TextBlock();
                        txtTip.LineHeight = 20;
                        txtTip.Text = hyperlinkTip.Tag.ToString();
                        txtTip.FontSize = 12;
                        hyperlinkTip.Inlines.Add(txtTip);
                        hyperlinkTip.Command = new RelayCommand(new Action<object>(param =>
                        {
                            this.OpenFaceBookWebPage();
                        }));

                        Detail.Inlines.Add(hyperlinkTip);
                    }
                }
                else
                {
                    textTemp.Append(this._detailHeader[i]);
                }
            }

            // The trailing text also sets the line height of the whole Detail block to 20.
            if (textTemp != null && textTemp.Length > 0)
            {
                Run runTemp = new Run(textTemp.ToString());
                runTemp.FontSize = 11;
                Detail.LineHeight = 20;
                Detail.Inlines.Add(runTemp);
                textTemp.Clear();
            }
        }

        /// <summary>
        /// Reads the page address from the calriVioFacebook_Url resource key and hands it to
        /// ToolsHelperView.OpenWebPage.
        /// </summary>
        public void OpenFaceBookWebPage()
        {
            string url = LanguageResManager.GetResourceValue("calriVioFacebook_Url");
            ToolsHelperView.OpenWebPage(url);
        }
    }
}
