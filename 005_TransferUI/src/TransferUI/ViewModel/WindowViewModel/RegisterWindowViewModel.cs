/*
 * Builds the content of a registration dialog. The constructor picks localized trial-limit strings
 * by four inputs: whether a day limit applies, whether the trial has expired, the timing stage,
 * and clone or merge mode. It fills in the product name and the free-day or item counts from
 * ProgramValidTools, then hands the pieces to CreateLimitTitle and CreateLimitDetailInfo, which
 * build styled runs inside two TextBlocks the view shows. All of that runs on the application
 * dispatcher because those elements belong to the UI thread. RegisterProduct normalizes and
 * registers the entered code, then updates the main window through MainViewManager, while
 * PurchaseLicenceCommand opens a purchase page chosen from affiliate, personal-edition or
 * culture-based settings.
 */
namespace TransferUI.ViewModel.WindowViewModel
{
    using ToolsHelper.RegisterInfo;
    using ToolsHelper.SysLog;
    using System;
    using System.Threading;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using TransferUI.Utilities;
    using TransferUI.View.Windows.TransferControl;

    /// <summary>
    /// RegisterWindowViewModel
    /// </summary>
    public class RegisterWindowViewModel : ViewModelBase
    {
        #region private property
        /// <summary>
        /// Field initializers run before either constructor body, on the thread that creates the
        /// instance, so every resource string below is looked up once per instance and is ready
        /// before the dispatcher work starts.
        /// </summary>
        private string productName = ToolsHelperView.GetProductName();
        /// <summary>
        /// limit Day Title Header
        /// </summary>
        private string _limitDayTitleHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1");
        /// <summary>
        /// limit Day Title Tail
        /// </summary>
        private string _limitDayTitleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTitle_id_1_1");
        /// <summary>
        /// limit Day Detail Header
        /// </summary>
        private string _limitDayDetailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_1");
        /// <summary>
        /// limit Day Detail Tail
        /// </summary>
        private string _limitDayDetailTail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_1_1");
        /// <summary>
        /// limit Day Detail Clone Header
        /// </summary>
        private string _limitDayDetailCloneHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1");
        /// <summary>
        /// limit Day Detail Clone Tail
        /// </summary>
        private string _limitDayDetailCloneTail = LanguageResManager.GetResourceValue("RegisterWindow_limitCloneDetail_id_1_1");
        /// <summary>
        /// limit Day Detail Merge Header
        /// </summary>
        private string _limitDayDetailMergeHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1");
        /// <summary>
        /// limit Day Detail Merge Tail
        /// </summary>
        private string _limitDayDetailMergeTail = LanguageResManager.GetResourceValue("RegisterWindow_limitMergeDetail_id_1_1");
        /// <summary>
        /// limit Day Expired Title
        /// </summary>
        private string _limitDayExpiredTitle = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_2");
        /// <summary>
        /// limit Day expired Detail
        /// </summary>
        private string _limitDayExpiredDetail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_2");
        /// <summary>
        /// limit Count Title Header
        /// </summary>
        private string _limitCountTitleHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_3");
        /// <summary>
        /// limit Count Title Tail
        /// </summary>
        private string _limitCountTitleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_3_1");
        /// <summary>
        /// limit Count Detail Header
        /// </summary>
        private string _limitCountDetailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_3");
        /// <summary>
        /// limit Count Detail Tail
        /// </summary>
        private string _limitCountDetailTail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_3_1");
        /// <summary>
        /// limit Count Expired Title
        /// </summary>
        private string _limitCountExpiredTitle = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_4");
        /// <summary>
        /// limit Count expired Detail
        /// </summary>
        private string _limitCountExpiredTail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_4");

        /// <summary>
        /// limit Mixed Title Header
        /// </summary>
        private string _limitMixedTitleHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_5");
        /// <summary>
        /// limit Mixed Title Tail
        /// </summary>
        private string _limitMixedTitleTail = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_5_1");
        /// <summary>
        /// limit Mixed Detail Header
        /// </summary>
        private string _limitMixedDetailHeader = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_5");
        /// <summary>
        /// limit Mixed Detail Tail
        /// </summary>
        private string _limitMixedDetailTail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_5_1");
        /// <summary>
        /// limit Mixed Expired Title
        /// </summary>
        private string _limitMixedExpiredTitle = LanguageResManager.GetResourceValue("RegisterWindow_limitTilte_id_6");
        /// <summary>
        /// limit Mixed expired Detail
        /// </summary>
        private string _limitMixedExpiredDetail = LanguageResManager.GetResourceValue("RegisterWindow_limitDetail_id_6");

