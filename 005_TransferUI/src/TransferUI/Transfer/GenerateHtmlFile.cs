/*
 * Exports phone data chosen in a view model (call history, messages, notes, bookmarks or browser
 * history) as HTML pages in the category's export folder. SaveGenerateFile drives each run:
 * PrepareData loads the items, caps them for unregistered copies and fills the shared head and end
 * lists once, then StartGenerateFiles fills the body and builder lists. Call history, messages and
 * notes write one file per contact, group or note, each through GetSavePath and then
 * CommonSaveFileHandler, clearing body and builder between items. Bookmarks and history build a
 * single page, which is written afterwards together with its template images. Progress is reported
 * through the SingleTransfer singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.Information;
using CalrivioPodLib.Parsers.Information.Model;
using System.IO;
using System.Net;
using TransferUI.ViewModel.ControlViewModel;
using ToolsHelper.SysLog;
using CalrivioPodLib.Transfer.ResultData;
using TransferUI.Utilities;
using TransferUI.ViewModel;
using TransferUI.Model;
using TransferUI.ViewModel.ControlViewModel.Backup;

namespace TransferUI.Transfer
{
    /// <summary>
    /// Generate html files
    /// </summary>
    public class GenerateHtmlFile
    {
        #region Variables

        /// <summary>
        /// Popup viewmodel
        /// </summary>
        private ViewModelBase ViewModelObject = null;
        /// <summary>
        /// Save file path
        /// </summary>
        private string SavePath = "";
        /// <summary>
        /// SaveFolder
        /// </summary>
        private string SaveFolder = "";

        /// <summary>
        /// Generate all datas if true
        /// </summary>
        private bool generateAll = false;
        /// <summary>
        /// Sms datas
        /// </summary>
        private List<SMSContactViewModel> selectSMSDatas = null;
        /// <summary>
        /// Call history datas
        /// </summary>
        private List<CallHistoryItemViewModel> selectsCallDatas = null;
        /// <summary>
        /// Bookmark datas
        /// </summary>
        private List<Bookmark> selectBookmarkDatas = null;
        /// <summary>
        /// Safari history datas
        /// </summary>
        private List<SafariHistoryItemViewModel> selectSafariHistoryDatas = null;
        /// <summary>
        /// Note datas
        /// </summary>
        private List<NoteItemViewModel> selectNoteDatas = null;

        #region ++ html lists
        /// <summary>
        /// Head area list
        /// </summary>
        private List<string> headList = new List<string>();
        /// <summary>
        /// Body area list
        /// </summary>
        private List<string> bodyList = new List<string>();
        /// <summary>
        /// Center area list
        /// </summary>
        private List<string> builderList = new List<string>();
        /// <summary>
        /// End area list
        /// </summary>
        private List<string> endList = new List<string>();
        #endregion

        /// <summary>
        /// Singleton model transfer object
        /// </summary>
        private SingleTransfer singleT = SingleTransfer.GetInstance();
        /// <summary>
        /// Current page category 
        /// </summary>
        MenuItemCategory category = MenuItemCategory.Other;
        /// <summary>
        /// Page title
        /// </summary>
        private string _pageTitle = "";
        /// <summary>
        /// Whether save to proper files
        /// </summary>
        private bool _savefiles = false;
        /// <summary>
        /// Bookmark or safari history
        /// </summary>
        private bool _generateParent = false;
        /// <summary>
        /// Back up bookmarks
        /// </summary>
        private bool _backupBookmarkFile = false;
        /// <summary>
        /// Back up notes
        /// </summary>
        private bool _backupNoteFile = false;

        #endregion

        /// <summary>
        /// GenerateHtmlFile constructor
        /// </summary>
        /// <param name="category"></param>
        /// <param name="viewModel"></param>
        /// <param name="generateAll"></param>
        public GenerateHtmlFile(MenuItemCategory category, ViewModelBase viewModel, bool generateAll)
        {
            // Stored for PrepareData, StartGenerateFiles and CopyHtmlTempleteImage, which all
            // switch on this value; it is set only here, so one instance handles one category.
            this.category = category;
            // The view model is type-tested in PrepareData to pick the getter that supplies the
            // items.
            ViewModelObject = viewModel;
            // True asks the view model for all items instead of the selected ones; for bookmarks,
            // browser history and notes it is also copied into _generateParent, which for the
            // bookmark page switches to the folder tree layout.
            this.generateAll = generateAll;
        }

        /// <summary>
        /// Save file operation
        /// </summary>
        public void SaveGenerateFile()
        {
            // The export folder is kept in SaveFolder because the per-item file paths, the img
            // folder and the Attachments folder are all built under it.
            SaveFolder = singleT.GetExportPath(category);
            // This default path is the target only for bookmarks and browser history, which write
            // one page; the per-item categories replace SavePath through GetSavePath for each
            // file. An empty result stops the run before any data is read.
            SavePath = singleT.GetGenarateFilePath(SaveFolder, TransferUI.Utilities.GenerateEnum.Html, category);
            if (String.IsNullOrEmpty(SavePath))
            {
                LogMessager.WriteInfo("Save File Path Is Null. Generate txt Error.");
                return;
            }

            // PrepareData has to run first: it loads the items and fills headList and endList,
            // which every file written later reuses.
            if (PrepareData())
            {
                if (StartGenerateFiles())
                {
                    // _savefiles is true for call history, messages and notes, whose files were
                    // already written item by item inside StartGenerateFiles; only the single-page
                    // categories reach the write below.
                    if (!_savefiles)
                    {
                        // Writes the head, body, builder and end lists to the default SavePath,
                        // then copies the bookmark template images that the page's CSS and script
                        // load from img/.
                        CommonSaveFileHandler();
                        CopyHtmlTempleteImage();
                        // Empties all four lists; it is reached only on the single-page path, so
                        // per-item categories keep their head and end lists after the run.
                        CleanGenerateData();
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Start Generate html Files error");
                }
            }
            else
            {
                LogMessager.WriteInfo("No data has been found when Generating Html File");
            }
        }

        /// <summary>
        /// Loads the items for the category, caps them for unregistered copies and builds the head
        /// and end HTML that stays the same for every file. Returns false when no items are left,
        /// which makes SaveGenerateFile log and stop. Categories outside the five cases skip the
        /// switch and return true with all lists empty.
        /// </summary>
        private bool PrepareData()
        {
            switch (category)
            {
                case MenuItemCategory.CallHistory:
                    // Call history is read only from BackupCallHistoryViewModel; when
                    // ViewModelObject is null or of another type, selectsCallDatas stays unset and
                    // the empty check below returns false.
                    if (ViewModelObject != null && ViewModelObject is BackupCallHistoryViewModel)
                    {
                        BackupCallHistoryViewModel view = ViewModelObject as BackupCallHistoryViewModel;
                        if (generateAll) { selectsCallDatas = view.GetAllItems(); }
                        else { selectsCallDatas = view.GetSelectedItems(); }

                        // Unregistered copies keep only the first FreeItems entries: with
                        // FreeItems 20 and 35 selected calls, GetRange(0, 20) keeps items 0 to 19
                        // and IsExceedLimit is raised on the singleton.
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            var tempValid = ProgramValidTools.getInstance();
                            if (selectsCallDatas.Count > tempValid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                // In this branch the limit flag is also copied to the
                                // ProgramValidTools instance.
                                tempValid.IsExceedLimit = singleT.IsExceedLimit;
                                selectsCallDatas = selectsCallDatas.GetRange(0, tempValid.FreeItems);
                            }
                        }
                    }

                    // An empty selection stops before any HTML is built, so the head and end lists
                    // stay empty.
                    if (selectsCallDatas == null || selectsCallDatas.Count == 0) { ToolsHelper.SysLog.LogMessager.WriteInfo("call history source data is null."); return false; }
                    // Call history writes one file per contact group, so the final single-file
                    // write in SaveGenerateFile is skipped.
                    _savefiles = true;
                    _pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_18");
                    // The head carries the page title; the contact name is added per file by
                    // GenerateCallHistoryBodyHtml.
                    GenerateCallHistoryHeadHtml(_pageTitle);
                    GenerateCallHistoryEndHtml();
                    break;
                case MenuItemCategory.Message:
                    // Messages can come from the live MessageViewModel or from
                    // BackupMessageViewModel; both offer the same all-or-selected getters.
                    if (ViewModelObject != null)
                    {
                        if (ViewModelObject is MessageViewModel)
                        {
                            MessageViewModel view = ViewModelObject as MessageViewModel;
                            if (generateAll) { selectSMSDatas = view.GetAllItems(); }
                            else { selectSMSDatas = view.GetSelectedItems(); }
                        }
                        else if (ViewModelObject is BackupMessageViewModel)
                        {
                            BackupMessageViewModel view = ViewModelObject as BackupMessageViewModel;
                            if (generateAll) { selectSMSDatas = view.GetAllItems(); }
                            else { selectSMSDatas = view.GetSelectedItems(); }
                        }

                        // Same free-item cap as call history, counted in SMSContactViewModel
                        // entries, each of which holds one contact's messages, rather than in
                        // single messages.
                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            var tempValid = ProgramValidTools.getInstance();
                            if (selectSMSDatas.Count > tempValid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                selectSMSDatas = selectSMSDatas.GetRange(0, tempValid.FreeItems);
                            }
                        }
                    }
                    if (selectSMSDatas == null || selectSMSDatas.Count == 0) { ToolsHelper.SysLog.LogMessager.WriteInfo("message source data is null."); return false; }
                    // One file per contact is written later, inside StartGenerateFiles.
                    _savefiles = true;
                    _pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_19");
                    GenerateMessageHeadHtml(_pageTitle);
                    GenerateMessageEndHtml();
                    break;
                case MenuItemCategory.Bookmarks:

                    if (ViewModelObject != null)
                    {
                        // _generateParent follows generateAll: exporting everything renders the
                        // nested folder tree, a partial selection renders a flat list of links.
                        _generateParent = generateAll;
                        if (ViewModelObject is BookmarkViewModel)
                        {
                            // _backupBookmarkFile records whether the bookmarks came from the live
                            // or the backup view model.
                            _backupBookmarkFile = false;
                            BookmarkViewModel view = ViewModelObject as BookmarkViewModel;
                            // GetBookmarks takes the generateAll flag directly instead of separate
                            // all and selected getters.
                            selectBookmarkDatas = view.GetBookmarks(generateAll);
                        }
                        else if (ViewModelObject is BackupBookmarkViewModel)
                        {
                            _backupBookmarkFile = true;
                            BackupBookmarkViewModel view = ViewModelObject as BackupBookmarkViewModel;
                            selectBookmarkDatas = view.GetBookmarks(generateAll);
                        }

                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            var tempValid = ProgramValidTools.getInstance();
                            // The cap counts folder entries as well as links, since both are held
                            // in the same list.
                            if (selectBookmarkDatas.Count > tempValid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                selectBookmarkDatas = selectBookmarkDatas.GetRange(0, tempValid.FreeItems);
                            }
                        }
                    }

                    if (selectBookmarkDatas == null || selectBookmarkDatas.Count == 0) { ToolsHelper.SysLog.LogMessager.WriteInfo("bookmark source data is null."); return false; }
                    // Bookmarks produce one page, so _savefiles stays false and SaveGenerateFile
                    // writes it to the default SavePath.
                    _savefiles = false;
                    _pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_21");
                    // Head, body opening and end are all fixed here; CreateBookmarkBuilderList
                    // later supplies only the middle part.
                    GenerateBookmarkOrHistoryHeadHtml(_pageTitle);
                    GenerateBookmarkOrHistoryBodyHtml(_pageTitle);
                    GenerateBookmarkOrHistoryEndHtml();
                    break;
                case MenuItemCategory.SafariHistory:
                    if (ViewModelObject != null )
                    {
                        // Browser history reuses the bookmark page code, so it sets the same
                        // _generateParent and _backupBookmarkFile flags.
                        _generateParent = generateAll;
                        if (ViewModelObject is SafariHistoryViewModel)
                        {
                            _backupBookmarkFile = false;
                            SafariHistoryViewModel view = ViewModelObject as SafariHistoryViewModel;
                            if (generateAll) { selectSafariHistoryDatas = view.GetAllItems(); }
                            else { selectSafariHistoryDatas = view.GetSelectedItems(); }
                        }
                        else if (ViewModelObject is BackupSafariHistoryViewModel)
                        {
                            _backupBookmarkFile = true;
                            BackupSafariHistoryViewModel view = ViewModelObject as BackupSafariHistoryViewModel;
                            if (generateAll) { selectSafariHistoryDatas = view.GetAllItems(); }
                            else { selectSafariHistoryDatas = view.GetSelectedItems(); }
                        }

                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            var tempValid = ProgramValidTools.getInstance();
                            if (selectSafariHistoryDatas.Count > tempValid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                selectSafariHistoryDatas = selectSafariHistoryDatas.GetRange(0, tempValid.FreeItems);
                            }
                        }
                    }

                    // History rows are converted into non-folder Bookmark objects so the bookmark
                    // page code can render them; when no history was loaded, selectBookmarkDatas
                    // keeps whatever it already held, unset in a fresh instance.
                    if (selectSafariHistoryDatas != null && selectSafariHistoryDatas.Count > 0)
                    {
                        selectBookmarkDatas = new List<Bookmark>();
                        foreach (SafariHistoryItemViewModel item in selectSafariHistoryDatas)
                        {
                            selectBookmarkDatas.Add(new Bookmark
                            {
                                Name = item.Name,
                                Url = item.Url,
                                IsFolder = false
                            });
                        }
                    }

                    // The empty check is made on the converted bookmark list, not on the history
                    // list.
                    if (selectBookmarkDatas == null || selectBookmarkDatas.Count == 0) { ToolsHelper.SysLog.LogMessager.WriteInfo("safari history source data is null."); return false; }
                    _savefiles = false;
                    _pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_37");
                    GenerateBookmarkOrHistoryHeadHtml(_pageTitle);
                    GenerateBookmarkOrHistoryBodyHtml(_pageTitle);
                    GenerateBookmarkOrHistoryEndHtml();
                    break;
                case MenuItemCategory.Notes:
                    if (ViewModelObject != null)
                    {
                        // _generateParent is set for notes too, but only the bookmark page methods
                        // read it; notes always get one page per note.
                        _generateParent = generateAll;
                        if (ViewModelObject is NoteViewModel)
                        {
                            _backupNoteFile = false;
                            NoteViewModel view = ViewModelObject as NoteViewModel;
                            if (generateAll) { selectNoteDatas = view.GetAllItems(); }
                            else { selectNoteDatas = view.GetSelectedItems(); }
                        }
                        else if (ViewModelObject is BackupNoteViewModel)
                        {
                            _backupNoteFile = true;
                            BackupNoteViewModel view = ViewModelObject as BackupNoteViewModel;
                            if (generateAll) { selectNoteDatas = view.GetAllItems(); }
                            else { selectNoteDatas = view.GetSelectedItems(); }
                        }

                        if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
                        {
                            var tempValid = ProgramValidTools.getInstance();
                            // This cap checks for null before counting the notes.
                            if (selectNoteDatas != null && selectNoteDatas.Count > tempValid.FreeItems)
                            {
                                singleT.IsExceedLimit = true;
                                selectNoteDatas = selectNoteDatas.GetRange(0, tempValid.FreeItems);
                            }
                        }
                    }

                    if (selectNoteDatas == null || selectNoteDatas.Count == 0) { ToolsHelper.SysLog.LogMessager.WriteInfo("note source data is null."); return false; }
                    // Each note becomes its own file inside StartGenerateFiles.
                    _savefiles = true;
                    _pageTitle = LanguageResManager.GetResourceValue("MenuItem_id_17");
                    GenerateNoteHeadHtml(_pageTitle);
                    // Notes share the call history closing markup, which closes the cont and wrap
                    // divs, the body and the document.
                    GenerateCallHistoryEndHtml();
                    break;
            }

            return true;
        }

        /// <summary>
        /// Start Generate files
        /// </summary>
        private bool StartGenerateFiles()
        {
            // Fills the body and builder lists per category and, for the per-item categories,
            // writes each file as it goes. Each loop also stops early once SingleTransfer reports
            // CurrentItems equal to TotalItems.
            switch (category)
            {
                case MenuItemCategory.Notes:
                    LogMessager.WriteInfo("Step:generate html note");
                    foreach (NoteItemViewModel noteItemVM in selectNoteDatas)
                    {
                        // A note file is named after its title; without one, the first 20
                        // characters of the content are used. For example, untitled content
                        // "Shopping list for the weekend trip" yields "Shopping list for th";
                        // content of 20 characters or fewer is used whole.
                        string name = "";
                        if (string.IsNullOrEmpty(noteItemVM.NoteTitle))
                        {
                            if (!string.IsNullOrEmpty(noteItemVM.NoteContent) && noteItemVM.NoteContent.Length > 20)
                            { name = noteItemVM.NoteContent.Substring(0, 20); }
                            else { name = noteItemVM.NoteContent; }
                        }
                        else { name = noteItemVM.NoteTitle; }

                        // The progress message shows the name before invalid file-name characters
                        // are corrected.
                        singleT.OnprogressMessage(name);
                        try
                        {
                            name = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(name);
                            // GetSavePath sets the shared SavePath field that
                            // CommonSaveFileHandler writes to, so it has to succeed before the
                            // body is built.
                            if (GetSavePath(name))
                            {
                                // The note's ModifyDate string is placed beside the title in the
                                // header row.
                                GenerateNoteBodyHtml(_pageTitle, name, noteItemVM.ModifyDate);
                                if (GenerateNoteContentHtml(noteItemVM))
                                {
                                    CommonSaveFileHandler();
                                }
                            }
                            else { LogMessager.WriteInfo("Create Note Save File Error."); }
                        }
                        catch (IOException excepti)
                        { LogMessager.WriteInfo("generate html file fail" + excepti.ToString()); }

                        // Body and builder are cleared after every note, written or not, so
                        // content never carries over; headList and endList are reused unchanged
                        // for the next note.
                        this.bodyList.Clear();
                        this.builderList.Clear();
                        // Progress counts one per note even when its file could not be written.
                        singleT.OneItemCompleted(name);
                        // Stops the loop once the shared progress counter has reached the expected
                        // total.
                        if (singleT.CurrentItems == singleT.TotalItems) { break; }
                    }

                    LogMessager.WriteInfo("Step:generate html notes finished");
                    break;
                case MenuItemCategory.Bookmarks:
                case MenuItemCategory.SafariHistory:
                    // Bookmarks and history only fill builderList here; the page is written
                    // afterwards by SaveGenerateFile.
                    CreateBookmarkBuilderList();
                    break;
                case MenuItemCategory.CallHistory:
                    LogMessager.WriteInfo("Step:genenrate html call history");
                    // Calls are grouped by contact Name, so each contact gets one page listing all
                    // of its calls. Null or empty names form one group, written under the file
                    // name "Unkown".
                    var groups = selectsCallDatas.GroupBy(s => s.Name);
                    foreach (var group in groups)
                    {
                        string fileNameKey = "";
                        fileNameKey = singleT.CorrectFileName(group.Key);
                        if (String.IsNullOrEmpty(group.Key)) { fileNameKey = "Unkown"; }
                        else { fileNameKey = group.Key; }
                        // The progress message uses the uncorrected key; the file name is
                        // corrected on the next line.
                        singleT.OnprogressMessage(fileNameKey);
                        fileNameKey = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(fileNameKey);

                        if (GetSavePath(fileNameKey))
                        {
                            // The page heading uses the raw group key, which is HTML-encoded
                            // inside GenerateCallHistoryBodyHtml.
                            GenerateCallHistoryBodyHtml(group.Key);
                            // Progress advances once per call row inside
                            // GenerateCallHistoryBuilderList, not once per group.
                            GenerateCallHistoryBuilderList(group);
                            CommonSaveFileHandler();
                            this.bodyList.Clear();
                            this.builderList.Clear();
                        }
                        else { LogMessager.WriteInfo("Get Save File Path Is Failed - Call Histroy."); }
                        // The total is checked after each group, so a group is always finished
                        // before the loop stops.
                        if (singleT.CurrentItems == singleT.TotalItems) { break; }
                    }
                    LogMessager.WriteInfo("Step:generate html call history over");
                    break;
                case MenuItemCategory.Message:
                    LogMessager.WriteInfo("Step:generate html message, copy templete to path.");
                    // Message bubbles draw their corners and edges from images under img/, so the
                    // message templates are copied into the export folder before any page is
                    // written.
                    CopyHtmlTempleteImage();

                    foreach (SMSContactViewModel contactVM in selectSMSDatas)
                    {
                        string fileName = "";
                        try
                        {
                            // The file is named after the contact's SMSName, or its phone number
                            // when no name is set; if either step throws, the fixed name "Unkown
                            // SMSName" is used.
                            fileName = string.IsNullOrEmpty(contactVM.SMSName) ? contactVM.PhoneNumber : contactVM.SMSName;
                            fileName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(fileName);
                        }
                        catch (Exception ex)
                        {
                            fileName = "Unkown SMSName";
                            LogMessager.WriteInfo("Get SMS Name Exception:" + ex.Message);
                        }

                        singleT.OnprogressMessage(fileName);
                        bool isGetPath = false;
                        try
                        {
                            // An exception while building the path is logged and treated like an
                            // empty path, so this contact gets no file.
                            isGetPath=GetSavePath(fileName);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("Get SMS Save Path Exception:" + ex.Message);
                        }

                        if (isGetPath)
                        {
                            try
                            {
                                // Adds the shared page title and the contact name as the h1
                                // heading.
                                GenerateMessageBodyHtml(_pageTitle, fileName);
                                // The content method adds the service label and every message
                                // bubble to builderList before the file is written.
                                if (GenerateMessageContentHtml(contactVM))
                                {
                                    CommonSaveFileHandler();
                                }
                            }
                            catch (IOException excepti)
                            { LogMessager.WriteInfo("generate html file fail" + excepti.ToString()); }

                            // Cleared only in the success branch; when no path was found, nothing
                            // was added to these lists.
                            this.bodyList.Clear();
                            this.builderList.Clear();
                        }
                        else { LogMessager.WriteInfo("Get Save File Path Is Failed - Message."); }
                        // Progress advances per contact even when its path could not be built.
                        singleT.OneItemCompleted(fileName);
                        if (singleT.CurrentItems == singleT.TotalItems) { break; }
                    }

                    LogMessager.WriteInfo("Step:generate html message over");
                    break;
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Save files to proper directory from list
        /// </summary>
        private void CommonSaveFileHandler()
        {
            try
            {
                // FileMode.CreateNew throws an IOException when a file already exists at SavePath;
                // the catch below logs it and the existing file is left untouched.
                using (FileStream fs = new FileStream(SavePath, FileMode.CreateNew, FileAccess.ReadWrite))
                {
                    // StreamWriter writes UTF-8 by default, which matches the charset meta tag of
                    // every head. The lists are written in fixed order, head, body, builder, end,
                    // one entry per line.
                    StreamWriter sw = new StreamWriter(fs);
                    foreach (string item in headList)
                    {
                        sw.WriteLine(item);
                    }

                    foreach (string item in bodyList)
                    {
                        sw.WriteLine(item);
                    }

                    foreach (string item in builderList)
                    {
                        sw.WriteLine(item);
                    }

                    foreach (string item in endList)
                    {
                        sw.WriteLine(item);
                    }

                    // Closing the writer flushes its buffered text to the stream; the using block
                    // then disposes the stream.
                    sw.Close();
                    fs.Close();
                }
            }
            catch (IOException)
            {
                // Only IOException is caught here; the log names the category but not the path.
                LogMessager.WriteInfo("EX-----:generate html error" + category.ToString());
            }
        }

        /// <summary>
        /// Copy html templete image
        /// </summary>
        private void CopyHtmlTempleteImage()
        {
            // Templates live in an htmltemp folder next to the application, with one subfolder per
            // page type.
            string apppath = ToolsHelperView.GetStartupPath();
            string tempPath = Path.Combine(apppath,"htmltemp");

            if (Directory.Exists(tempPath))
            {
                switch (category)
                {
                    // Messages and the two bookmark-style categories have template folders; every
                    // other category clears tempPath so nothing is copied.
                    case MenuItemCategory.Message:
                        tempPath = Path.Combine(tempPath, "message");
                        break;
                    case MenuItemCategory.Bookmarks:
                    case MenuItemCategory.SafariHistory:
                        tempPath = Path.Combine(tempPath, "bookmark");
                        break;
                    default:
                        tempPath = "";
                        break;
                }
            }

            // Also covers a missing htmltemp folder: tempPath then still points at htmltemp
            // itself, and this existence check fails.
            if (!string.IsNullOrEmpty(tempPath) && Directory.Exists(tempPath))
            {
                tempPath = System.IO.Path.Combine(tempPath, "img");
                // Images go to SaveFolder/img, matching the relative img/ URLs used by the
                // generated CSS, script and markup.
                string showFilePath = System.IO.Path.Combine(SaveFolder, "img");
                if (!Directory.Exists(showFilePath))
                {
                    Directory.CreateDirectory(showFilePath);
                }

                // Only files at the top level of the template img folder are copied; subfolders
                // are not.
                string[] files = Directory.GetFiles(tempPath);
                string folderchildPath = "";
                string fname = "";
                // The try wraps the whole loop, so the first copy that throws ends it;
                // FileInfo.CopyTo without an overwrite flag throws when the target file already
                // exists.
                try
                {
                    foreach (string item in files)
                    {
                        fname = Path.GetFileName(item);
                        folderchildPath = Path.Combine(showFilePath, fname);
                        if (File.Exists(item))
                        {
                            FileInfo sourcefile = new FileInfo(item);
                            sourcefile.CopyTo(folderchildPath);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                }
            }
        }

        /// <summary>
        /// Delete all list datas;
        /// </summary>
        private void CleanGenerateData()
        {
            // Resets all four lists, then requests a full garbage collection.
            headList.Clear();
            bodyList.Clear();
            builderList.Clear();
            endList.Clear();
            GC.Collect();
        }

        #region bookmarks html source
        /// <summary>
        /// BookmarksViewModel or SafariHistoryViewModel generate head url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateBookmarkOrHistoryHeadHtml(string pagetitle)
        {
            // Head for bookmark and history pages: shared page styles first, then either the tree
            // styles or the flat list styles depending on _generateParent.
            headList.Add("<!DOCTYPE html><html>");
            headList.Add(string.Format("<head><meta charset=\"utf-8\" /><title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Sans Unicode\", \"Lucida Grande\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 700px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            // Tree layout: folder and file icons come from img/folder2.png and img/file.png, and
            // nested lists start hidden with display none until the script opens them; #show marks
            // the root folder that starts open.
            if (_generateParent)
            {
                headList.Add(".cont{ background: #fff;padding: 10px 18px 0 18px;}");
                headList.Add(".cont p a{ text-decoration:none;}");
                headList.Add(".cont p a:hover{ text-decoration: underline; color: #3DC79C;}");
                headList.Add(".cont_block{padding: 5px 0 0 0; cursor:pointer;}");
                headList.Add(".fileder{ background: url(img/folder2.png) 0 5px no-repeat; line-height: 24px; padding: 0 0 0 48px;}");
                headList.Add(".li_p{background: url(img/folder2.png) 0 5px no-repeat; line-height: 24px; padding: 0 0 0 48px; margin: -15px 0 0 -46px;}");
                headList.Add(".cont_block_ul{ margin: 0 0 0 54px; display: none;}");
                headList.Add(".cont_block_ul_block{margin: 0 0 0 5px; display: none;}");
                headList.Add("#show{ display: block;}");
                headList.Add(".cont_block ul li { list-style:none; background: url(img/file.png) 0 3px no-repeat; padding: 0 0 0 25px; margin: 6px 0 8px 0;}");
                headList.Add(".cont_block ul li a{ text-decoration: none;}");
                headList.Add(".cont_block ul li a:hover{ text-decoration: underline; color: #3DC79C;}");
                headList.Add(".file{ background: url(img/file.png) 20px 5px no-repeat; line-height: 24px; padding: 0 0 0 48px;}");
                // list_fileder removes the file icon from li elements that hold a folder, since
                // the folder's own p.li_p draws the folder icon.
                headList.Add(".list_fileder{background-image: url() !important;}");

            }
            else
            {
                // Flat layout: a date and count banner followed by one li per link, with the name
                // shown above the URL.
                headList.Add(".cont{ background: #fff;}");
                headList.Add(".cont_block{padding:10px  0;}");
                headList.Add(".date{width: 640px; height: 32px; color: #3dc79c; font-size: 12px; font-weight: 12px; line-height: 32px; background: #f6f6f6; padding: 0 18px;}");
                headList.Add(".cont_block ul{ padding:  0 18px; list-style: none;}");
                headList.Add(".cont_block  li{ border-bottom: 1px solid #f4f4f4; padding: 10px 0;}");
                headList.Add(".cont_block  li span{ display: block;   color: #000;}");
                headList.Add(".cont_block  li a{color: #a3a3a3; text-decoration: none;}");
                headList.Add(".cont_block  li a:hover{ color: #3dc79c;}");
            }

            // Closes both the style block and the head; the body opening is added by
            // GenerateBookmarkOrHistoryBodyHtml.
            headList.Add("</style></head>");
        }

        /// <summary>
        /// BookmarksViewModel or SafariHistoryViewModel generate body url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateBookmarkOrHistoryBodyHtml(string pagetitle)
        {
            // Opens the body, the wrap container, the top title bar and the cont area that
            // builderList content goes into.
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
        }

        /// <summary>
        /// BookmarksViewModel or SafariHistoryViewModel generate end url
        /// </summary>
        private void GenerateBookmarkOrHistoryEndHtml()
        {
            // Closes the containers opened in the body; the closing body and html tags are added
            // only in tree mode, together with the script.
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</div>");
            if (_generateParent)
            {
                // The script makes the tree collapsible: each p.tree toggles the display of its
                // sibling list, parentNode.children[1], and swaps between folder.png for open and
                // folder2.png for closed.
                endList.Add("<script type=\"text/javascript\">");
                // getClass falls back to scanning tags with hasClass when the browser has no
                // getElementsByClassName.
                endList.Add("function getClass(tagName, classStr)");
                endList.Add("{ ");
                endList.Add("if (document.getElementsByClassName) ");
                endList.Add("{");
                endList.Add("return document.getElementsByClassName(classStr)");
                endList.Add("}else{");
                endList.Add("var nodes = document.getElementsByTagName(tagName),");
                endList.Add("ret = []");
                endList.Add(" for (var i = 0; i < nodes.length; i++)");
                endList.Add(" {");
                endList.Add(" if (hasClass(nodes[i], classStr))");
                endList.Add(" {");
                endList.Add("     \tret.push(nodes[i]);");
                endList.Add("  }");
                endList.Add(" }");
                endList.Add(" return ret;");
                endList.Add(" }");
                endList.Add("}");
                endList.Add("function hasClass(tagStr, classStr) {");
                endList.Add("var arr = tagStr.className.split(/\\s+/);");
                endList.Add("for (var i = 0; i < arr.length; i++) {");
                endList.Add("  if (arr[i] == classStr) {");
                endList.Add("  return true;");
                endList.Add("  }");
                endList.Add("}");
                endList.Add(" return false;");
                endList.Add(" }");
                // On load, the root element with id show gets the open folder icon and its list is
                // shown.
                endList.Add("window.onload = function() {");
                endList.Add("var show = document.getElementById(\"show\");");
                endList.Add("show.style.background = \"url(img/folder.png) 0 5px no-repeat\";");
                endList.Add("show.parentNode.children[1].style.display = \"block\"");
                endList.Add("}");
                // These click handlers are attached as soon as the script runs; the script sits
                // after the tree markup, so the p.tree elements already exist.
                endList.Add("var o = getClass(\"p\",\"tree\");");
                endList.Add("var len = o.length;");
                endList.Add("for (var i = 0; i < len; i++) {");
                endList.Add("\to[i].onclick = function() {");
                endList.Add("if (this.parentNode.children[1].style.display == \"none\" || this.parentNode.children[1].style.display == \"\") {");
                endList.Add("\tthis.parentNode.children[1].style.display = \"block\";");
                endList.Add("\tthis.style.background = \"url(img/folder.png) 0 5px no-repeat\";");
                endList.Add("} else {");
                endList.Add("\tthis.parentNode.children[1].style.display = \"none\";");
                endList.Add("this.style.background = \"url(img/folder2.png) 0 5px no-repeat\";");
                endList.Add("}");
                endList.Add("}");
                endList.Add("}");
                endList.Add("</script>");
                endList.Add("</body></html>");
            }
        }

        /// <summary>
        /// generate bookmarks or safari history content for html
        /// </summary>
        private void CreateBookmarkBuilderList()
        {
            // Builds the middle of the bookmark or history page in builderList. In tree mode it
            // starts with a fixed "Bookmark bar" root and renders top-level folders, then
            // top-level links, recursing through CreateBookmark; in flat mode it lists each link
            // with its name and URL.
            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:generate bookmark html");
            if (_generateParent)
            {
                // Top level means an empty ParentKeys list; fuBookmark holds the top-level links
                // and ziBookmark the top-level folders.
                List<Bookmark> fuBookmark = selectBookmarkDatas.FindAll(s => !s.IsFolder && s.ParentKeys.Count == 0);
                List<Bookmark> ziBookmark = selectBookmarkDatas.FindAll(s => s.IsFolder && s.ParentKeys.Count == 0);

                builderList.Add("<div class=\"cont_block\">");
                // The root gets id show, which the page script opens on load.
                builderList.Add(string.Format("<p class=\"fileder tree\" id=\"show\">{0}</p>", "Bookmark bar"));
                builderList.Add("<ul class=\"cont_block_ul\">");
                // Folders are emitted before loose links, so at the top level all folders are
                // listed first.
                if (ziBookmark != null && ziBookmark.Count > 0)
                {
                    foreach (var child in ziBookmark)
                    {
                        CreateBookmark(child);
                        if (singleT.CurrentItems == singleT.TotalItems) { break; }
                    }
                }

                //create fubookmark
                if (fuBookmark != null && fuBookmark.Count > 0)
                {
                    foreach (var fu in fuBookmark)
                    {
                        // Only top-level links send a progress message; folders and nested items
                        // report completion through CreateBookmark alone.
                        singleT.OnprogressMessage(fu.Name);
                        CreateBookmark(fu);
                        if (singleT.CurrentItems == singleT.TotalItems) { break; }
                    }
                }

                //create body end
                builderList.Add("</ul>");
                builderList.Add("</div>");
            }
            else
            {
                builderList.Add("<div class=\"cont_block\">");
                // Total Count shows selectBookmarkDatas.Count, which includes folder entries even
                // though they are not listed.
                builderList.Add(string.Format("<p class=\"date\">Create Time:{0}&nbsp;&nbsp;&nbsp;Total Count:{1}</p>", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), selectBookmarkDatas.Count));
                builderList.Add("<ul>");
                foreach (var item in selectBookmarkDatas)
                {
                    // Folders have no place in the flat list, so each is reported to
                    // ResultDataManager as failed and gets no li.
                    if (item.IsFolder)
                    {
                        ResultDataManager.getInstence().AddFailedToCollection(item.Name);
                    }
                    else
                    {
                        builderList.Add("<li>");
                        // The name is cut to 90 characters for display while the full name stays
                        // in the title tooltip; all parts are HTML-encoded.
                        builderList.Add(string.Format("<span title=\"{0}\" >{1}</span>", HtmlText(item.Name), HtmlText(CharacterEllipsisText(item.Name, 90))));
                        // An empty URL becomes "#" in the href, while the visible link text is
                        // taken from item.Url and so is empty.
                        string itemUrl = string.IsNullOrEmpty(item.Url) ? "#" : item.Url;
                        // The URL text is cut at 85 characters; a 120-character URL shows its
                        // first 85 characters followed by "...".
                        builderList.Add(string.Format("<a href=\"{0}\" target=\"_blank\" title=\"{1}\" >{2}</a>", HtmlText(itemUrl), HtmlText(item.Name), HtmlText(CharacterEllipsisText(item.Url, 85))));
                        builderList.Add("</li>");
                        singleT.OneItemCompleted(item.Name);
                    }
                }
                builderList.Add("</ul>");
                builderList.Add("</div>");
            }
            ToolsHelper.SysLog.LogMessager.WriteInfo("Step:generate bookmark html over");
        }

        /// <summary>
        /// Create bookmark item content
        /// </summary>
        /// <param name="bookmark"></param>
        private void CreateBookmark(Bookmark bookmark)
        {
            // Adds one entry to the tree: a folder becomes a nested li with its own clickable
            // p.tree and hidden list, filled recursively; a link becomes a li with an anchor
            // opening in a new tab. Only links count as completed progress items.
            if (bookmark.IsFolder)
            {
                builderList.Add("<li class=\"list_fileder\">");

                ////list add ul;
                builderList.Add("<div class=\"cont_block\">");
                builderList.Add(string.Format("<p class=\"li_p tree\">{0}</p>", HtmlText(bookmark.Name)));
                builderList.Add("<ul class=\"cont_block_ul_block\">");

                // A folder with no Key gets an empty list, since no child can refer to it.
                if (!string.IsNullOrEmpty(bookmark.Key))
                {
                    // Children are found by scanning the whole list for entries whose ParentKeys
                    // contain this folder's Key, so each folder costs a full pass, and an entry
                    // listing two folder keys appears under both folders.
                    List<Bookmark> childBookmarks = selectBookmarkDatas.FindAll(s => s.ParentKeys.Contains(bookmark.Key));

                    if (childBookmarks != null && childBookmarks.Count > 0)
                    {
                        foreach (var item in childBookmarks)
                        {
                            CreateBookmark(item);
                        }
                    }
                }
                // Closes the ul, the cont_block div and the li opened above, in that order.
                builderList.Add("</ul></div></li>");
            }
            else
            {
                // Empty URLs link to "#" so the anchor still renders as a link.
                string url = string.IsNullOrEmpty(bookmark.Url) ? "#" : bookmark.Url;
                builderList.Add(string.Format("<li><a href=\"{0}\" target=\"_blank\">{1}</a></li>", HtmlText(url), HtmlText(bookmark.Name)));
                singleT.OneItemCompleted(bookmark.Name);
            }
        }
        #endregion bookmarks html source

        #region Sms html source
        /// <summary>
        /// MessageViewModel generate head url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateMessageHeadHtml(string pagetitle)
        {
            // Head for message pages. Bubble styles come in three sets that share class names with
            // a suffix: none for the blue bubble, 2 for the grey left-hand bubble and 3 for the
            // green bubble; CreateMsgTextHtml picks the suffix.
            headList.Add("<!DOCTYPE html><html>");
            headList.Add("<head><meta charset=\"utf-8\"  />");
            // Asks Internet Explorer to render the page in IE7 emulation mode.
            headList.Add("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=EmulateIE7\" />");
            headList.Add(string.Format("<title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add("img{border: none;}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px; min-height: 300px; float: left;}");
            headList.Add(".cont h1{ width: 600px; height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(".date{ font-size: 14px; color: #919191; margin: 20px 0 0 250px;}");

            headList.Add(".imessage{font-size: 14px;color: #919191;text-align: center;margin: 20px 0 -10px 0;}");
            headList.Add(".right{ float: right;}");
            headList.Add(".left{ float: left;}");
            // Corner and edge images of the bubbles load from img/, which CopyHtmlTempleteImage
            // fills from the message template folder.
            headList.Add(".left_top{ width:14px;background:url(img/left_top.png) no-repeat;}");
            headList.Add(".right_top{ width: 14px;background:url(img/right_top.png) no-repeat;}");
            headList.Add(".right_mid{ background:url(img/right_mid.png) repeat-y;}");
            headList.Add(".left_bottom{background:url(img/left_bottom.png) no-repeat;}");
            headList.Add(".right_bottom{ width: 20px; height: 14px; background:url(img/right_bottom.png) no-repeat;}");

            headList.Add(".block_table{ width: 604px;  float: left; margin: 12px 0 0 0;}");
            headList.Add(".block_table tr td{ max-width: 302px;}");
            headList.Add(".left_top2{ width:22px;background:url(img/left_top2.png) no-repeat right;}");
            headList.Add(".right_top2{ width:14px; height:14px; background:url(img/right_top2.png) no-repeat;}");
            headList.Add(".right_mid2{ background:url(img/right_mid2.png) repeat-y right;}");
            headList.Add(".left_bottom2{background:url(img/left_bottom2.png) no-repeat left;  width: 22px; height: 14px; }");
            headList.Add(".right_bottom2{background:url(img/right_bottom2.png) no-repeat; }");
            headList.Add(".left_top3{ width:14px;background:url(img/left_top3.png) no-repeat;}");
            headList.Add(".right_top3{ width: 14px;background:url(img/right_top3.png) no-repeat;}");
            headList.Add(".right_mid3{ background:url(img/right_mid3.png) repeat-y;}");
            headList.Add(".left_bottom3{background:url(img/left_bottom3.png) no-repeat;}");
            headList.Add(".right_bottom3{ width: 20px; height: 14px; background:url(img/right_bottom3.png) no-repeat;}");

            headList.Add(".bg_color{ background: #20a8fe; color: #fff;}");
            headList.Add(".bg_color2{ background: #e9e9ed;}");
            headList.Add(".bg_color3{ background: #79eb60; color: #fff;}");
            // Image attachments are shown at most 300 pixels wide, half of the 604-pixel
            // block_table.
            headList.Add(".perview_img{max-width:300px}");
            headList.Add(".block_message{width: 300px; padding: 36px 0 0 0;}");
            // Non-image attachments render as a 170 by 89 pixel card with bg.png behind an icon
            // and the file name.
            headList.Add(".block_message p{width: 170px; height: 89px;background: url(img/bg.png) no-repeat;overflow: hidden;}");
            headList.Add(".block_message p img{display: block; margin: 0 auto;padding: 17px 0 14px;}");
            headList.Add(".block_message p span{ display: block;text-align: center;}");
            headList.Add(".clear{clear:both;}");
            headList.Add("</style></head>");
        }

        /// <summary>
        /// MessageViewModel generate body url
        /// </summary>
        private void GenerateMessageBodyHtml(string pagetitle,string contactName)
        {
            // An empty title or contact falls back to fixed placeholder text so the header is
            // never blank.
            if (string.IsNullOrEmpty(pagetitle)) { pagetitle = "Unkown Title"; }
            if (string.IsNullOrEmpty(contactName)) { contactName = "Unkown Contact"; }
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
            // The contact name is HTML-encoded; the page title comes from a resource string and is
            // inserted as is.
            bodyList.Add(string.Format("<h1>{0}</h1>", HtmlText(contactName)));
        }

        /// <summary>
        /// Notes generate body url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateNoteBodyHtml(string pagetitle,string noteName,string time)
        {
            // Notes use the same wrap, top and cont structure, plus a header row with the note
            // name on the left and its modify time on the right.
            bodyList.Add("<body>");
            bodyList.Add("<div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", pagetitle));
            bodyList.Add("<div class=\"cont\">");
            bodyList.Add("<div style=\"height: 32px; border-bottom: 1px solid #e5e5e5;\">");
            bodyList.Add(string.Format("<h1 style=\"float: left;\">{0}</h1>", HtmlText(noteName)));
            bodyList.Add(string.Format("<span style=\"float: right; margin: 10px 0 0 0;\">{0}</span></div>", HtmlText(time)));
        }

        /// <summary>
        /// MessageViewModel generate end url
        /// </summary>
        private void GenerateMessageEndHtml()
        {
            // Closes the cont and wrap divs opened by GenerateMessageBodyHtml, then the document.
            endList.Add("</div>");
            endList.Add("</div>");
            endList.Add("</body></html>");
        }

        /// <summary>
        /// Notes generate content for html
        /// </summary>
        /// <param name="noteItemVM"></param>
        private bool GenerateNoteContentHtml(NoteItemViewModel noteItemVM)
        {
            // The whole note content goes into one HTML-encoded div after a line break; the method
            // returns true in every case, so the caller always writes the file.
            builderList.Add("<br/>");
            builderList.Add(string.Format("<div>{0}</div>", HtmlText(noteItemVM.NoteContent)));
            return true;
        }

        /// <summary>
        /// MessageViewModel generate content for html
        /// </summary> 
        private bool GenerateMessageContentHtml(SMSContactViewModel contactVM)
        {
            // Builds the conversation for one contact: a service label, then for each message an
            // optional date line and either its attachments or its text split around attachment
            // markers. Failures while reading messages, dates, attachments or text are logged and
            // that message or part is skipped, so one bad item does not stop the file.
            string serviceType = "";
            bool isimessage = false;
            // Any ServiceName starting with i, in any case, counts as iMessage; empty or other
            // names count as a text message. For example "iMessage" lowers to "imessage" and
            // matches.
            string tempType = string.IsNullOrEmpty(contactVM.ServiceName) ? "" : contactVM.ServiceName.ToLower();
            if (tempType.StartsWith("i"))
            {
                isimessage = true;
                serviceType = "iMessage";
            }
            else
            {
                isimessage = false;
                serviceType = "Text Message";
            }
 
            builderList.Add(string.Format("<p class=\"imessage\">{0}</p>", serviceType));

            List<MessageModel> msgModels = null;
            try
            {
                // If reading the messages throws, msgModels stays null and the page keeps only the
                // service label.
                msgModels = contactVM.GetMessages(contactVM.IsNewDate);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Get Contact Message Exception:" + ex.Message); 
            }

            if (msgModels == null)
            {
                return true;
            }
            foreach (MessageModel messageModel in msgModels)
            {
                // A date line is emitted only for messages carrying GroupMsgDate, and only when
                // the conversion produced non-empty text.
                if (messageModel.GroupMsgDate != null)
                {
                    string msgTime = "";
                    try
                    {
                        DateTime dt = messageModel.GroupMsgDate.Value;
                        msgTime = ToolsHelperView.ConvertDateTimeToDateDetailedText(dt);
                    }
                    catch (Exception ex)
                    {
                        msgTime = "";
                        LogMessager.WriteInfo("Convert Message Time Exception:" + ex.Message);
                    }
                    if (!string.IsNullOrEmpty(msgTime))
                    {
                        builderList.Add(string.Format("<p class=\"date\">{0}</p>", msgTime));
                    }
                }

                // A bubble goes on the left only when the message is read and not sent; sent
                // messages always go on the right.
                bool isread = messageModel.IsRead;
                if (messageModel.IsSent) { isread = false; }

                List<MessageAtts> attList = null;
                try
                {
                    // Copies every attachment file into the Attachments folder before any markup
                    // uses their relative paths.
                    attList = GetMessageAttachemnts(messageModel.AttachmentList);
                }
                catch (Exception ex)
                {
                    attList = null;
                    LogMessager.WriteInfo("Copy Message Attachment Exception:" + ex.Message); 
                }

                // For non-text media only the attachment cards are shown; MsgText is not rendered.
                if (!messageModel.IsTextMedia)
                {
                    if (attList != null && attList.Count > 0)
                    {
                        foreach (MessageAtts tempatt in attList)
                        {
                            CreateAttachemntHtml(tempatt,isread);
                        }
                    }
                }
                else
                {
                    // U+FFFC, the object replacement character, marks where an attachment sits
                    // inside the text; the text is split there and attachments are placed between
                    // the pieces.
                    if (!string.IsNullOrEmpty(messageModel.MsgText) && messageModel.MsgText.Contains("￼"))
                    {
                        string[] txtcontent = messageModel.MsgText.Split('￼');
                        if (txtcontent != null && txtcontent.Count() > 0)
                        {
                            int attindex = 0;
                            // Each piece gets a text bubble, even an empty one, and after each
                            // inner piece comes attList[attindex]. Example: "A￼B" splits into "A"
                            // and "B": bubble A, then attList[0], then bubble B with no attachment
                            // because the text does not end with the marker.
                            for (int i = 0; i < txtcontent.Length; i++)
                            {
                                try
                                {
                                    CreateMsgTextHtml(txtcontent[i], isimessage, isread);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.WriteInfo("Create Message Text Exception:" + ex.Message);
                                }
                                //create att content
                                if (messageModel.AttachmentList != null && messageModel.AttachmentList.Count > 0)
                                {
                                    // After the last piece an attachment is added only when the
                                    // text ends with the marker, and then it is the last entry of
                                    // attList rather than attList[attindex].
                                    if (i == (txtcontent.Length - 1))
                                    {
                                        if (messageModel.MsgText[messageModel.MsgText.Length - 1] == '￼')
                                        {
                                            if (attList != null && attList.Count > attindex)
                                            {
                                                CreateAttachemntHtml(attList[attList.Count - 1],isread);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (attList.Count > attindex)
                                        {
                                            CreateAttachemntHtml(attList[attindex],isread);
                                        }
                                    }
                                    // attindex advances once per piece, whether or not an
                                    // attachment was emitted.
                                    attindex++;
                                }
                            }
                        }
                    }
                    else
                    {
                        try
                        {
                            // Text without markers becomes a single bubble.
                            CreateMsgTextHtml(messageModel.MsgText, isimessage, isread);
                        }
                        catch (Exception ex)
                        {
                            LogMessager.WriteInfo("Create Message Text 1 Exception:" + ex.Message);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Create text content for message card
        /// </summary>
        /// <param name="msgText"></param>
        private void CreateMsgTextHtml(string msgText,bool isimessage,bool isread)
        {

            // Draws one chat bubble as a three-row table of corner, edge and fill cells with a
            // 36-pixel avatar cell spanning all rows. Read messages sit on the left with the
            // avatar first and style suffix 2; the rest sit on the right with the avatar last,
            // using no suffix for iMessage and suffix 3 plus an outer cont_block for text
            // messages.
            string alignStr = "";
            string blockTable = "block_table";

            string stype = "";
            if (isread)
            {
                alignStr = "left";
                stype = "2";
            }
            else 
            {
                if (isimessage)
                {
                    stype = "";
                }
                else
                {
                    stype = "3";
                    blockTable = "cont_block";
                }
                alignStr = "right";
            }


            // Three wrapper divs are opened here and closed together after the table.
            builderList.Add(string.Format("<div class=\"{0}\">", blockTable));
            builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
            builderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", alignStr));
            builderList.Add("<tr>");
            if (isread)
            {
                builderList.Add(" <td rowspan=\"3\" valign=\"bottom\"><img height=\"36\"  src=\"img/photo.png\" /></td>");
                builderList.Add(string.Format("<td class=\"left_top{0}\"></td>", stype));
                builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>", stype));
                builderList.Add(string.Format("<td class=\"right_top{0}\"></td>",stype));
            }
            else
            {
                builderList.Add(string.Format("<td class=\"left_top{0}\"></td>", stype));
                builderList.Add(string.Format("<td width=\"auto\" class=\"bg_color{0}\" height=\"12\"></td>",stype));
                builderList.Add(string.Format("<td class=\"right_top{0}\"></td>",stype));
                builderList.Add(" <td rowspan=\"3\" valign=\"bottom\"><img height=\"36\" src=\"img/photo.png\" /></td>");
            }
            builderList.Add("</tr>");

            if (isread)
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"right_mid{0}\"></td>", stype));
                // Only the centre cell holds the message text, HTML-encoded; the surrounding cells
                // draw the rounded border through the suffixed CSS classes.
                builderList.Add(string.Format("<td  class=\"bg_color{0}\">{1}</td>",stype, HtmlText(msgText)));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\" width=\"14\"></td></tr>", stype));
            }
            else
            {
                builderList.Add(string.Format("<tr><td height=\"auto\"  class=\"bg_color{0}\"></td>", stype));
                builderList.Add(string.Format("<td  class=\"bg_color{0}\">{1}</td>", stype, HtmlText(msgText)));
                builderList.Add(string.Format("<td  class=\"right_mid{0}\" width=\"14\"></td></tr>",stype));
            }

            builderList.Add(string.Format("<tr><td class=\"left_bottom{0}\"></td>",stype));
            builderList.Add(string.Format("<td  class=\"bg_color{0}\"></td>",stype));
            builderList.Add(string.Format("<td class=\"right_bottom{0}\"></td></tr></table>", stype));
            builderList.Add("</div></div></div>");
  
        }

        /// <summary>
        /// Create attachment content of html
        /// </summary>
        /// <param name="attItem"></param>
        private void CreateAttachemntHtml(MessageAtts attItem,bool isread)
        {
            // Renders one attachment. It prefers the copied preview path and falls back to the
            // source image path, returning without output when both are empty or the chosen file
            // does not exist. Image extensions become a linked thumbnail; anything else becomes a
            // file card showing the name.
            if (string.IsNullOrEmpty(attItem.PerviewlocalPath) && string.IsNullOrEmpty(attItem.SourceImgPath)) { return; }

            string attPath = "";
            //check file exits
            if (!string.IsNullOrEmpty(attItem.PerviewlocalPath)) { attPath = attItem.PerviewlocalPath; }
            else { attPath = attItem.SourceImgPath; }
            if (!File.Exists(attPath)) { return; }

            string alignstr = "";
            if (isread) { alignstr = "left"; }
            else { alignstr = "right"; }

            //get attachment name
            string erroeName = "";
            try
            {
                erroeName = Path.GetFileName(attPath);
            }
            catch(Exception ex)
            {
                erroeName = "Unkown Name";
                LogMessager.WriteInfo("Get Attachment FileName Exception:" + ex.Message);
            }

            // The lowercased file name is passed on so the extension test is case-insensitive:
            // "PHOTO.JPG" becomes "photo.jpg" and matches.
            string fileExt = erroeName.ToLower();

            //check attname is image
           bool  isAttImage = CheckAttachmentIsImage(fileExt);
            //create card content

           if (isAttImage)
           {
               builderList.Add("<div class=\"block_table\">");
               builderList.Add("<div class=\"block_table\"><div class=\"block_table\">");
               builderList.Add(string.Format("<table class=\"{0}\" width=\"auto\" height=\"auto\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">", alignstr));
               // The thumbnail uses the preview's relative path when there is one, else the
               // source's; the link always targets the source relative path.
               string perPath = string.IsNullOrEmpty(attItem.PerviewRelativePath) ? attItem.SourceRelativePath : attItem.PerviewRelativePath;
                builderList.Add(string.Format("<tr><td><a href=\"{0}\" target=\"_blank\"><img src=\"{1}\" class=\"perview_img\"/></a></td></tr></table>", HtmlText(attItem.SourceRelativePath), HtmlText(perPath)));
               builderList.Add("</div></div></div>");
           }
           else
           {
               // A clearing div ends the float of earlier bubbles before the file card.
               builderList.Add("<div class=\"clear\" />");
               if (isread){
                    builderList.Add("<div class=\"block_message\" >");
                    builderList.Add("<p>");
               }
               else
               {
                   // File cards of unread or sent messages float right, matching the bubble side.
                   builderList.Add("<div class=\"block_message right\" >");
                    builderList.Add("<p class=\"right\">");
               }                
               builderList.Add("<img src=\"img/files.png\"  width=\"36\" height=\"36\">");
               builderList.Add(string.Format("<span>{0}</span>", HtmlText(erroeName)));
               builderList.Add("</p></div>");
           }
        }

        /// <summary>
        /// Check whether the attachment format is image
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool CheckAttachmentIsImage(string fileName)
        {
            // Only png, jpg, jpeg, gif and bmp endings count as images, compared as given, so
            // callers pass a lowercased name.
            if (fileName.EndsWith(".png") || fileName.EndsWith(".jpg") ||
                    fileName.EndsWith(".jpeg") || fileName.EndsWith(".gif") || fileName.EndsWith(".bmp"))
            { return true; }
          
            return false;
        }
        /// <summary>
        /// Get message attachemnts
        /// </summary>
        /// <param name="attachmentList"></param>
        /// <returns></returns>
        private List<MessageAtts> GetMessageAttachemnts(List<AttachmentModel> attachmentList)
        {
            // Returns null for a null input and otherwise one MessageAtts per attachment that has
            // a detail list; attachments without details are left out, so indexes here can differ
            // from those of the message's AttachmentList.
            List<MessageAtts> attlist = new List<MessageAtts>();
            if (attachmentList == null) { return null; }

            foreach (AttachmentModel itematt in attachmentList)
            {
                if (itematt.AttachDetailList != null)
                {
                    MessageAtts msgAttach = new MessageAtts();
                    foreach (AttachDetailModel detailAtt in itematt.AttachDetailList)
                    {
                        // Each detail fills either the preview or the source fields of the same
                        // MessageAtts, so an attachment with both kinds ends up with both sets of
                        // paths.
                        CopyAttachemnt(detailAtt, msgAttach);
                    }
                    attlist.Add(msgAttach);
                }
            }

            return attlist;
        }

        /// <summary>
        /// copy attachemnt to file
        /// </summary>
        /// <param name="attachItem"></param>
        /// <param name="msgAttach"></param>
        private void CopyAttachemnt(AttachDetailModel attachItem, MessageAtts msgAttach)
        {
            // Copies one attachment file into SaveFolder/Attachments and records its source, local
            // and page-relative paths on msgAttach. Details without an AttachFilePath are ignored.
            string picSourcePath = ""; string picLocalPath = "";
            string erroName = ""; string perBase64Str = "";
            picSourcePath = attachItem.AttachFilePath;

            if (string.IsNullOrEmpty(picSourcePath)) { return; }
            erroName = attachItem.FileName;
            string fileChildPath = System.IO.Path.Combine(SaveFolder, "Attachments");
            if (!Directory.Exists(fileChildPath)) { Directory.CreateDirectory(fileChildPath); }
            try
            {
                // Without a FileName, the name is taken from the source path.
                if (string.IsNullOrEmpty(erroName)) { erroName = Path.GetFileName(picSourcePath); }
                picLocalPath = Path.Combine(fileChildPath, erroName);
                // On a name clash the name gets a prefix: "photo.jpg" becomes a 14-digit
                // yyyyMMddHHmmss stamp, an underscore and "photo.jpg", and GetGenarateFilePath
                // turns that into the final path.
                if (File.Exists(picLocalPath))
                {
                    picLocalPath = singleT.GetGenarateFilePath(fileChildPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + erroName);
                }

                // File.Copy without an overwrite flag throws when the target exists; any failure
                // here leaves the local and relative paths empty.
                File.Copy(picSourcePath, picLocalPath);
                // The page links to the relative path Attachments/name, so the HTML files and the
                // Attachments folder have to stay side by side.
                perBase64Str = string.Format("Attachments/{0}", Path.GetFileName(picLocalPath));
            }
            catch
            {
                perBase64Str = "";
                picLocalPath = "";
            }

            // IsPerviewImage decides which half of msgAttach receives the paths; the source path
            // is stored even when the copy failed.
            if (attachItem.IsPerviewImage)
            {
                msgAttach.PerviewImgPath = picSourcePath;
                msgAttach.PerviewlocalPath = picLocalPath;
                msgAttach.PerviewRelativePath = perBase64Str;
            }
            else
            {
                msgAttach.SourceImgPath = picSourcePath;
                msgAttach.SourcelocalPath = picLocalPath;
                msgAttach.SourceRelativePath = perBase64Str;
            }
        }

        #endregion Sms html source

        #region CallHistory html source
        /// <summary>
        /// CallHistoryViewModel generate head url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateCallHistoryHeadHtml(string pagetitle)
        {
            // Head for call history pages; the .cont table td rule puts 30 pixels above each call
            // row.
            headList.Add("<!DOCTYPE html><html><head>");
            headList.Add("<meta charset=\"utf-8\" />");
            headList.Add(string.Format("<title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px;}");
            headList.Add(".cont h1{ height: 32px; font-size:20px; color: #000;  border-bottom: 1px solid #e5e5e5;}");
            headList.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");
        }
        /// <summary>
        /// CallHistoryViewModel generate body url
        /// </summary>
        private void GenerateCallHistoryBodyHtml(string contactName)
        {
            // The coloured top bar shows the contact name instead of the page title used by the
            // other categories.
            bodyList.Add("<body><div class=\"wrap\">");
            bodyList.Add(string.Format("<div class=\"top\">{0}</div>", HtmlText(contactName)));
            bodyList.Add("<div class=\"cont\">");
        }

        /// <summary>
        /// CallHistoryViewModel or Notes generate end url
        /// </summary>
        private void GenerateCallHistoryEndHtml()
        {
            // One string closes the cont and wrap divs, the body and the document; notes reuse it.
            endList.Add("</div></div></body></html>");
        }

        /// <summary>
        /// CallHistoryViewModel generate content url
        /// </summary>
        private void GenerateCallHistoryBuilderList(IEnumerable<CallHistoryItemViewModel> callHistorys)
        {
            // The table is 604 pixels wide, the sum of its four columns: 175 for the number, 225
            // for the call time, 100 for the state and 104 for the duration.
            builderList.Add("<table cellpadding=\"0\" cellspacing=\"0\" width=\"604\" >");
            foreach (var item in callHistorys)
            {
                singleT.OnprogressMessage(item.Number);
                builderList.Add(string.Format("<tr><td width=\"175\">{0}</td>", HtmlText(item.Number)));
                builderList.Add(string.Format("<td width=\"225\">{0}</td>", HtmlText(item.CallTimeString)));
                // State and Duration are turned into text with Convert.ToString before encoding.
                builderList.Add(string.Format("<td width=\"100\">{0}</td>", HtmlText(Convert.ToString(item.State))));
                builderList.Add(string.Format("<td width=\"104\">{0}</td></tr>", HtmlText(Convert.ToString(item.Duration))));
                singleT.OneItemCompleted(item.Number);
            }
            builderList.Add("</table>");
        }
        #endregion CallHistory html source

        #region Notes html source
        /// <summary>
        /// NotesViewModel generate head url
        /// </summary>
        /// <param name="pagetitle"></param>
        private void GenerateNoteHeadHtml(string pagetitle)
        {
            // Matches the call history head except that h1 has no bottom border, since the note
            // body draws the border on its header row.
            headList.Add("<!DOCTYPE html><html><head>");
            headList.Add("<meta charset=\"utf-8\" />");
            headList.Add(string.Format("<title>{0}</title>", pagetitle));
            headList.Add("<style type=\"text/css\">");
            headList.Add("*{margin: 0;padding: 0; font:normal 12px \"Lucida Grande\", \"Lucida Sans Unicode\", \"Arial\";color:#333;}");
            headList.Add("body{ background: #eee}");
            headList.Add(".wrap{ width: 640px; margin: 0 auto;}");
            headList.Add(".top{ width: 100%; height: 42px; background: #3dc79c; text-align: center; font-size: 18px; color: #fff; font-weight: bolder; line-height: 42px;}");
            headList.Add(".cont{ background: #fff; padding: 18px;}");
            headList.Add(".cont h1{ height: 32px; font-size:20px; color: #000;}");
            headList.Add(".cont p{ font-size: 14px;  line-height:24px; color: #000; margin: 14px 0 0 0;}");
            headList.Add(".cont table td{ font-size: 14px; text-align: left; line-height: 18px; padding: 30px 0 0 0;}");
            headList.Add("</style></head>");
        }

        #endregion Notes html source

        #region Generate img and file 

        /// <summary>
        /// Get the save path as html
        /// </summary>
        /// <param name="name">file name</param>
        /// <returns></returns>
        private bool GetSavePath(string name)
        {
            // Builds the per-item path for name.html under SaveFolder and stores it in SavePath,
            // the field CommonSaveFileHandler writes to; an empty result reports failure.
            SavePath = singleT.GetGenarateFilePath(SaveFolder, name, ".html");
            if (string.IsNullOrEmpty(SavePath)) { return false; }
            return true;
        }
        
        #endregion

        /// <summary>
        /// Overstriker length characters
        /// </summary>
        /// <param name="text"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        private string CharacterEllipsisText(string text, int length)
        {
            // Cuts text longer than length and appends "...": with length 90, a 100-character name
            // becomes its first 90 characters plus the dots, 93 in all. Null, empty and shorter
            // text come back unchanged.
            if (!string.IsNullOrEmpty(text) && text.Length > length)
            {
                return text.Substring(0, length) + "...";
            }
            return text;
        }

        /// <summary>
        /// Encode plain text for html output
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string HtmlText(string text)
        {
            // Null and empty text come back unchanged; anything else is encoded, so "Tom & Jerry
            // <3>" becomes "Tom &amp; Jerry &lt;3&gt;".
            return string.IsNullOrEmpty(text) ? text : WebUtility.HtmlEncode(text);
        }
    }
}
