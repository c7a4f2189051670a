/*
 * Backs the support window with two commands. One contacts support, either by opening a localized
 * partner web page or by opening the mail client; the other opens the online guide. Both branch on
 * affiliate state from AffiliateManage, using a partner URL when one applies and falling back to
 * localized resource URLs otherwise.
 */
using ToolsHelper.RegisterInfo;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using TransferUI.Model.Entity;
using TransferUI.Utilities;
using System.Windows.Threading;
using TransferUI.Views;
using TransferUI.MessageManage;
using TransferUI.ValueConvert;
using System.Windows.Controls;
using TransferUI.ViewModel.WindowViewModel;
using System.Management;

namespace TransferUI.ViewModel
{
    public class SupportWindowViewModel : ViewModelBase
    {
        public SupportWindowViewModel()
        {
            // The title is computed once at construction and is not refreshed later.
            this.DisplayName = CommonTool.SetWindowTitle();
        }

        #region 发送邮箱

        private ICommand _sendEmailCommand;

        public ICommand SendEmailCommand
        {
            // The getter builds a new RelayCommand on every read and ignores the command
            // parameter.
            get { return new RelayCommand((param) => SendEmailMethod()); }
            set { this._sendEmailCommand = value; }
        }

        private ICommand _guideCommand;
        public ICommand GuideCommand
        {
            get { return new RelayCommand((param) => OpenGuidePage()); }
            set { this._guideCommand = value; }
        }
        #endregion 发送邮箱


        #region Email & GuidePage Method


        private void SendEmailMethod()
        {
            string softwareName = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProgramBaseInfo.AppName;
            // The web-page path needs all three conditions at once; any other product name,
            // culture or partner state goes to the mail branch.
            if (softwareName.ToString() == "AnyTrans" && LanguageResManager.Culture == "ja-JP" && LanguageResManager.IsJapanCooperation)
            {
                try
                {
                    UrlEntity _url = new UrlEntity();
                    string webPageUrl = LanguageResManager.GetResourceValue("Support_WebPage_Url");
                    // An empty resource opens nothing, and any exception from the launch is
                    // swallowed, so the click just does nothing.
                    if (!String.IsNullOrEmpty(webPageUrl))
                    {
                        Process.Start(webPageUrl);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                string newSendEmail = "";
                bool isAffiliate = AffiliateManage.IsAffiliate;
                if (isAffiliate)
                {
                    // For affiliates the partner support address is passed on; otherwise an empty
                    // string goes to OpenEmailBox together with the false flag.
                    newSendEmail = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                }
                CommonTool.OpenEmailBox(isAffiliate, newSendEmail);
            }

        }

        private void OpenGuidePage()
        {
            string url = "";
            bool isAffiliate = AffiliateManage.IsAffiliate;
            if (isAffiliate)
            {
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU);
                // An affiliate without a guide URL falls back to the same localized FAQ link that
                // non-affiliates get.
                if (string.IsNullOrEmpty(url))
                {
                    url = LanguageResManager.GetResourceValue("Trans_SupportFaq_Url");
                }
            }
            else
            {
                url = LanguageResManager.GetResourceValue("Trans_SupportFaq_Url");
            }
            CommonTool.OpenURL_shellMethod(url);
        }



        #endregion 
    }
}
