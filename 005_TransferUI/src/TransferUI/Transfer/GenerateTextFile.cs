/*
 * Exports notes, calendar events, call history or messages from a device or backup view model into
 * one UTF-8 text file. SaveGenerateFile resolves the folder and target path through
 * SingleTransfer, then StartGenerateFiles picks the builder for the category. Each builder gathers
 * all items or only the selected ones, turns each into a generateItem of tab-separated lines and
 * appends it to generateItemList. For unregistered software the list is cut to the free item
 * count, and the items are then written in order with progress reported per item. Message export
 * also copies attachment files into an Attachments folder beside the output.
 */
using CalrivioPodLib.Transfer.ResultData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ToolsHelper.SysLog;
using ToolsHelper.RegisterInfo;
using System.Windows;
using TransferUI.Model;
using CalrivioPodLib.Parsers.Information;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel.Backup;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel;

namespace TransferUI.Transfer
{
    /// <summary>
    /// generateItemList only grows within an instance. A second SaveGenerateFile call on the same
    /// object adds new items on top of those from the first call and writes them all.
    /// </summary>
    public class GenerateTextFile
    {
        #region API

        /// <summary>
        /// Stores the export category, the source view model and whether all items or only the
        /// selected ones are exported. No data is read until SaveGenerateFile runs.
        /// </summary>
        public GenerateTextFile(MenuItemCategory category, ViewModelBase viewModel, bool generateAll)
        {
            this.category = category;
            this.ViewModelObject = viewModel;
            this.generateAll = generateAll;
        }

        public void SaveGenerateFile()
        {
            // SaveFolder must be set before StartGenerateFiles runs, because message export builds
            // its attachment folder from it and GetSavePath resolves names inside it.
            SaveFolder = singleT.GetExportPath(this.category);
            LogMessager.WriteInfo("Step:generate text" + this.category);
            SavePath = singleT.GetGenarateFilePath(SaveFolder, GenerateEnum.Txt, this.category);
            SoftwareInfo info = SoftwareInfo.getInstence();
            // An empty path from SingleTransfer stops the export before any data is gathered or
            // any attachment is copied.
            if (string.IsNullOrEmpty(SavePath))
            {
                LogMessager.WriteInfo("Save File Path Is Null. Generate txt Error.");
                return;
            }
            // Returns false for notes or calendar with nothing to export and for unsupported
            // categories. The call history and message builders always return true, even when they
            // add no items, and that case produces an empty file.
            if (!StartGenerateFiles())
            {
                LogMessager.WriteInfo("Getting data returns null. Generate txt Error.");
                return;
            }
            if (!SoftwareInfo.IsRegister)
            {
                ProgramValidTools tools = ProgramValidTools.getInstance();
                // Example: with FreeItems of 10 and 25 collected items, IsExceedLimit is set and
                // only the first 10 items are written. Attachments for all messages were already
                // copied while the items were built.
                if (generateItemList.Count > tools.FreeItems)
                {
                    singleT.IsExceedLimit = true;
                    generateItemList = generateItemList.GetRange(0, tools.FreeItems);
                }
            }
            try
            {
                // Passing false for append overwrites any existing file at SavePath instead of
                // adding to it.
                using (StreamWriter writer = new StreamWriter(SavePath, false, Encoding.UTF8))
                {
                    foreach (generateItem item in generateItemList)
                    {
                        // Progress is reported before an item's lines are written and completion
                        // after them, once per generateItem.
                        singleT.OnprogressMessage(item.ItemName);
                        foreach (string str in item.ContentList)
                        {
                            writer.WriteLine(str);
                            continue;
                        }
                        singleT.OneItemCompleted(item.ItemName);
                        continue;
                    }
                    writer.Close();
                    writer.Dispose();
                }
            }
            catch (IOException exception)
            {
                // Only IOException is handled here. Other exception types thrown while writing
                // propagate to the caller.
                LogMessager.WriteInfo("EX----:generate text file" + exception.Message.ToString());
            }
            LogMessager.WriteInfo("Step:generate text " + this.category);
        }

