/*
 * Exports the notes, calendar events, bookmarks, browsing history or contacts held by a view model
 * into a comma-separated file. SaveGenerateFile drives the work. It asks the shared SingleTransfer
 * instance for the target path and then calls StartGenerateFiles, which dispatches on the category
 * to one Creat* method. That method pulls all or only the selected items from the view model, sets
 * the header and appends one escaped row per item to contentList. Every field value goes through
 * CovertSpecialChar, so commas and line breaks inside values never split columns or lines.
 * Unregistered copies have their rows cut to the free item limit before writing. contentList and
 * header are never cleared, so one instance serves a single save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TransferUI.Model;
using TransferUI.Utilities;
using CalrivioPodLib.Parsers.Information.Model;
using System.IO;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel;
using ToolsHelper.SysLog;
using TransferUI.ViewModel.ControlViewModel.Backup;
using CalrivioPodLib.Parsers.Information;
using CalrivioPodLib.Transfer.ResultData;
namespace TransferUI.Transfer
{
    /// <summary>
    /// 生成csv文件类，将信息进行操作。
    /// </summary>
    public class GenerateCsvFile 
    {
        /// <summary>
        /// 当前选中的菜单类型
        /// </summary>
        private MenuItemCategory category = MenuItemCategory.Other;
        /// <summary>
        /// Shared transfer state. It supplies the export and file paths, receives progress
        /// callbacks for each row, and holds the CurrentItems/TotalItems counters and the
        /// exceed-limit flag used while writing.
        /// </summary>
        private SingleTransfer singleT = SingleTransfer.GetInstance();
        /// <summary>
        /// Source of the rows. Its runtime type, checked in each Creat* method, decides which view
        /// model API is used; an unexpected type yields no rows.
        /// </summary>
        private TransferUI.ViewModel.ViewModelBase ViewModelObject;
        /// <summary>
        /// True exports every item of the view model, false only the selected ones.
        /// </summary>
        private bool generateAll = false;
        /// <summary>
        /// Finished CSV rows, one per exported item, filled by the Creat* methods and written after
        /// the header. Rows are only ever appended, so a second save on the same instance would
        /// write earlier rows again.
        /// </summary>
        private List<string> contentList = new List<string>();
        /// <summary>
        /// Column titles for the current category, set by CreateHeadLine just before rows are
        /// added. It stays empty if no rows were produced.
        /// </summary>
        private string header = "";        
        /// <summary>
        /// Only stores its arguments; all the work happens in SaveGenerateFile.
        /// </summary>
        public GenerateCsvFile(MenuItemCategory category, TransferUI.ViewModel.ViewModelBase viewModel,bool generateAll)
        {
            this.category = category;
            this.ViewModelObject = viewModel;
            this.generateAll = generateAll;
        }
        /// <summary>
        /// 根据GenerateAll获取数据并保存为csv文件
        /// </summary>
        public  void SaveGenerateFile()
        {
            // The path is resolved before any data is gathered, so a missing save path ends the
            // export without touching the view model.
            string exportPath = singleT.GetExportPath(category);
            string fileSavePath = singleT.GetGenarateFilePath(exportPath, GenerateEnum.Csv, category);
            if (string.IsNullOrEmpty(fileSavePath))
            {
                LogMessager.WriteInfo("Save File Path Is Null. Generate Csv Error.");
                return;
            }
            // Fills header and contentList. False means the category is unsupported, the view
            // model type did not match, or the view model returned no items.
            if (!this.StartGenerateFiles())
            {
                LogMessager.WriteInfo("Getting data returns null. Generate Csv Error.");
                return;
            }
            // Unregistered copies keep only the first FreeItems rows. For example, with 120 rows
            // and a limit of 50, rows 51 to 120 are dropped and the exceed flag is set on both
            // singletons so other code can see the cut.
            if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister )
            {
                ProgramValidTools proValidTools = ProgramValidTools.getInstance();
                if (this.contentList.Count > proValidTools.FreeItems)
                {
                    singleT.IsExceedLimit = true;
                    proValidTools.IsExceedLimit = singleT.IsExceedLimit;
                    this.contentList = this.contentList.GetRange(0, proValidTools.FreeItems);
                }
            }
            try
            {
                LogMessager.WriteInfo("Step:generate " + category.ToString());
                // Passing false overwrites any existing file. The header goes first so the column
                // titles line up with the field order built in the GetSingel* methods.
                using (StreamWriter sw = new StreamWriter(fileSavePath, false, Encoding.UTF8))
                {
                    sw.WriteLine(header);
                    
                    foreach (string content in this.contentList)
                    {                      
                        // Each row is reported before and after it is written, so the shared
                        // progress display advances one item per row.
                        singleT.OnprogressMessage(content);
                        sw.WriteLine(content);
                        singleT.OneItemCompleted(content);
                        // Stops once the shared counters report CurrentItems equal to TotalItems,
                        // so rows beyond that total are not written even if contentList holds
                        // more.
                        if (singleT.CurrentItems == singleT.TotalItems)
                        {
                            break;
                        }
                    }
                    sw.Close();
                    sw.Dispose();
                }
                LogMessager.WriteInfo("Step:generate " + category.ToString() + "over");
            }
            catch (IOException ex)
            {
                // Only IOException is handled here: the whole file is recorded as failed by its
                // path. Other exceptions propagate to the caller.
                LogMessager.WriteInfo("generate file error:" + ex.Message.ToString());
                ResultDataManager.getInstence().AddFailedToCollection(fileSavePath);
            }
        }

        /// <summary>
        /// Dispatches on the category to the matching builder. Any category not listed, including
        /// the default Other, returns false and no file is written.
        /// </summary>
        private bool StartGenerateFiles()
        {
            bool rslt = false;
            switch (category)
            {
                case MenuItemCategory.Notes:
                    rslt = CreatNoteInfo();
                    break;
                case MenuItemCategory.Calendar:
                    rslt = CreatCalendarInfo();
                    break;
                case MenuItemCategory.Bookmarks:
                    rslt = CreatSafariInfo();
                    break;
                case MenuItemCategory.SafariHistory:
                    rslt = CreatSafariHistoryInfo();
                    break;
                case MenuItemCategory.Contacts:
                    rslt = CreatContactInfo();
                    break;
            }
            return rslt;
        }

        #region  获取各个模块的数据

        /// <summary>
        /// 获取数据并合并成可以写入csv的格式
        /// </summary>
        private bool CreatNoteInfo()
        {
            // The live and backup note view models offer the same all/selected accessors, so the
            // list comes from whichever one ViewModelObject is.
            List<NoteItemViewModel> list = null;
            if (this.ViewModelObject is NoteViewModel)
            {
                NoteViewModel model = this.ViewModelObject as NoteViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else if (this.ViewModelObject is BackupNoteViewModel)
            {
                BackupNoteViewModel model = this.ViewModelObject as BackupNoteViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteViewModel or BackupNoteViewModel");
            }

            // A null or empty list returns false before the header is set. A non-empty list
            // returns true even if every row fails, which then yields a file holding only the
            // header.
            if (list != null && list.Count > 0)
            {
                CreateHeadLine(MenuItemCategory.Notes);
                foreach (NoteItemViewModel item in list)
                {
                    string itemInfo = GetSingelNoteInfo(item);
                    // An empty row is not written; the note title is recorded as failed instead.
                    if (!string.IsNullOrEmpty(itemInfo))
                    {
                        this.contentList.Add(itemInfo);
                    }
                    else
                    {

                        ResultDataManager rltDataMgr = ResultDataManager.getInstence();
                        rltDataMgr.AddFailedToCollection(item.NoteTitle);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("write vcf note fail note is null:" + itemInfo);
                    }
                }
                return true;
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
                return false;
            }
        }

        /// <summary>
        /// Builds Title,Date,Content. Missing fields leave empty columns but keep their commas, so
        /// every row has three columns. For example, title "a,b", no date and content
        /// "&lt;div&gt;x&lt;/div&gt;" give "a&amp;iac;b,,*ien;*isn;x".
        /// </summary>
        private string GetSingelNoteInfo(NoteItemViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.NoteTitle))
                {
                    sb.Append(CovertSpecialChar(info.NoteTitle));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.ModifyDate))
                {
                    sb.Append(CovertSpecialChar(info.ModifyDate));
                }
                sb.Append(",");
                // The HTML is turned into plain text first and then escaped, so the line breaks
                // produced from <div> are encoded rather than written raw.
                string content = CovertNoteContent(info.NoteContent);
                if (!string.IsNullOrEmpty(content))
                {
                    sb.Append(CovertSpecialChar(content));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// 处理换行和空格标签
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private string CovertNoteContent(string str)
        {
            // Only these exact lowercase forms are replaced: each <div> starts a new line, closing
            // tags and <br> vanish, and &nbsp; becomes a space. For example,
            // "<div>a&nbsp;b</div><div>c</div>" gives "\r\na b\r\nc".
            if (!string.IsNullOrEmpty(str))
            {
                str = str.Replace("<div>", "\r\n");
                str = str.Replace("</div>", "");
                str = str.Replace("<br>", "");
                str = str.Replace("&nbsp;", " ");
                return str;
            }
            else
            {
                return "";
            }
        }

        private bool CreatCalendarInfo()
        {
            // Same selection rule as for notes, applied to the live or backup calendar view model.
            List<CalendarItemViewModel> list = null;
            if (this.ViewModelObject is CalendarViewModel)
            {
                CalendarViewModel model = this.ViewModelObject as CalendarViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else if (this.ViewModelObject is BackupCalendarViewModel)
            {
                BackupCalendarViewModel model = this.ViewModelObject as BackupCalendarViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not BackupCalendarViewModel or BackupCalendarViewModel");
            }

            // Same outcome rules as for notes; failed events are recorded by their summary.
            if (list != null && list.Count > 0)
            {
                CreateHeadLine(MenuItemCategory.Calendar);
                foreach (CalendarItemViewModel item in list)
                {
                    string itemInfo = GetSingelCalendarInfo(item);
                    if (!string.IsNullOrEmpty(itemInfo))
                    {
                        this.contentList.Add(itemInfo);
                    }
                    else
                    {
                        ResultDataManager rltDataMgr = ResultDataManager.getInstence();
                        rltDataMgr.AddFailedToCollection(item.Summary);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("write vcf calendar is null:" + itemInfo);
                    }
                }
                return true;
            }
            else
            {
                LogMessager.WriteInfo("select item of CalendarDetailViewModel is null.");
                return false;
            }
        }

        /// <summary>
        /// Builds the seven calendar columns in header order. Text fields are escaped, and the
        /// times are written as month-day-year followed by a 24-hour clock time, for example
        /// 14:05:00 for five past two in the afternoon.
        /// </summary>
        private string GetSingelCalendarInfo(CalendarItemViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Summary))
                {
                    sb.Append(CovertSpecialChar(info.Summary));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Description))
                {
                    sb.Append(CovertSpecialChar(info.Description));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Location))
                {
                    sb.Append(CovertSpecialChar(info.Location));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                {
                    sb.Append(CovertSpecialChar(info.Url));
                }
                sb.Append(",");
                // IsAllday is written as its ToString text, without escaping.
                sb.Append(info.IsAllday.ToString());
                sb.Append(",");
                if (info.StartTime != null)
                {
                    sb.Append(CovertSpecialChar(info.StartTime.ToString("MM-dd-yyyy HH:mm:ss")));
                }
                sb.Append(",");
                if (info.EndTime != null)
                {
                    sb.Append(CovertSpecialChar(info.EndTime.ToString("MM-dd-yyyy HH:mm:ss")));
                }
            }
            return sb.ToString();
        }

        private bool CreatSafariInfo()
        {
            // Bookmarks come from GetBookmarks(generateAll), which makes the all/selected choice
            // itself. Folder entries are removed so only real links become rows.
            List<Bookmark> list = null;
            if (this.ViewModelObject is BookmarkViewModel)
            {
                BookmarkViewModel model = this.ViewModelObject as BookmarkViewModel;
                List<Bookmark> tempData = model.GetBookmarks(generateAll);
                if (tempData != null&&tempData.Count>0)
                {
                    list = tempData.FindAll(b => { return !b.IsFolder; });
                }
            }
            else if (this.ViewModelObject is BackupBookmarkViewModel)
            {
                BackupBookmarkViewModel model = this.ViewModelObject as BackupBookmarkViewModel;
                List<Bookmark> tempData = model.GetBookmarks(generateAll);
                if (tempData != null && tempData.Count > 0)
                {
                    list = tempData.FindAll(b => { return !b.IsFolder; });
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not BookmarkViewModel or BackupBookmarkViewModel");
            }

            // If the source held only folders, the filtered list is empty and nothing is exported.
            if (list != null && list.Count > 0)
            {
                CreateHeadLine(MenuItemCategory.Bookmarks);
                foreach (Bookmark item in list)
                {
                    string itemInfo = GetSingelSafariInfo(item);
                    if (!string.IsNullOrEmpty(itemInfo))
                    {
                        this.contentList.Add(itemInfo);
                    }
                    else
                    {
                        ResultDataManager rltDataMgr = ResultDataManager.getInstence();
                        rltDataMgr.AddFailedToCollection(item.Name);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("write csv safaribookmark is null:" + itemInfo);
                    }
                }
                return true;
            }
            else
            {
                LogMessager.WriteInfo("select item of BookmarkViewModel is null.");
                return false;
            }
        }
        /// <summary>
        /// Two columns, Name then Url, both escaped. An entry with neither value still yields the
        /// lone comma.
        /// </summary>
        private string GetSingelSafariInfo(Bookmark info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Name))
                {
                    sb.Append(CovertSpecialChar(info.Name));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.Url))
                {
                    sb.Append(CovertSpecialChar(info.Url));
                }
            }
            return sb.ToString();
        }

        private bool CreatSafariHistoryInfo()
        {
            // History items follow the same all/selected pattern as notes; the log texts here
            // reuse the bookmark wording.
            List<SafariHistoryItemViewModel> list = null;
            if (this.ViewModelObject is SafariHistoryViewModel)
            {
                SafariHistoryViewModel model = this.ViewModelObject as SafariHistoryViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else if (this.ViewModelObject is BackupSafariHistoryViewModel)
            {
                BackupSafariHistoryViewModel model = this.ViewModelObject as BackupSafariHistoryViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not BookmarkViewModel or BackupBookmarkViewModel");
            }

            if (list != null && list.Count > 0)
            {
                // History shares the Title,Url header with bookmarks.
                CreateHeadLine(MenuItemCategory.SafariHistory);
                foreach (SafariHistoryItemViewModel item in list)
                {
                    // Resolves to the SafariHistoryItemViewModel overload below, not the Bookmark
                    // one.
                    string itemInfo = GetSingelSafariInfo(item);
                    if (!string.IsNullOrEmpty(itemInfo))
                    {
                        this.contentList.Add(itemInfo);
                    }
                    else
                    {
                        ResultDataManager rltDataMgr = ResultDataManager.getInstence();
                        rltDataMgr.AddFailedToCollection(item.Name);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("write csv safaribookmark is null:" + itemInfo);
                    }
                }
                return true;
            }
            else
            {
                LogMessager.WriteInfo("select item of BookmarkViewModel is null.");
                return false;
            }
        }
        /// <summary>
        /// Same two-column layout as bookmarks. An empty Url passes the null check, and
        /// CovertSpecialChar turns it into an empty column.
        /// </summary>
        private string GetSingelSafariInfo(SafariHistoryItemViewModel info)
        {
            StringBuilder sb = new StringBuilder();
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.Name))
                {
                    sb.Append(CovertSpecialChar(info.Name));
                }
                sb.Append(",");
                if (info.Url != null)
                {
                    sb.Append(CovertSpecialChar(info.Url));
                }
            }
            return sb.ToString();
        }


        private bool CreatContactInfo()
        {
            List<ContactItemViewModel> list = null;
            if (this.ViewModelObject is ContactViewModel)
            {
                ContactViewModel model = this.ViewModelObject as ContactViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    // The live contact view model returns its selected items as ContactEntity, so
                    // each one is wrapped in a ContactItemViewModel to share the row builder. The
                    // backup view model already returns item view models.
                    List<ContactEntity> enList = model.GetSelectedItems();
                    list = new List<ContactItemViewModel>();
                    foreach (ContactEntity en in enList)
                    {
                        list.Add(new ContactItemViewModel(en));
                    }
                }
            }
            else if (this.ViewModelObject is BackupContactViewModel)
            {
                BackupContactViewModel model = this.ViewModelObject as BackupContactViewModel;
                if (generateAll)
                {
                    list = model.GetAllItems();
                }
                else
                {
                    list = model.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not ContactViewModel or BackupContactViewModel");
            }
            // Same outcome rules as for notes; a failed contact is recorded under its first and
            // last name joined by a space.
            if (list != null && list.Count > 0)
            {
                CreateHeadLine(MenuItemCategory.Contacts);
                foreach (ContactItemViewModel item in list)
                {
                    string itemInfo = GetSingelContactInfo(item);
                    if (!string.IsNullOrEmpty(itemInfo))
                    {
                        this.contentList.Add(itemInfo);
                    }
                    else
                    {
                        ResultDataManager rltDataMgr = ResultDataManager.getInstence();
                        rltDataMgr.AddFailedToCollection(item.FirstName + " " + item.LastName);
                        ToolsHelper.SysLog.LogMessager.WriteInfo("write contact vcf: contact is null");
                    }
                }                
                return true;
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
                return false;
            }
        }

        
        /// <summary>
        /// Builds the fifteen contact columns in header order. Single fields are escaped directly.
        /// Multi-value fields are first packed by the helpers below, with &amp;iad; between entries
        /// and &amp;iap; between the parts of one entry, and the packed text is then escaped. The
        /// capacity of 2500 only presizes the builder.
        /// </summary>
        private string GetSingelContactInfo(ContactItemViewModel info)
        {
            StringBuilder sb = new StringBuilder(2500);
            if (info != null)
            {
                if (!string.IsNullOrEmpty(info.FirstName))
                {
                    sb.Append(CovertSpecialChar(info.FirstName));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.LastName))
                {
                    sb.Append(CovertSpecialChar(info.LastName));
                }
                sb.Append(",");
                if (!string.IsNullOrEmpty(info.MiddleName))
                {
                    sb.Append(CovertSpecialChar(info.MiddleName));
                }
                sb.Append(",");

                if (!string.IsNullOrEmpty(info.CompanyName))
                {
                    sb.Append(CovertSpecialChar(info.CompanyName));
                }
                sb.Append(",");

                if (!string.IsNullOrEmpty(info.Department))
                {
                    sb.Append(CovertSpecialChar(info.Department));
                }
                sb.Append(",");

                if (!string.IsNullOrEmpty(info.JobTitle))
                {
                    sb.Append(CovertSpecialChar(info.JobTitle));
                }
                sb.Append(",");

                if (!string.IsNullOrEmpty(info.Notes))
                {
                    sb.Append(CovertSpecialChar(info.Notes));
                }
                sb.Append(",");

                string valueList = "";
                // Birthday is nullable; when present, only the date part is written, as
                // month-day-year.
                if (info.Birthday != null)
                {
                    sb.Append(CovertSpecialChar(info.Birthday.Value.ToString("MM-dd-yyyy")));
                }
                sb.Append(",");

                // For example, phones (label "home", value "1,2") and (no label, type "work",
                // value "3") pack to "home&iap;1,2&iad;work&iap;3". Escaping then turns the inner
                // comma into &iac;.
                valueList = GetContactKeyValueViewModelStr(info.PhoneNumbers.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactKeyValueViewModelStr(info.Urls.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactKeyValueViewModelStr(info.EmailAddresses.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactIMViewModelStr(info.IMS.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactDateViewModelStr(info.Dates.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactKeyValueViewModelStr(info.RelatedNames.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
                sb.Append(",");

                valueList = GetContactAddressViewModelStr(info.Addresses.ToList());
                if (!string.IsNullOrEmpty(valueList))
                {
                    sb.Append(CovertSpecialChar(valueList));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// Packs label-or-type and value pairs. Each entry is prefixed with &amp;iad; and consists
        /// of the label (or Type when the label is empty), &amp;iap;, then the value. The leading
        /// five-character &amp;iad; is removed afterwards, so the separator sits only between
        /// entries. Null or empty input gives an empty string.
        /// </summary>
        private string GetContactKeyValueViewModelStr(List<ContactKeyValueViewModel> ValueList)
        {
            string tempValue = "";
            if (ValueList == null || ValueList.Count <= 0)
            {
                return "";
            }
            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactKeyValueViewModel item in ValueList)
                {
                    tempValue += "&iad;";
                    if (!String.IsNullOrEmpty(item.Label))
                    {
                        tempValue += item.Label;
                    }
                    else
                    {
                        tempValue += item.Type;
                    }
                    tempValue += "&iap;";

                    tempValue += item.Value;
                }
                if (tempValue.StartsWith("&iad;"))
                {
                    tempValue = tempValue.Remove(0, 5);
                }
            }
            return tempValue;
        }

        /// <summary>
        /// Each IM entry packs three parts joined by &amp;iap;: the service, the label or type,
        /// then the user name.
        /// </summary>
        private string GetContactIMViewModelStr(List<ContactIMViewModel> ValueList)
        {
            string tempValue = "";
            if (ValueList == null || ValueList.Count <= 0)
            {
                return "";
            }
            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactIMViewModel item in ValueList)
                {
                    tempValue += "&iad;";
                    tempValue += item.Service;
                    tempValue += "&iap;";

                    if (!String.IsNullOrEmpty(item.Label))
                    {
                        tempValue += item.Label;
                    }
                    else
                    {
                        tempValue += item.Type;
                    }
                    tempValue += "&iap;";
                    tempValue += item.User;
                }
                if (tempValue.StartsWith("&iad;"))
                {
                    tempValue = tempValue.Remove(0, 5);
                }
            }
            return tempValue;
        }


        /// <summary>
        /// Each address packs street, city, postal code, state and country in that order. A null
        /// part adds nothing but keeps its &amp;iap;, so the positions stay fixed.
        /// </summary>
        private string GetContactAddressViewModelStr(List<ContactAddressViewModel> ValueList)
        {
            string tempValue = "";
            if (ValueList == null || ValueList.Count <= 0)
            {
                return "";
            }
            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactAddressViewModel item in ValueList)
                {
                    tempValue += "&iad;";
                    tempValue += item.Street;
                    tempValue += "&iap;";
                    tempValue += item.City;
                    tempValue += "&iap;";
                    tempValue += item.PostalCode;
                    tempValue += "&iap;";
                    tempValue += item.State;
                    tempValue += "&iap;";
                    tempValue += item.Country;
                }
                if (tempValue.StartsWith("&iad;"))
                {
                    tempValue = tempValue.Remove(0, 5);
                }
            }
            return tempValue;
        }

        /// <summary>
        /// Each date entry is the label or type, &amp;iap;, then the date as month-day-year. A null
        /// date leaves the part after &amp;iap; empty.
        /// </summary>
        private string GetContactDateViewModelStr(List<ContactDateViewModel> ValueList)
        {
            string tempValue = "";
            if (ValueList == null || ValueList.Count <= 0)
            {
                return "";
            }
            if (ValueList != null && ValueList.Count() > 0)
            {
                foreach (ContactDateViewModel item in ValueList)
                {
                    tempValue += "&iad;";
                    if (!String.IsNullOrEmpty(item.Label))
                    {
                        tempValue += item.Label;
                    }
                    else
                    {
                        tempValue += item.Type;
                    }
                    tempValue += "&iap;";

                    if (item.Value != null)
                    {
                        tempValue += item.Value.Value.ToString("MM-dd-yyyy");
                    }
                }
                if (tempValue.StartsWith("&iad;"))
                {
                    tempValue = tempValue.Remove(0, 5);
                }
            }
            return tempValue;
        }

        #endregion      

        /// <summary>
        /// Column titles must match the field order and count of the row builders: three for notes,
        /// seven for calendar, two for bookmarks and history, and fifteen for contacts. The header
        /// is written as is, without escaping.
        /// </summary>
        private void CreateHeadLine(MenuItemCategory generate)
        {
            switch (generate)
            {
                case MenuItemCategory.Notes:
                    header = "Title,Date,Content";
                    break;
                case MenuItemCategory.Calendar:
                    header = "Summary,Description,Location,Url,IsAllday,Start Time,End Time";
                    break;
                case MenuItemCategory.Bookmarks:
                case MenuItemCategory.SafariHistory:
                    header = "Title,Url";
                    break;
                case MenuItemCategory.Contacts:
                    header = "First Name,Last Name,Middle Name,Company,Department,JobTitle,Note,Birthday,Phone,Url,Email,Instant Message,Date,Related Name,Address";
                    break;
                // Any other category leaves header unchanged.
                default:
                    break;
            }
        }

        #region 转译
        /// <summary>
        /// Encodes characters that would break the CSV layout: commas become &amp;iac;, \n becomes
        /// *isn; and \r becomes *ien;, with no quoting. Replacing \n before \r turns a \r\n pair
        /// into "*ien;*isn;". Null or empty input gives "".
        /// </summary>
        private string CovertSpecialChar(string str)
        {
            if (!string.IsNullOrEmpty(str))
            {
                return str.Replace(",", "&iac;").Replace("\n", "*isn;").Replace("\r", "*ien;");
            }
            else
            {
                return "";
            }
        }
        #endregion
    }
}
