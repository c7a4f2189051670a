/*
 * Routes a message export to the text, HTML or PDF generator chosen by the MessageFormat setting.
 * The view model and the all-or-selected flag are passed through unchanged. The format is logged
 * and SingleTransfer's current state is updated before dispatch. A format other than ".txt",
 * ".html" or ".pdf" writes no file.
 */
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using System.Windows;
using TransferUI.ViewModel;
using TransferUI.Model;

namespace TransferUI.Transfer
{
    public static class GenerateHelper
    {
        public static void GenerateMessage(ViewModelBase viewModel, bool all)
        {
            LogMessager.WriteInfo("export message file format:" + SettingModel.GetInstance().MessageFormat);
            SingleTransfer singleT = SingleTransfer.GetInstance();
            singleT.OnCurrentState(LanguageResManager.GetResourceValue("Export_id_6"), MenuItemCategory.Message);
            if (SettingModel.GetInstance().MessageFormat == ".txt")
            {
                GenerateTextFile gf = new GenerateTextFile(MenuItemCategory.Message, viewModel, all);
                gf.SaveGenerateFile();
            }
            else if (SettingModel.GetInstance().MessageFormat == ".html")
            {
                GenerateHtmlFile gf = new GenerateHtmlFile(MenuItemCategory.Message, viewModel, all);
                gf.SaveGenerateFile();
            }
            else if (SettingModel.GetInstance().MessageFormat == ".pdf")
            {
                PdfGenerator excutor = new PdfGenerator(MenuItemCategory.Message,viewModel,all);
                excutor.GeneratePdf();
            }
        }
    }
}