        #endregion
        #region MemberVariables

        /// <summary>
        /// Selects the builder in StartGenerateFiles. The default Other matches no case, so it
        /// yields false.
        /// </summary>
        private MenuItemCategory category = MenuItemCategory.Other;
        private SingleTransfer singleT = SingleTransfer.GetInstance();
        private ViewModelBase ViewModelObject;
        private bool generateAll;
        /// <summary>
        /// Set on the first GetSingelMessageInfo call to an Attachments folder inside SaveFolder,
        /// then reused for every later contact.
        /// </summary>
        private string attachmentPath = "";

        #endregion MemberVariables

        #region Methods

        /// <summary>
        /// Notes and Calendar return whether anything was selected, CallHistory and Message always
        /// return true, and any other category returns false.
        /// </summary>
        private bool StartGenerateFiles()
        {
            bool generateResult = false;
            switch (category)
            {
                case MenuItemCategory.Notes:
                    generateResult = CreatNoteInfo();
                    break;
                case MenuItemCategory.Calendar:
                    generateResult = CreatCalendarInfo();
                    break;
                case MenuItemCategory.CallHistory:
                    generateResult = CreatCallHistoryInfo();
                    break;
                case MenuItemCategory.Message:
                    generateResult = CreatMessageInfo();
                    break;
                default:
                    break;
            }

            return generateResult;
        }

        /// <summary>
        /// Accepts the device NoteViewModel or BackupNoteViewModel; any other type leaves
        /// selectedNote null and returns false. A note whose lines come back null is recorded as
        /// failed by its title, and the method still returns true.
        /// </summary>
        private bool CreatNoteInfo()
        {
            List<NoteItemViewModel> selectedNote = null;
            if (ViewModelObject is NoteViewModel)
            {
                //this is from device

                NoteViewModel viewModel = ViewModelObject as NoteViewModel;
                if (generateAll)
                {
                    selectedNote = viewModel.GetAllItems();
                }
                else
                {
                    selectedNote = viewModel.GetSelectedItems();
                }
            }
            else if (ViewModelObject is BackupNoteViewModel)
            {
                //this is from backup

                BackupNoteViewModel viewModel = ViewModelObject as BackupNoteViewModel;
                if (generateAll)
                {
                    selectedNote = viewModel.GetAllItems();
                }
                else
                {
                    selectedNote = viewModel.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
            }

            if (selectedNote != null && selectedNote.Count > 0)
            {
                foreach (NoteItemViewModel selectedNoteItem in selectedNote)
                {
                    List<string> singelNoteInfo = GetSingelNoteInfo(selectedNoteItem);
                    if (singelNoteInfo == null)
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddFailedToCollection(selectedNoteItem.NoteTitle);
                        LogMessager.WriteInfo("Create Note Text Failed. SingelNotes Is Null, current item:");
                    }
                    else
                    {
                        // Each item gets its own copy of the lines through the shared contentList
                        // field.
                        contentList = new List<string>(singelNoteInfo);
                        generateItemList.Add(new generateItem(selectedNoteItem.NoteTitle, contentList));
                    }
                }
                return true;
            }
            LogMessager.WriteInfo("select item of NoteViewModel is null.");
            return false;
        }