        #endregion

        #region public Property

        /// <summary>
        /// RegisterProduct writes the trimmed, upper-cased code back through this setter, so a
        /// binding to it sees the normalized value.
        /// </summary>
        private string _userLicenseCode;
        /// <summary>
        /// safe Input code
        /// </summary>
        public string UserLicenseCode
        {
            get { return _userLicenseCode; }
            set
            {
                _userLicenseCode = value;
                OnPropertyChanged("UserLicenseCode");
            }
        }

        /// <summary>
        /// Exposes a TextBlock element rather than a string. CreateLimitTitle edits the inlines of
        /// this same instance instead of replacing it, so those edits raise no PropertyChanged;
        /// only assigning a new TextBlock does.
        /// </summary>
        private System.Windows.Controls.TextBlock _limitTitle;
        /// <summary>
        /// alert the title string
        /// </summary>
        public System.Windows.Controls.TextBlock LimitTitle
        {
            get
            {
                return _limitTitle;
            }
            set
            {
                _limitTitle = value;
                OnPropertyChanged("LimitTitle");
            }
        }

        /// <summary>
        /// Filled the same way by CreateLimitDetailInfo: the content changes inside the existing
        /// instance, and only replacing the TextBlock raises a change notification.
        /// </summary>
        private System.Windows.Controls.TextBlock _limitDetail;
        /// <summary>
        /// alert the contect string
        /// </summary>
        public System.Windows.Controls.TextBlock LimitDetail
        {
            get
            {
                return _limitDetail;
            }
            set
            {
                _limitDetail = value;
                OnPropertyChanged("LimitDetail");
            }
        }

        /// <summary>
        /// Created on the dispatcher by both constructors. The full constructor also copies the
        /// clone and merge flags onto it.
        /// </summary>
        private ImageAdvertisementControl _advertisementControl;
        /// <summary>
        /// Gets or sets the advertisementControl.
        /// </summary>
        /// <value>The advertisementControl.</value>
        public ImageAdvertisementControl AdvertisementControl
        {
            get { return _advertisementControl; }
            set
            {
                _advertisementControl = value;
                this.OnPropertyChanged("AdvertisementControl");
            }
        }

        private bool _isCloseEnabled;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is close enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is close enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsCloseEnabled
        {
            get { return this._isCloseEnabled; }
            set
            {
                this._isCloseEnabled = value;
                this.OnPropertyChanged("IsCloseEnabled");
            }
        }

        /// <summary>
        /// Read by CreateLimitDetailInfo: while this is true, the count run is left out of the
        /// detail text even when a count is supplied.
        /// </summary>
        private bool _isClone;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is clone.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is clone; otherwise, <c>false</c>.
        /// </value>
        public bool IsClone
        {
            get { return this._isClone; }
            set
            {
                this._isClone = value;
                this.OnPropertyChanged("IsClone");
            }
        }

        /// <summary>
        /// The constructor sets this before choosing texts. Clone is tested first, so when both
        /// flags are true the clone texts are used.
        /// </summary>
        private bool _isMergeData;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is merge data.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is merge data; otherwise, <c>false</c>.
        /// </value>
        public bool IsMergeData
        {
            get { return this._isMergeData; }
            set
            {
                this._isMergeData = value;
                this.OnPropertyChanged("IsMergeData");
            }
        }

