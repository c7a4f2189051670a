/*
 * Renders each chosen contact's message thread into its own A4 PDF. GeneratePdf first calls
 * PrepareData, which resolves the export folder, creates an Attachment subfolder and takes the
 * contact list from whichever message view model the constructor stored, trimming it for
 * unregistered copies. For each contact, CreatePDfFile asks that view model to lay out every
 * message as a UI element. AddImageToPdfDocument captures the element as a bitmap, and the bitmap
 * is added to the page left- or right-aligned. CopyMsgAttachement copies each message's attachment
 * files into a per-contact folder. Progress text and per-contact completion go through the shared
 * SingleTransfer instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using ToolsHelper.SysLog;

using TransferUI.Model;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;

using iTextSharp.text;
using iTextSharp.text.pdf;
using Image = iTextSharp.text.Image;
using TransferUI.Utilities;


namespace TransferUI.Transfer
{
    public class PdfGenerator
    {
        private SingleTransfer singleT;
        /// <summary>
        /// At most one of these two is set, chosen by the runtime type of the view model passed to
        /// the constructor. The other stays null, and the methods below branch on whichever is
        /// present, checking _msgVM first.
        /// </summary>
        private MessageViewModel _msgVM;
        private BackupMessageViewModel _msgBackupVM;

        /// <summary>
        /// Contacts to export, filled by PrepareData from either the whole contact list or the
        /// current selection.
        /// </summary>
        private List<SMSContactViewModel> _contactList;

        private bool _isGenerateAll = false;
        private MenuItemCategory _category = MenuItemCategory.Message;
        private string _savePath = "";
        private string _saveFolder = "";
        private string _attachmentPath = "";
        private string _tempImgPath = "";

        /// <summary>
        /// These are doubles so that the division in MessageConvertPdfProgress is floating-point,
        /// not integer division. CreatePDfFile resets both for every contact.
        /// </summary>
        private double _msgCount = 0;
        private double _currCount = 0;

        /// <summary>
        /// Name of the contact being exported, already corrected for use as a file name. It is
        /// reused in progress text and, through CreatePDfFile, as the attachment subfolder name.
        /// </summary>
        private string _currName = "";
 
        /// <summary>
        /// The view model is stored before the category check, so it is kept even for a non-Message
        /// category. Only _isGenerateAll is then skipped, which leaves it false, so PrepareData
        /// would use the selected items.
        /// </summary>
        public PdfGenerator(MenuItemCategory menuItemCategory, ViewModel.ViewModelBase viewModel, bool isGenerateAll)
        {
            singleT = SingleTransfer.GetInstance();
            _category = menuItemCategory;
            if (viewModel != null)
            {
                if (viewModel is MessageViewModel)
                    _msgVM = viewModel as MessageViewModel;
                else if (viewModel is BackupMessageViewModel)
                    _msgBackupVM = viewModel as BackupMessageViewModel;
            }
            if (menuItemCategory != MenuItemCategory.Message)
            {
                LogMessager.WriteInfo("Generate Type Error. Type is pdf!");
                return;
            }
            _isGenerateAll = isGenerateAll;
        }
        public void GeneratePdf()
        {
            if (PrepareData())
            {
                LogMessager.WriteInfo("Total Contact:" + _contactList.Count);
                foreach (var item in _contactList)
                {
                    // A contact without a name falls back to its phone number. The raw name is
                    // shown in progress first and only then corrected for use as a file name.
                    _currName = string.IsNullOrEmpty(item.SMSName) ? item.PhoneNumber : item.SMSName;
                    singleT.OnprogressMessage(_currName);
                    _currName = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(_currName);

                    // If no path can be built, the contact is skipped without calling
                    // OneItemCompleted, so the shared counter does not advance for it.
                    if (GetSavePath(_currName))
                    {
                        CreatePDfFile(_savePath, _currName, item);
                        singleT.OneItemCompleted(_currName);
                        // Ends the loop once the shared counter reaches its total, so no contact
                        // beyond the count SingleTransfer expects is exported.
                        if (singleT.CurrentItems == singleT.TotalItems)
                            break;
                    }
                    else
                    {
                        LogMessager.WriteInfo("Create File Path Error.");
                    }
                }
                LogMessager.WriteInfo("Generate Completed.");
            }
            else
                LogMessager.WriteInfo("No data has been found when Generating Html File");
        }
        /// <summary>
        /// Stores the built path in _savePath as a side effect, and GeneratePdf then passes that
        /// field into CreatePDfFile. An empty result means the contact is skipped.
        /// </summary>
        private bool GetSavePath(string name)
        {
            _savePath = this.singleT.GetGenarateFilePath(_saveFolder, name, ".pdf");
            if (string.IsNullOrEmpty(this._savePath))
            {
                return false;
            }
            return true;
        }
        private bool PrepareData()
        {
            this._saveFolder = singleT.GetExportPath(_category);
            if (string.IsNullOrEmpty(this._saveFolder))
            {
                LogMessager.WriteInfo("Create Export Folder Error.");
                return false;
            }             

            // One Attachment folder serves all contacts. CopyMsgAttachement creates a subfolder
            // per contact beneath it.
            this._attachmentPath = Path.Combine(_saveFolder, "Attachment");
            if (!Directory.Exists(this._attachmentPath))
                Directory.CreateDirectory(_attachmentPath);

            _tempImgPath = ToolsHelper.Tool.CommonTools.GetProgramTempPath(DateTime.Now.ToString("yyyyMMddHHMMss"));

            if (_isGenerateAll)
            {
                if (_msgVM != null)
                    _contactList = _msgVM.ContactList.ToList();
                else if (_msgBackupVM != null)
                    _contactList = _msgBackupVM.ContactList.ToList();
            }
            else
            {
                if (_msgVM != null)
                    _contactList = _msgVM.GetSelectedItems();
                else if (_msgBackupVM != null)
                    _contactList = _msgBackupVM.GetSelectedItems();
            }
			
			// Unregistered copies keep only the first FreeItems contacts and set IsExceedLimit on
			// the shared instance. For example, 12 contacts with FreeItems 5 leaves contacts 0 to
			// 4. The Count check guarantees GetRange stays within range.
			if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools validateTools = ProgramValidTools.getInstance();
                if (_contactList.Count > validateTools.FreeItems)
                {
                    singleT.IsExceedLimit = true;
                    _contactList = _contactList.GetRange(0, validateTools.FreeItems);
                }
            }
            // An empty list means there is nothing to export, so GeneratePdf only logs and creates
            // no files.
            if (_contactList.Count > 0)
                return true;
            else
            {
                LogMessager.WriteInfo("Not found Export Message Info");
                return false;
            }
        }
        private void MessageConvertPdfProgress()
        {
            // The fraction is rounded to two decimals before scaling. For example, 3 of 4 messages
            // gives Round(0.75, 2) * 100 = 75, shown as "Name (75%)". The result is capped at 100.
            double precent = Math.Round(_currCount / _msgCount, 2) * 100;
            if (precent > 100)
                precent = 100;

            string msgName = string.Format("{0} ({1}%)", _currName, precent);
            singleT.OnprogressMessage(msgName);
        }
        private void CreatePDfFile(string filePath, string contactName, SMSContactViewModel contactItem)
        {
            // Both early returns happen before the FileStream is created, so a contact with no
            // path or no messages produces no file at all.
            if (string.IsNullOrEmpty(filePath))
                return;

            List<CalrivioPodLib.Parsers.Information.MessageModel> msgList = contactItem.GetMessages(contactItem.IsNewDate);
            if (msgList == null || msgList.Count == 0)
                return;

            bool isiMessage = false;
            // A service name starting with "i", in any case, selects the iMessage label, and the
            // flag is also passed to the view model's rendering calls. Any other name, including
            // an empty one, is treated as a text message.
            string svrName = string.IsNullOrEmpty(contactItem.ServiceName) ? "" : contactItem.ServiceName.ToLower();
            if (svrName.StartsWith("i"))//iMessage
                isiMessage = true;

            // A4 page with 20-point margins on every side.
            var iTextDocument = new iTextSharp.text.Document(PageSize.A4, 20, 20, 20, 20);
            iTextDocument.AddAuthor("calriVio");
            iTextDocument.AddCreator("calriVio Message To PDF");
            iTextDocument.AddSubject(contactName + " Message To PDF");
            iTextDocument.AddTitle(contactName + " Message");

            var fileStream = new FileStream(filePath, FileMode.Create);
            bool isConverted = true;
            try
            {
                // PdfWriter binds the document to the file stream, and Open must succeed before
                // any Add call. A failure here is logged and the contact is abandoned.
                PdfWriter.GetInstance(iTextDocument, fileStream);
                iTextDocument.Open();
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Open PDF Document Exception.\n\r" + ex.Message);
                isConverted = false;
            }

            if (!isConverted)
                return;

            string serviceName = "";
            if (isiMessage)
            {
                serviceName = "< " + LanguageResManager.GetResourceValue("Message_iMessage") + " >";
            }
            else
            {
                serviceName = "< " + LanguageResManager.GetResourceValue("Message_TextMessage") + " >";
            }

            // This bold 12-point Helvetica font is reused below for the date group headings.
            var serviceFont = new iTextSharp.text.Font(iTextSharp.text.Font.HELVETICA, 12, iTextSharp.text.Font.BOLD, new iTextSharp.text.BaseColor(0, 0, 0));
            iTextSharp.text.Paragraph serviceParagraph = new Paragraph();
            serviceParagraph.Font = serviceFont;
            serviceParagraph.Add(new Chunk(serviceName, serviceFont));
            serviceParagraph.Alignment = Element.ALIGN_CENTER;
            iTextDocument.Add(serviceParagraph);
            // A paragraph holding a single space acts as a blank line after the header.
            iTextDocument.Add(new Paragraph(" "));

            // The counters are reset per contact so that the percentage reflects this thread only.
            _currCount = 0;
            _msgCount = msgList.Count;

            foreach (var pItem in msgList)
            {
                List<AttachmentViewModel> attachmentList = null;

                // A message that carries a GroupMsgDate gets a centered 24-hour timestamp line
                // above its bubble.
                if (pItem.GroupMsgDate != null)
                {
                    DateTime msgDate = pItem.GroupMsgDate.Value;
                    iTextSharp.text.Paragraph grounpDate = new Paragraph();
                    grounpDate.Font = serviceFont;
                    grounpDate.Add(new Chunk(msgDate.ToString("yyyy-MM-dd HH:mm:ss"), serviceFont)); //2010-05-07 11:18:23
                    grounpDate.Alignment = Element.ALIGN_CENTER;
                    iTextDocument.Add(grounpDate);
                    iTextDocument.Add(new Paragraph(" "));//空
                }
                // Attachment view models are fetched before the branch below, so both the media
                // path and the text path can use them.
                if (pItem.IsAttachments)
                {
                    if (_msgVM != null)
                        attachmentList = _msgVM.GetMessageAttachment(pItem.AttachmentList, pItem.IsRead);
                    else if (_msgBackupVM != null)
                        attachmentList = _msgBackupVM.GetMessageAttachment(pItem.AttachmentList, pItem.IsRead);
                }

                // Non-text-media messages render one image per attachment. Text messages render a
                // single bubble for the whole message, with the attachment list passed along.
                if (!pItem.IsTextMedia)
                {
                    if (attachmentList != null && attachmentList.Count > 0)
                    {
                        foreach (var attItem in attachmentList)
                        {
                            isConverted = true;
                            try
                            {
                                if (_msgVM != null)
                                    _msgVM.CreateAttachemntContent(attItem, isiMessage, pItem.IsRead, contactItem.ContacctImage);
                                else if (_msgBackupVM != null)
                                    _msgBackupVM.CreateAttachemntContent(attItem, isiMessage, pItem.IsRead, contactItem.ContacctImage);
                            }
                            catch (Exception ex)
                            {
                                // A rendering failure is logged and clears isConverted, so no
                                // image is added for this attachment.
                                LogMessager.WriteInfo("Create UIElement Exception." + ex.Message);
                                isConverted = false;
                            }

                            if (isConverted)
                            {
                                // Waits 100 ms between the rendering call and capturing its
                                // element as a bitmap.
                                Thread.Sleep(100);
                                var msgImg = AddImageToPdfDocument(pItem);

                                // IsRead true puts the image on the left and false on the right.
                                // The same flag tells AddImageToPdfDocument which bubble to
                                // capture. A null image, already logged there, is not added.
                                if (msgImg != null && pItem.IsRead)
                                {
                                    msgImg.Alignment = Element.ALIGN_LEFT;
                                    iTextDocument.Add(msgImg);
                                }
                                else if (msgImg != null)
                                {
                                    msgImg.Alignment = Element.ALIGN_RIGHT;
                                    iTextDocument.Add(msgImg);
                                }
                            }

                        }
                    }

                    // Attachment files are copied for every non-text-media message, whether or not
                    // its images were added.
                    CopyMsgAttachement(contactName, pItem);
                }
                else
                {
                    isConverted = true;
                    try
                    {
                        if (_msgVM != null)
                            _msgVM.CreateMessageDataToControl(contactItem, isiMessage, pItem, attachmentList);
                        else if (_msgBackupVM != null)
                            _msgBackupVM.CreateMessageDataToControl(contactItem, isiMessage, pItem, attachmentList);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo("Create UIElement Exception." + ex.Message);
                        isConverted = false;
                    }

                    if (isConverted)
                    {
                        Thread.Sleep(100);
                        var msgImg = AddImageToPdfDocument(pItem);

                        if (msgImg != null && pItem.IsRead)
                        {
                            msgImg.Alignment = Element.ALIGN_LEFT;
                            iTextDocument.Add(msgImg);
                        }
                        else if (msgImg != null)
                        {
                            msgImg.Alignment = Element.ALIGN_RIGHT;
                            iTextDocument.Add(msgImg);
                        }

                        // For text messages, attachment files are copied only when the bubble was
                        // rendered.
                        CopyMsgAttachement(contactName, pItem);
                    }

                }
                // Progress advances for every message, including ones whose rendering failed.
                _currCount++;
                MessageConvertPdfProgress();
            }

            iTextDocument.Close();
        }

        /// <summary>
        /// Copies each existing attachment file of a message into Attachment\&lt;contactName&gt;.
        /// If that folder cannot be created, a shared "Unkonw Contact" folder is used instead.
        /// </summary>
        private void CopyMsgAttachement(string contactName, CalrivioPodLib.Parsers.Information.MessageModel item)
        {
            List<CalrivioPodLib.Parsers.Information.AttachmentModel> attList = item.AttachmentList;
            if (attList != null && attList.Count > 0)
            {
                string contactPath = Path.Combine(_attachmentPath, contactName);
                if (!Directory.Exists(contactPath))
                {
                    try
                    {
                        Directory.CreateDirectory(contactPath);
                    }
                    catch (Exception ex)
                    {
                        // This fallback folder is shared by every contact whose own folder could
                        // not be created, so their files end up side by side.
                        contactPath = Path.Combine(_attachmentPath,"Unkonw Contact");
                        if(!Directory.Exists(contactPath))
                            Directory.CreateDirectory(contactPath);

                        LogMessager.WriteInfo("Create Contact Attachemnt Folder Exception." + ex.Message);
                    }
                }

                foreach (var attachItem in attList)
                {
                    List<CalrivioPodLib.Parsers.Information.AttachDetailModel> attDetailList = attachItem.AttachDetailList;
                    if (attDetailList != null && attDetailList.Count > 0)
                    {
                        foreach (var detailItem in attDetailList)
                        {
                            // Detail entries whose source file does not exist are skipped without
                            // logging.
                            if (File.Exists(detailItem.AttachFilePath))
                            {
                                string filename = detailItem.FileName;
                                // The stored FileName is preferred, with the source file's own
                                // name as the fallback. The chosen name is corrected before use.
                                if (string.IsNullOrEmpty(filename))
                                    filename = Path.GetFileName(detailItem.AttachFilePath);
                                if (!string.IsNullOrEmpty(filename))
                                {
                                    filename = ToolsHelper.Tool.DirectoryNameValidater.CorrectFileName(filename);
                                    try
                                    {
                                        string des = Path.Combine(contactPath, filename);
                                        // File.Copy without overwrite throws if the destination
                                        // exists. A second attachment with the same name is logged
                                        // and skipped, so the first copy stays.
                                        File.Copy(detailItem.AttachFilePath, des);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogMessager.WriteInfo("Copy Message Attachment to Pdf error. Exception:" + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the view model to render the bubble chosen by IsRead as a System.Drawing image,
        /// then wraps it as a PNG iTextSharp image. Returns null when the view model gives no image
        /// or the conversion throws.
        /// </summary>
        private Image AddImageToPdfDocument(CalrivioPodLib.Parsers.Information.MessageModel item)
        {
            System.Drawing.Image image = null;
            if (_msgVM != null)
                image = _msgVM.ConvertUIMsgBorderToImage(item.IsRead);
            else if (_msgBackupVM != null)
                image = _msgBackupVM.ConvertUIMsgBorderToImage(item.IsRead);


            Image msgImg = null;
            if (image != null)
            {
                try
                {
                    using (MemoryStream pngStream = new MemoryStream())
                    {
                        image.Save(pngStream, ImageFormat.Png);
                        msgImg = Image.GetInstance(pngStream.ToArray());
                    }
                    // Scaling to the bitmap's pixel size makes one pixel one point. For example, a
                    // 300x80 bitmap fills 300x80 points of the roughly 555-point-wide printable A4
                    // width.
                    msgImg.ScaleAbsolute(image.Width, image.Height);
                }
                catch (Exception ex)
                {
                    msgImg = null;
                    LogMessager.WriteInfo("Convert UIElement to Image Exception." + ex.Message);
                }
            }
            else
            {
                LogMessager.WriteInfo("Convert UIElement to Image Failed.");
            }
            return msgImg;
        }

    }
}