        /// <summary>
        /// Produces five lines: title, separator, column header, one tab-separated row and a lone
        /// carriage return. Example: a note titled "A" with empty content gives the row "A", tab,
        /// ModifyDate, tab, "Null", because ConvertContent turns the empty text into "Null".
        /// </summary>
        private List<string> GetSingelNoteInfo(NoteItemViewModel info)
        {
            if (info != null)
            {
                return new List<string>
                            {
                                info.NoteTitle ,
                                "-------------------------------------------------------------------------------------------------------------------",
                                "Title\tDate\tContent",       //-------------------Header------------------//
                                 ConvertContent(info.NoteTitle)    +
                                "\t"    +
                                info.ModifyDate   + 
                                "\t"    +
                                (ConvertContent(CovertNoteContent(info.NoteContent))) ,
                                "\r"
                            };
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Strips simple HTML from note bodies. Each &lt;div&gt; becomes a line break, &lt;/div&gt;
        /// and &lt;br&gt; are removed, &amp;nbsp; becomes a space, and other tags pass through.
        /// Example: "&lt;div&gt;a&lt;/div&gt;&lt;div&gt;b&lt;/div&gt;" becomes "\r\na\r\nb", so one
        /// note row can span several lines in the file.
        /// </summary>
        private string CovertNoteContent(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }
            str = str.Replace("<div>", "\r\n");
            str = str.Replace("</div>", "");
            str = str.Replace("<br>", "");
            str = str.Replace("&nbsp;", " ");
            return str;
        }

        /// <summary>
        /// Follows the same pattern as notes, using the device CalendarViewModel or
        /// BackupCalendarViewModel. Each event is named by its Summary, and a null line list
        /// records that Summary as failed.
        /// </summary>
        private bool CreatCalendarInfo()
        {
            List<CalendarItemViewModel> selectedCalendar = null;
            if (ViewModelObject is CalendarViewModel)
            {
                //this is from device
                CalendarViewModel viewModel = ViewModelObject as CalendarViewModel;
                if (generateAll)
                {
                    selectedCalendar = viewModel.GetAllItems();
                }
                else
                {
                    selectedCalendar = viewModel.GetSelectedItems();
                }
            }
            else if (ViewModelObject is BackupCalendarViewModel)
            {
                //this is from backup
                BackupCalendarViewModel viewModel = ViewModelObject as BackupCalendarViewModel;
                if (generateAll)
                {
                    selectedCalendar = viewModel.GetAllItems();
                }
                else
                {
                    selectedCalendar = viewModel.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not CalendarViewModel");
            }

            if (selectedCalendar != null && selectedCalendar.Count > 0)
            {
                foreach (CalendarItemViewModel selectCalentarItem in selectedCalendar)
                {
                    List<string> singelCalendarInfo = GetSingelCalendarInfo(selectCalentarItem);
                    if (singelCalendarInfo == null)
                    {
                        ResultDataManager resultManager = ResultDataManager.getInstence();
                        resultManager.AddFailedToCollection(selectCalentarItem.Summary);
                        LogMessager.WriteInfo("write text calendar fail note is null:");
                    }
                    else
                    {
                        contentList = new List<string>(singelCalendarInfo);
                        generateItemList.Add(new generateItem(selectCalentarItem.Summary, contentList));
                    }
                }
                return true;
            }
            LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            return false;
        }

        private List<string> GetSingelCalendarInfo(CalendarItemViewModel info)
        {
            if (info != null)
            {
                List<string> list = new List<string>();
                list.Add(info.Summary);
                list.Add("-------------------------------------------------------------------------------------------------------------------");
                list.Add("Summary\tDescription\tLocation\tUrl\tIsAllday\tStart Time\tEnd Time");//-------------------Header------------------//
                // Start and end times use month-day-year with 24-hour time. A formatted DateTime
                // is never empty, so those two columns never show Null.
                list.Add(ConvertContent(info.Summary) + 
                        "\t" + 
                        ConvertContent(info.Description) +
                        "\t"+
                        ConvertContent(info.Location) + 
                        "\t" + 
                        ConvertContent(info.Url) + 
                        "\t" + 
                        info.IsAllday + 
                        "\t" + 
                        ConvertContent(info.StartTime.ToString("MM-dd-yyyy HH:mm:ss")) +
                        "\t" +
                        ConvertContent(info.EndTime.ToString("MM-dd-yyyy HH:mm:ss")));
                list.Add("\r");

                return list;
            }
            return null;
        }

        /// <summary>
        /// Only BackupCallHistoryViewModel is accepted. Calls are grouped by Name, giving one
        /// generateItem per name with a header followed by one row per call. Only GetSavePath's
        /// success decides whether a group is written.
        /// </summary>
        private bool CreatCallHistoryInfo()
        {
            List<CallHistoryItemViewModel> selectedCallHistory = null;
            if (ViewModelObject is BackupCallHistoryViewModel)
            {

                BackupCallHistoryViewModel viewModel = ViewModelObject as BackupCallHistoryViewModel;
                if (generateAll)
                {
                    selectedCallHistory = viewModel.GetAllItems();
                }
                else
                {
                    selectedCallHistory = viewModel.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not BackupCallHistoryViewModel");
            }

            if (selectedCallHistory != null && selectedCallHistory.Count > 0)
            {
                // GroupBy keeps names in first-seen order and calls in their original order within
                // each group. A null Name forms its own group with a null key.
                var callLogsByName = selectedCallHistory.GroupBy(l => l.Name);

                foreach (var callList in callLogsByName)
                {
                    string callName = callList.Key;
                    if (GetSavePath(callName))
                    {
                        contentList = new List<string>();
                        contentList.Add(callName);
                        contentList.Add("-------------------------------------------------------------------------------------------------------------------");
                        contentList.Add("Number\t        Type\t        Call Time\t        Duration");//-------------------Header------------------//
                        List<string> singelCallHistory = GetSingelCallHistoryInfo(callList);
                        if (singelCallHistory != null && singelCallHistory.Count > 0)
                        {
                            contentList.AddRange(singelCallHistory);
                            generateItemList.Add(new generateItem(callName, contentList));
                        }
                        else
                        {
                            LogMessager.WriteInfo("write text error callList is null");
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("get save path fail");
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of NoteDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Each call becomes Number, State, CallTimeString and Duration joined by tabs, with Null
        /// for empty fields, and the block ends with a lone carriage return. An empty sequence
        /// returns null, so the group is only logged.
        /// </summary>
        private List<string> GetSingelCallHistoryInfo(IEnumerable<CallHistoryItemViewModel> callhistorys)
        {
            if (callhistorys != null && callhistorys.Count() > 0)
            {
                List<string> list = new List<string>();

                foreach (CallHistoryItemViewModel callhistory in callhistorys)
                {
                    list.Add(ConvertContent(callhistory.Number) + 
                            "\t" + 
                            ConvertContent(callhistory.State) + 
                            "\t" + 
                            ConvertContent(callhistory.CallTimeString) + 
                            "\t" + 
                            ConvertContent(callhistory.Duration));
                }
                list.Add("\r");
                return list;
            }
            else
            {
                return null;
            }                
        }

        /// <summary>
        /// Accepts device or backup message view models. A contact's label is SMSName, or
        /// PhoneNumber when SMSName is empty, and that label is used for GetSavePath. The
        /// generateItem itself is always named by PhoneNumber.
        /// </summary>
        private bool CreatMessageInfo()
        {
            List<SMSContactViewModel> selectedMessageContact = null;
            if (ViewModelObject is MessageViewModel)
            {
                MessageViewModel viewModel = ViewModelObject as MessageViewModel;
                if (generateAll)
                {
                    selectedMessageContact = viewModel.GetAllItems();
                }
                else
                {
                    selectedMessageContact = viewModel.GetSelectedItems();
                }
            }
            else if (ViewModelObject is BackupMessageViewModel)
            {
                BackupMessageViewModel viewModel = ViewModelObject as BackupMessageViewModel;
                if (generateAll)
                {
                    selectedMessageContact = viewModel.GetAllItems();
                }
                else
                {
                    selectedMessageContact = viewModel.GetSelectedItems();
                }
            }
            else
            {
                LogMessager.WriteInfo("view model object is not MessageViewModel");
            }

            if (selectedMessageContact != null && selectedMessageContact.Count > 0)
            {
                foreach (SMSContactViewModel contact in selectedMessageContact)
                {
                    string contactName = string.IsNullOrEmpty(contact.SMSName) ? contact.PhoneNumber : contact.SMSName;
                    if (GetSavePath(contactName))
                    {
                        List<string> singelMessageInfo = GetSingelMessageInfo(contact);
                        if (singelMessageInfo != null)
                        {
                            contentList = new List<string>(singelMessageInfo);
                            generateItemList.Add(new generateItem(contact.PhoneNumber, contentList));
                        }
                        else
                        {
                            LogMessager.WriteInfo("Messages Is Null.");
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("view model object is not NoteDetailViewModel");
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("select item of SMSDetailViewModel is null.");
            }
            return true;
        }

        /// <summary>
        /// Creates the attachments folder on first use. It then builds a name-and-number title, a
        /// separator and a header, followed by one row per message with date, type, text and
        /// bracketed attachment paths. Returns null when the contact is null or GetMessages returns
        /// null.
        /// </summary>
        private List<string> GetSingelMessageInfo(SMSContactViewModel contact)
        {
            if (contact == null)
            {
                return null;
            }

            string attachmentPathName = "Attachments";
            attachmentPath = string.IsNullOrEmpty(attachmentPath) ? Path.Combine(SaveFolder, attachmentPathName) : attachmentPath;
            if (!Directory.Exists(attachmentPath))
            {
                Directory.CreateDirectory(attachmentPath);
            }

            List<MessageModel> messages = contact.GetMessages(contact.IsNewDate);
            if (messages == null)
            {
                LogMessager.WriteInfo("contact");
                return null;
            }
            List<string> list = new List<string>();
            list.Add(contact.SMSName + ":[" + contact.PhoneNumber + "]");
            list.Add("-------------------------------------------------------------------------------------------------------------------");
            //-------------------Header------------------//
            string sDate = "Date";
            string sType = "Type";
            string sMessage = "Message";
            string header = string.Format("{0}\t\t        {1}\t{2}\t\t\t\t\t\t{3}", sDate, sType, sMessage, attachmentPathName);
            list.Add(header);

            foreach (MessageModel message in messages)
            {
                //-------------------Datas---------------//
                string date = ConvertContent(message.MsgDateText);
                // The type column stays empty for unread received messages. IsSent is checked
                // after IsRead, so a sent message shows Send even when it is also marked read.
                string type = "";
                if (message.IsRead)
                {
                    type = "Read";
                }
                if (message.IsSent)
                {
                    type = "Send";
                }
                // Message text is not passed through ConvertContent, so empty text stays empty
                // instead of showing Null.
                string msg = message.MsgText;
                string attachedPath = "";
                List<string> attachmentName = this.GetMessageAttachments(message.AttachmentList);
                if (attachmentName != null && attachmentName.Count > 0)
                {
                    foreach (string attachmentItem in attachmentName)
                    {
                        if (!string.IsNullOrEmpty(attachmentItem))
                        {
                            // Empty entries come from copies CopyAttachments did not make and are
                            // skipped. Example: two copied files give "[path1][path2]".
                            attachedPath += "[" + attachmentItem + "]";
                        }
                    }
                }

                list.Add(string.Format("{0}\t\t{1}\t{2}\t\t\t\t\t\t{3}", date, type,msg, attachedPath));
            }
            return list;
        }

        /// <summary>
        /// Returns null when there are no attachments. Otherwise it returns one entry per detail of
        /// every attachment, in order: the copied target path, or empty when no copy was made.
        /// </summary>
        private List<string> GetMessageAttachments(List<AttachmentModel> attachments)
        {
            List<string> resultVal = null;
            if (attachments == null || attachments.Count == 0)
            {
                return null;
            }
            resultVal = new List<string>();
            foreach (AttachmentModel attach in attachments)
            {
                if (attach.AttachDetailList == null || attach.AttachDetailList.Count == 0)
                {
                    continue;
                }
                foreach (AttachDetailModel attachDetail in attach.AttachDetailList)
                {
                    string copiedFilePath = CopyAttachments(attachDetail.AttachFilePath, attachDetail.FileName);
                    resultVal.Add(copiedFilePath);
                }
            }
            return resultVal;
        }

        /// <summary>
        /// Succeeds whenever SingleTransfer returns a non-empty .txt path for the name inside
        /// SaveFolder. The path itself is not kept.
        /// </summary>
        private bool GetSavePath(string name)
        {
            string path = singleT.GetGenarateFilePath(SaveFolder, name, ".txt");
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies a source file into the attachments folder and returns the destination. It returns
        /// empty when the source path or folder is missing, when no file name can be found, or when
        /// the source does not exist. An empty fileName falls back to the source's own name.
        /// </summary>
        private string CopyAttachments(string filePath, string fileName)
        {
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(attachmentPath))
            {
                return "";
            }
            if (!File.Exists(filePath))
            {
                return "";
            }
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.GetFileName(filePath);
            }
            if (string.IsNullOrEmpty(fileName))
            {
                return "";
            }
            string tempTargetPath = Path.Combine(attachmentPath, fileName);
            // On a name clash, the name gets a yyyyMMddHHmmss_ prefix and SingleTransfer resolves
            // the final path in the same folder.
            if (File.Exists(tempTargetPath))
            {
                tempTargetPath = singleT.GetGenarateFilePath(attachmentPath, System.DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + fileName);
            }
            if (File.Exists(filePath))
            {
                // File.Copy without the overwrite flag throws if the target already exists. Any
                // exception here escapes SaveGenerateFile, because building items happens outside
                // its try block.
                File.Copy(filePath, tempTargetPath);
            }
            return tempTargetPath;
        }

        /// <summary>
        /// Appends .txt unless the path is empty or already ends with .txt. The check is
        /// case-sensitive, so "a.TXT" becomes "a.TXT.txt".
        /// </summary>
        private string CheckFileExtension(string targetPath)
        {
            string txtPath = targetPath;
            if (!(string.IsNullOrEmpty(txtPath) || txtPath.EndsWith(".txt")))
            {
                txtPath = txtPath + ".txt";
            }
            return txtPath;
        }

        /// <summary>
        /// Replaces null or empty fields with "Null", so no tab-separated column is left blank.
        /// </summary>
        private string ConvertContent(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return "Null";
            }
            return content;
        }

        #endregion Methods
        #region MemberVariables

        private string SaveFolder = "";
        private string SavePath = "";
        /// <summary>
        /// Scratch list reassigned for each item just before it is handed to a new generateItem.
        /// </summary>
        private List<string> contentList = new List<string>();
        /// <summary>
        /// Items in export order. SaveGenerateFile may trim the list to the free-item limit before
        /// writing.
        /// </summary>
        private List<generateItem> generateItemList = new List<generateItem>();

        #endregion MemberVariables
    }

    /// <summary>
    /// One named block of output. The name is used for progress reporting, and each string in
    /// ContentList is written as its own line.
    /// </summary>
    public class generateItem
    {
        #region API

        public generateItem(string name, List<string> content)
        {
            this.ItemName = name;
            // The list is stored by reference, so later changes to it show up in the written
            // output.
            this.ContentList = content;
        }

        #endregion
        #region MemberVariables

        private string _itemName = string.Empty;
        private List<string> _contentList = new List<string>();

        #endregion MemberVariables
        #region MemberProperties

        public string ItemName
        {
            get { return _itemName; }
            set
            {
                _itemName = value;
            }
        }
        public List<string> ContentList
        {
            get { return _contentList; }
            set
            {
                _contentList = value;
            }
        }

        #endregion MemberProperties
    }
}