        private ICommand _purchaseLicenceCommand;
        /// <summary>
        /// the command for Purchase Licence
        /// </summary>
        public ICommand PurchaseLicenceCommand
        {
            // Every read builds a new RelayCommand whose action ignores its parameter and calls
            // PurchaseLicence.
            get
            {
                return new RelayCommand(Parameter =>
                {
                    PurchaseLicence();
                });
            }
            set { _purchaseLicenceCommand = value; }
        }
        #endregion
       
        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterWindowViewModel"/> class.
        /// </summary>
        public RegisterWindowViewModel()
        {
            // Dispatcher.Invoke is synchronous, so the controls exist by the time the constructor
            // returns. No limit text is built here, so both TextBlocks stay empty and IsClone
            // keeps its default of false.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this._advertisementControl = new View.Windows.TransferControl.ImageAdvertisementControl();

                this._limitTitle = new System.Windows.Controls.TextBlock();
                this._limitDetail = new System.Windows.Controls.TextBlock();
            }));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegisterWindowViewModel"/> class.
        /// </summary>
        /// <param name="timeLimit">if set to <c>true</c> [time limit].</param>
        /// <param name="isExpired">if set to <c>true</c> [is expired].</param>
        /// <param name="timingEnum"></param>
        public RegisterWindowViewModel(bool timeLimit, bool isExpired, TimingEnum timingEnum, bool isClone = false, bool isMerge = false)
        {
            // The TextBlocks, runs and advertisement control are UI objects, so they are created
            // and filled on the dispatcher thread. The constructor blocks until that work
            // finishes.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                this._advertisementControl = new View.Windows.TransferControl.ImageAdvertisementControl();
                this._advertisementControl.IsClone = isClone;
                this._advertisementControl.IsMerge = isMerge;
                // These are set before any CreateLimit call because CreateLimitDetailInfo reads
                // IsClone when deciding whether to show the count.
                IsClone = isClone;
                IsMergeData = isMerge;
                // The TextBlocks must exist before the CreateLimit calls below, which write
                // through LimitTitle and LimitDetail. The backing fields are set directly, so no
                // change notification is raised.
                this._limitTitle = new System.Windows.Controls.TextBlock();
                this._limitDetail = new System.Windows.Controls.TextBlock();

                // A local copy of the product name, read on the UI thread, fills every format
                // argument in the branches below.
                string productName = ToolsHelperView.GetProductName();
                ProgramValidTools programInfo = ProgramValidTools.getInstance();
                // A true timeLimit selects the day-based texts, which include FreeDays; false
                // selects the count-based texts that use LimitItems and FreeItems.
                if (timeLimit)
                {
                    switch (timingEnum)
                    {
                        // At the Startup stage every unexpired mode shows FreeDays in the title,
                        // and only normal mode adds LimitItems to the detail.
                        case TimingEnum.Startup://0
                            {
                                if (!isExpired)//not expired yet
                                {
                                    // Clone and merge pass null as the detail count, so the detail
                                    // holds only the header and the formatted tail.
                                    if (isClone)
                                    {
                                        string titleHeader = string.Format(_limitDayTitleHeader, productName);
                                        this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitDayTitleTail);

                                        string detailTail = string.Format(_limitDayDetailCloneTail, productName);
                                        this.CreateLimitDetailInfo(_limitDayDetailCloneHeader, null, detailTail);
                                    }
                                    else if (IsMergeData)
                                    {
                                        string titleHeader = string.Format(_limitDayTitleHeader, productName);
                                        this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitDayTitleTail);

                                        string detailTail = string.Format(_limitDayDetailMergeTail, productName);
                                        this.CreateLimitDetailInfo(_limitDayDetailMergeHeader, null, detailTail);
                                    }
                                    else
                                    {
                                        string titleHeader = string.Format(_limitDayTitleHeader, productName);
                                        this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitDayTitleTail);

                                        string detailTail = string.Format(_limitDayDetailTail, productName);
                                        // For example, with FreeDays 7 and LimitItems 20 the title
                                        // reads header, 7, tail and the detail reads header, 20,
                                        // formatted tail, with a space before each added piece.
                                        this.CreateLimitDetailInfo(_limitDayDetailHeader, programInfo.LimitItems.ToString(), detailTail);
                                    }
                                }
                                else//expired already
                                {
                                    // Passing null for both the count and the tail leaves the
                                    // title as the single formatted header run.
                                    if (isClone)
                                    {
                                        string titleHeader = string.Format(_limitDayExpiredTitle, productName);
                                        this.CreateLimitTitle(titleHeader, null, null);

                                        string detailTail = string.Format(_limitDayDetailCloneTail, productName);
                                        this.CreateLimitDetailInfo(_limitDayDetailCloneHeader, null, detailTail);
                                    }
                                    else if (IsMergeData)
                                    {
                                        string titleHeader = string.Format(_limitDayExpiredTitle, productName);
                                        this.CreateLimitTitle(titleHeader, null, null);

                                        string detailTail = string.Format(_limitDayDetailMergeTail, productName);
                                        this.CreateLimitDetailInfo(_limitDayDetailMergeHeader, null, detailTail);
                                    }
                                    else
                                    {
                                        string titleHeader = string.Format(_limitDayExpiredTitle, productName);
                                        this.CreateLimitTitle(titleHeader, null, null);
                                        // The product name fills both format arguments of the
                                        // expired detail, which becomes the whole detail text.
                                        string body = string.Format(_limitDayExpiredDetail, productName, productName);

                                        this.CreateLimitDetailInfo(body, null, null);
                                    }
                                }
                            } break;
                        // The PrepareT stage also checks the remaining free transfer items before
                        // choosing texts.
                        case TimingEnum.PrepareT://1
                            {
                                if (!isExpired)//not expired yet
                                {
                                    // Zero or a negative FreeItems counts as used up and leads to
                                    // the mixed expired texts.
                                    if (programInfo.FreeItems > 0)//Still free transfer count
                                    {
                                        if (isClone)
                                        {
                                            string titleHeader = string.Format(_limitDayTitleHeader, productName);
                                            this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitDayTitleTail);
                                            string detailTail = string.Format(_limitDayDetailCloneTail, productName);
                                            this.CreateLimitDetailInfo(_limitDayDetailCloneHeader, null, detailTail);
                                        }
                                        else if (IsMergeData)
                                        {
                                            string titleHeader = string.Format(_limitDayTitleHeader, productName);
                                            this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitDayTitleTail);

                                            string detailTail = string.Format(_limitDayDetailMergeTail, productName);
                                            this.CreateLimitDetailInfo(_limitDayDetailMergeHeader, null, detailTail);
                                        }
                                        else
                                        {
                                            // Normal mode here switches to the mixed strings:
                                            // FreeDays goes in the title and FreeItems in the
                                            // detail. For example, with 3 days and 5 items the
                                            // title reads header, 3, tail and the detail reads
                                            // header, 5, formatted tail.
                                            string titleHeader = string.Format(_limitMixedTitleHeader, productName);
                                            this.CreateLimitTitle(titleHeader, programInfo.FreeDays.ToString(), _limitMixedTitleTail);
                                            string detailTail = string.Format(_limitMixedDetailTail, productName, productName);
                                            this.CreateLimitDetailInfo(_limitMixedDetailHeader, programInfo.FreeItems.ToString(), detailTail);
                                        }
                                    }
                                    else//Not free transfer count
                                    {
                                        // The mixed expired title is passed without formatting,
                                        // unlike the day-limit titles.
                                        this.CreateLimitTitle(_limitMixedExpiredTitle, null, null);
                                        string detailTail = string.Format(_limitMixedExpiredDetail, productName, productName);
                                        this.CreateLimitDetailInfo(detailTail, null, null);
                                    }
                                }
                                else//expired already
                                {
                                    // Once expired at this stage, clone and merge get the same
                                    // day-expired texts as normal mode.
                                    string titleHeader = string.Format(_limitDayExpiredTitle, productName);
                                    this.CreateLimitTitle(titleHeader, null, null);
                                    string body = string.Format(_limitDayExpiredDetail, productName, productName);

                                    this.CreateLimitDetailInfo(body, null, null);
                                }
                                break;
                            }
                        // AfterT ignores isExpired and the mode: it always pairs the mixed expired
                        // title with the day-expired detail.
                        case TimingEnum.AfterT://2
                            {
                                this.CreateLimitTitle(_limitMixedExpiredTitle, null, null);
                                string body = string.Format(_limitDayExpiredDetail, productName, productName);
                                this.CreateLimitDetailInfo(body, null, null);
                            }break;
                        // Any other timing value adds no text, so both TextBlocks stay empty.
                        default:
                            break;
                    }
                }
                else
                {
                    // Reused as the formatted expired detail by two cases of the count-based
                    // switch.
                    string detailTail = "";

                    //Program validity is turned on, but the time is not turned on.
                    switch (timingEnum)
                    {
                        // The empty Startup case falls through, so Startup and PrepareT share the
                        // same count-based handling.
                        case TimingEnum.Startup://0
                        case TimingEnum.PrepareT://1
                            {
                                if (isExpired)
                                {
                                    this.CreateLimitTitle(_limitCountExpiredTitle, null, null);
                                    detailTail = string.Format(_limitCountExpiredTail, productName, productName);
                                    this.CreateLimitDetailInfo(detailTail, null, null);
                                }
                                else
                                {
                                    // The title shows LimitItems and the detail shows FreeItems.
                                    // For example, 20 and 12 give header, 20, tail and header, 12,
                                    // formatted tail. In clone mode CreateLimitDetailInfo drops
                                    // the 12.
                                    this.CreateLimitTitle(_limitCountTitleHeader, programInfo.LimitItems.ToString(), _limitCountTitleTail);
                                    string countDetailTail = string.Format(_limitCountDetailTail, productName, productName);
                                    this.CreateLimitDetailInfo(_limitCountDetailHeader, programInfo.FreeItems.ToString(), countDetailTail);
                                }
                                break;
                            }
                        case TimingEnum.AfterT://2
                            {
                                // AfterT shows the count-expired texts whatever isExpired says.
                                // This switch has no default, so other timing values leave both
                                // TextBlocks empty.
                                this.CreateLimitTitle(_limitCountExpiredTitle, null, null);
                                detailTail = string.Format(_limitCountExpiredTail, productName, productName);
                                this.CreateLimitDetailInfo(detailTail, null, null);
                                break;
                            }
                    }
                }
            }));
        }

        /// <summary>
        /// Register product with the input code.
        /// </summary>
        /// <returns>True, succeed to register.</returns>
        public bool RegisterProduct()
        {
            // Null or empty input returns false without a message. Input made only of spaces
            // passes this check and is trimmed to an empty code before registration.
            if (string.IsNullOrEmpty(this.UserLicenseCode))
            {
                return false;
            }

            // The normalized code is stored back through the property, so the value passed to
            // registration and the bound value match.
            this.UserLicenseCode = this.UserLicenseCode.Trim().ToUpper();

            bool isSucceed = ActivateTools.RegisterProgramData(this.UserLicenseCode);

            if (isSucceed)
            {
                // The global registered flag is changed only on success; a failed attempt leaves
                // it as it was.
                SoftwareInfo.IsRegister = isSucceed;//RegisterWindow Safe input the code.

                MainViewManager viewManager = MainViewManager.getInstence();
                // The main window's view model or window object may not exist yet. Each update is
                // skipped when its part is null, and the method still returns true.
                if (viewManager.MainWindowVM != null)
                {
                    viewManager.MainWindowVM.IsRegisterVisiable = System.Windows.Visibility.Collapsed;
                }
                if (viewManager.MainWindowObject != null)
                {
                    viewManager.MainWindowObject.SetWindowTitle();
                }

                return true;
            }
            else
            {
                // Only the failure path shows a message, a confirmation window with a single Ok
                // button. The empty-input case above returns false silently.
                ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("RegisterWindow_tip_2"), ButtonType.Ok);
                return false;
            }
        }

        /// <summary>
        /// Opens the buy page.
        /// </summary>
        private void PurchaseLicence()
        {
            // The product version from resources is the format argument for the affiliate address
            // and is the third argument of the default address.
            string version = LanguageResManager.GetResourceValue("Product_Version");

            string sourceURL = "";

            //Affiliate:
            if (AffiliateManage.IsAffiliate)
            {
                // The affiliate template is formatted with the version. If formatting throws, the
                // address is cleared so the default address below is used. An empty affiliate
                // template also falls through to the default.
                sourceURL=AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
                if (!string.IsNullOrEmpty(sourceURL))
                {
                    try
                    {
                        sourceURL = string.Format(sourceURL, version);
                    }
                    catch
                    {
                        sourceURL = "";
                    }
                }
            }
            else
            {
                // The personal flag is compared as the exact, case-sensitive text "true". When it
                // matches, a fixed checkout address is used.
                string isPersonal = LanguageResManager.GetResourceValue("IsPersonal");
                //Personal
                if (isPersonal == "true")
                {
                    sourceURL = "https://shopper.mycommerce.com/checkout/cart/add/39968-3?affiliate_id=YOUR_AFFILIATE_ID&ss_short_order=true";
                }
            }

            // Reached when the affiliate address is empty or failed to format, or when a
            // non-affiliate build is not personal.
            if (string.IsNullOrEmpty(sourceURL))
            {
                // The culture name of the current thread, such as "de-DE", is logged and used to
                // pick the domain of the default address.
                string systemLan=Thread.CurrentThread.CurrentCulture.Name;
                LogMessager.WriteInfo("systemLan:" + systemLan);
                string productName = ToolsHelperView.GetURLProductName();
                String domainName = ToolsHelperView.GetURLDomainName(systemLan);
                // The Buy_Url resource is formatted with the domain, the product name and the
                // version, in that order.
                sourceURL = string.Format(LanguageResManager.GetResourceValue("Buy_Url"), domainName, productName, version);
            }

            // Opens whichever address the steps above produced.
            ToolsHelperView.OpenWebPage(sourceURL);
        }

        /// <summary>
        /// Create the alert title string with header and limit number and tail.
        /// </summary>
        /// <param name="titleHeader">title Header</param>
        /// <param name="limitNumber">The limit number.</param>
        /// <param name="titleTail">title Tail.</param>
        public void CreateLimitTitle(string titleHeader, string limitNumber, string titleTail)
        {
            // The title header and tail use size 16, and the count uses a larger size and its own
            // brush so it stands out.
            Run header = new Run(titleHeader);
            header.FontSize = 16;

            // The count run is always created but is added only when limitNumber is non-empty.
            Run number = new Run(limitNumber);
            number.FontSize = 18;
            SolidColorBrush color = new SolidColorBrush();
            color.Color = Color.FromRgb(254, 136, 58);
            number.Foreground = color;

            // Setting Text to empty clears the previous inlines, so a second call replaces the
            // title instead of appending to it.
            LimitTitle.Text = string.Empty;

            Run tail = new Run(titleTail);
            tail.FontSize = 16;

            LimitTitle.Inlines.Add(header);
            // A separate space inline goes before each optional piece. For example, ("H", "7",
            // "T") gives "H 7 T", and ("H", null, null) gives just "H".
            if (!string.IsNullOrEmpty(limitNumber))
            {
                LimitTitle.Inlines.Add(" ");
                LimitTitle.Inlines.Add(number);
            }
            if (!string.IsNullOrEmpty(titleTail))
            {
                LimitTitle.Inlines.Add(" ");
                LimitTitle.Inlines.Add(tail);
            }
            // Wrapping lets long localized titles span several lines inside the dialog.
            LimitTitle.TextWrapping = TextWrapping.Wrap;
        }

        /// <summary>
        /// Create the limit detail info string with limit number and tail.
        /// </summary>
        /// <param name="detailHeader">Header.</param>
        /// <param name="limitNumber">limit Number.</param>
        /// <param name="detailTail">detail Tail.</param>
        public void CreateLimitDetailInfo(string detailHeader, string limitNumber, string detailTail)
        {
            // The header and the tail share one brush and size 12. The count gets size 14 and a
            // separate brush.
            Run header = new Run(detailHeader);
            SolidColorBrush headierColor = new SolidColorBrush();
            headierColor.Color = Color.FromRgb(109, 109, 109);
            header.Foreground = headierColor;
            header.FontSize = 12;

            Run number = new Run(limitNumber);
            number.FontSize = 14;
            SolidColorBrush color = new SolidColorBrush();
            color.Color = Color.FromRgb(245, 0, 0);
            number.Foreground = color;

            // Clears any earlier detail inlines so each call rebuilds the detail from scratch.
            LimitDetail.Text = string.Empty;

            Run tail = new Run(detailTail);
            tail.Foreground = headierColor;
            tail.FontSize = 12;
            LimitDetail.Inlines.Add(header);
            // The count is left out whenever IsClone is true, even if a count was passed. In the
            // count-based branch this drops FreeItems in clone mode.
            if (!IsClone && !string.IsNullOrEmpty(limitNumber))
            {
                LimitDetail.Inlines.Add(" ");
                LimitDetail.Inlines.Add(number);
            }
            if (!string.IsNullOrEmpty(detailTail))
            {
                LimitDetail.Inlines.Add(" ");
                LimitDetail.Inlines.Add(tail);
            }
            LimitDetail.TextWrapping = TextWrapping.Wrap;
            // A fixed line height of 23 keeps the spacing even when the wrapped detail mixes run
            // sizes 12 and 14.
            LimitDetail.LineHeight = 23;
        }
    }

}
