/*
 * Writes each chosen contact to its own vCard 3.0 text file. SaveGenerateFile resolves the export
 * folder and has CreatContactInfo fill contentList from a ContactViewModel or
 * BackupContactViewModel, then trims the list for unregistered copies. For each contact it builds
 * a path, formats the card with GetSingelContactInfo and writes it in one call. A contact whose
 * path, card or write fails is recorded with ResultDataManager. Every contact, failed or not,
 * advances the shared SingleTransfer counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using ToolsHelper.SysLog;


using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.ViewModel.ControlViewModel;
using TransferUI.ViewModel;
using TransferUI.ViewModel.ControlViewModel.Backup;
using CalrivioPodLib.Parsers.Information;

using CalrivioPodLib.Transfer.ResultData;

namespace TransferUI.Transfer
{
    /// <summary>
    /// Generate vcf file for contacts
    /// </summary>
    public class GenerateVcfFile
    {
        /// <summary>
        /// contact content 
        /// </summary>
        private ViewModelBase ViewModelObject;
        /// <summary>
        /// Starts empty. For a ContactViewModel selection, CreatContactInfo appends wrapped
        /// entities to it, while the other branches replace it with the list the view model
        /// returns.
        /// </summary>
        private List<ContactItemViewModel> contentList = new List<ContactItemViewModel>();

        private SingleTransfer singleT = SingleTransfer.GetInstance();

        /// <summary>
        /// Path of the .vcf being written, set by GetSavePath and read by the write step below.
        /// </summary>
        private string SavePath = "";
        private bool generateAll;

        private string SaveFolder = "";

        public GenerateVcfFile(ViewModelBase viewModel, bool generateAll)
        {
            this.ViewModelObject = viewModel;
            this.generateAll = generateAll;
        }

        /// <summary>
        /// save contact to Vcf
        /// </summary>
        public void SaveGenerateFile()
        {
            this.SaveFolder = singleT.GetExportPath(MenuItemCategory.Contacts);
            #region  get available contacts,if null return.
            // Returning here skips every write and leaves the shared counter unchanged.
            if (!CreatContactInfo())
            {
                LogMessager.WriteInfo("Getting data returns null. Generate Vcf Error.");
                return;
            }
            #endregion

            LogMessager.WriteInfo("Step:generate vcf contacts");
            string selectedValue = "";//get selected name of item
            StringBuilder stringBuilder = new StringBuilder();
			// Same free-item limit as the message export. For example, 8 contacts with FreeItems 5
			// keeps the first five and sets IsExceedLimit.
			if (!ToolsHelper.RegisterInfo.SoftwareInfo.IsRegister)
            {
                ProgramValidTools validateTools = ProgramValidTools.getInstance();
                if (contentList.Count > validateTools.FreeItems)
                {
                    singleT.IsExceedLimit = true;
                    contentList = contentList.GetRange(0, validateTools.FreeItems);
                }
            }
            foreach (ContactItemViewModel item in contentList)
            {
                selectedValue = item.FullName;
                // A blank or whitespace-only FullName becomes "Contact", which is the base name
                // passed to GetGenarateFilePath.
                if (string.IsNullOrEmpty(selectedValue.Trim()))
                    selectedValue = "Contact";//get Directoryname

                if (GetSavePath(selectedValue))
                {
                    stringBuilder = GetSingelContactInfo(item);
                    // An empty card is handled like a failed write: the contact's name is recorded
                    // with ResultDataManager.
                    if (stringBuilder != null && stringBuilder.Length > 0)
                    {
                        try
                        {
                            singleT.OnprogressMessage(selectedValue);
                            File.WriteAllText(SavePath, stringBuilder.ToString());//write to file
                        }
                        catch (IOException IOEx)
                        {
                            //when faied ,recore unwrote items 
                            ResultDataManager.getInstence().AddFailedToCollection(item.FullName);

                            LogMessager.WriteInfo("write vcf fail:" + IOEx);
                        }

                    }
                    else
                    {
                        //when faied ,recore unwrote items 
                        ResultDataManager.getInstence().AddFailedToCollection(item.FullName);

                        LogMessager.WriteInfo("write vcf file path error");
                    }
                }
                else
                {
                    //when faied ,recore unwrote items 
                    ResultDataManager.getInstence().AddFailedToCollection(item.FullName);

                    LogMessager.WriteInfo("Get savepath fail");

                }
                // Completion is reported for failed contacts too, so progress always moves by one
                // per contact. The loop ends once the shared counter reaches its total.
                singleT.OneItemCompleted(item.FullName);
                if (singleT.CurrentItems == singleT.TotalItems)
                    break;

            }
            LogMessager.WriteInfo("Step:generate vcf contact over");
        }

        /// <summary>
        /// write contact info to string
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private StringBuilder GetSingelContactInfo(ContactItemViewModel item)
        {
            // Builds the card with AppendLine, one property per line. Optional properties appear
            // only when they hold data, and every value except the note goes through
            // VcfFilterContent. A null item yields an empty builder.
            StringBuilder content = new StringBuilder();// create a content
            if (item != null)
            {
                content.AppendLine("BEGIN:VCARD");
                content.AppendLine("VERSION:3.0");
                content.AppendLine("FN;CHARSET=utf-8:" + VcfFilterContent(item.FullName));
                // The components are written in the vCard order LastName;FirstName;MiddleName.
                content.AppendLine("N;CHARSET=utf-8:" + VcfFilterContent(item.LastName) + ";" + VcfFilterContent(item.FirstName)
                    + ";" + VcfFilterContent(item.MiddleName));
                if (item.Birthday != null)
                    content.AppendLine("BDAY:" + VcfFilterContent(item.Birthday.Value.ToString("yyyy-MM-dd")));
                if (!string.IsNullOrEmpty(item.Notes))
                {
                    // Notes skip VcfFilterContent. Newlines become "&abp" so the note stays on one
                    // line, but colons and semicolons are kept; for example, "a\nb" becomes
                    // "a&abpb".
                    string noteStr = item.Notes.Replace("\n", "&abp");
                    content.AppendLine("NOTE;CHARSET=utf-8:" + noteStr);
                }
                //Company Infomation
                if (!string.IsNullOrEmpty(item.CompanyName))
                    content.AppendLine("ORG;CHARSET=utf-8:" + VcfFilterContent(item.CompanyName)
                        + ";" + VcfFilterContent(item.Department));
                //job name
                if (!string.IsNullOrEmpty(item.JobTitle))
                    content.AppendLine("TITLE;CHARSET=utf-8:" + VcfFilterContent(item.JobTitle));

                #region Number info
                //Number info
                if (item.PhoneNumbers != null && item.PhoneNumbers.Count() > 0)
                {

                    foreach (var pnumber in item.PhoneNumbers)
                    {
                        string phonetype = pnumber.Label;
                        // The Label assigned above is always replaced by one of these branches.
                        // Type is lowercased and mapped; for example, "Home Fax" gives "home;fax",
                        // which VcfFilterContent then writes as "home fax" because it turns
                        // semicolons into spaces.
                        if (pnumber.Type.ToLower() == "mobile")
                            phonetype = "cell";
                        else if (pnumber.Type.ToLower() == "home fax")
                            phonetype = "home;fax";
                        else if (pnumber.Type.ToLower() == "work fax")
                            phonetype = "work;fax";
                        else if (pnumber.Type.ToLower() == "main")
                            phonetype = "pref";
                        else if (pnumber.Type.ToLower() == "iPhone")
                            phonetype = "iphone";
                        else
                            phonetype = pnumber.Type.ToLower();

                        // For example, Type "Mobile" with value 555-0100 produces
                        // TEL;TYPE=cell:555-0100.
                        content.AppendLine("TEL;TYPE=" + VcfFilterContent(phonetype) + ":"
                          + VcfFilterContent(pnumber.Value));
                    }
                }
                #endregion

                #region mail info
                if (item.EmailAddresses != null && item.EmailAddresses.Count() > 0)
                {
                    foreach (var emailItem in item.EmailAddresses)
                    {
                        content.AppendLine("EMAIL;TYPE=" + VcfFilterContent(emailItem.Type) + ":"
                            + VcfFilterContent(emailItem.Value));

                    }
                }
                #endregion

                #region URL4
                if (item.Urls != null && item.Urls.Count() > 0)
                {
                    foreach (var urlItem in item.Urls)
                    {
                        content.AppendLine("URL;TYPE=" + VcfFilterContent(urlItem.Type) + ":"
                            + VcfFilterContent(urlItem.Value));

                    }
                }
                #endregion

                #region Address
                //Address for family 
                if (item.Addresses != null && item.Addresses.Count() > 0)
                {
                    foreach (var addressItem in item.Addresses)
                    {
                        // The components are written in the order
                        // Street;City;State;PostalCode;Country. Each part is filtered so that
                        // separators inside a value cannot shift the fields.
                        string str = "ADR;TYPE=" + VcfFilterContent(addressItem.Type) + ":"
                                        + VcfFilterContent(addressItem.Street) + ";" + VcfFilterContent(addressItem.City) + ";"
                                        + VcfFilterContent(addressItem.State) + ";" + VcfFilterContent(addressItem.PostalCode) + ";"
                                        + VcfFilterContent(addressItem.Country);
                        content.AppendLine(str);
                    }
                }
                #endregion

                #region IM
                if (item.IMS != null && item.IMS.Count() > 0)
                {
                    foreach (var imItem in item.IMS)
                    {
                        // The service follows the type after a semicolon. For example, type home,
                        // service chat and user user1 produce X-IM;TYPE=home;chat:user1.
                        content.AppendLine("X-IM;TYPE=" + VcfFilterContent(imItem.Type) + ";" + VcfFilterContent(imItem.Service) + ":"
                            + VcfFilterContent(imItem.User));
                    }
                }
                #endregion

                #region relations
                //Relation
                if (item.RelatedNames != null && item.RelatedNames.Count() > 0)
                {
                    foreach (var relationItem in item.RelatedNames)
                    {
                        content.AppendLine("X-RELATION;TYPE=" + VcfFilterContent(relationItem.Type) + ":"
                               + VcfFilterContent(relationItem.Value));
                    }
                }
                #endregion

                #region Dates
                if (item.Dates != null && item.Dates.Count() > 0)
                {
                    foreach (var dateItem in item.Dates)
                    {
                        // A date entry without a value is still written, with nothing after the
                        // colon.
                        string dateValue = (dateItem.Value != null) ? dateItem.Value.Value.ToString("yyyy-MM-dd") : "";
                        content.AppendLine("X-DATE;TYPE=" + VcfFilterContent(dateItem.Type) + ":"
                                + VcfFilterContent(dateValue));
                    }
                }
                #endregion

                content.AppendLine("END:VCARD");
            }
            return content;
        }

        /// <summary>
        /// Replaces newline, colon and semicolon with spaces so a value cannot end the line or add
        /// fields; for example, "Sales; East" becomes "Sales  East". Callers must pass a non-null
        /// string, since Replace is called on it directly.
        /// </summary>
        private string VcfFilterContent(string content)
        {
            string result = content.Replace("\n", " ");
            result = result.Replace(":", " ");
            result = result.Replace(";", " ");
            return result;
        }

        private bool CreatContactInfo()
        {
            // For a ContactViewModel selection, each ContactEntity is wrapped in a new
            // ContactItemViewModel. The other paths take the returned list as it is. Any other
            // view model type leaves contentList empty, so the method returns false.
            if (ViewModelObject is ContactViewModel)
            {

                ContactViewModel contactvm = ViewModelObject as ContactViewModel;
                if (generateAll)
                    contentList = contactvm.GetAllItems();
                else
                {
                    List<ContactEntity> selectedItem = contactvm.GetSelectedItems();
                    foreach (ContactEntity item in selectedItem)
                    {
                        contentList.Add(new ContactItemViewModel(item));
                    }

                }

            }
            else if (ViewModelObject is BackupContactViewModel)
            {

                BackupContactViewModel backupContactvm = ViewModelObject as BackupContactViewModel;
                if (generateAll)
                    contentList = backupContactvm.GetAllItems();
                else
                    contentList = backupContactvm.GetSelectedItems();

            }
            else
            {
                LogMessager.WriteInfo("view model object is not ContactViewModel or BackupContactViewModel");
            }


            // A null or empty list returns false, and SaveGenerateFile treats that as nothing to
            // export.
            if (contentList != null && contentList.Count > 0)
                return true;
            else
            {
                LogMessager.WriteInfo("select item of ContactViewModel is null.");
                return false;
            }



        }
        /// <summary>
        /// Stores the built .vcf path in SavePath. An empty result makes SaveGenerateFile record
        /// the contact as failed.
        /// </summary>
        private bool GetSavePath(string name)
        {
            this.SavePath = this.singleT.GetGenarateFilePath(this.SaveFolder, name, ".vcf");
            if (string.IsNullOrEmpty(this.SavePath))
            {
                return false;
            }
            return true;
        }
    }
}
