/*
 * Backs the registration window. The constructor builds the window title and a single tips item
 * from the shared SoftwareInfo. The contact command opens either a support web page or an email
 * window. The register command first tries the licence-file writer and uses a second activation
 * path only if that fails. On success it marks SoftwareInfo as registered, updates the main
 * window's title, hides its register button and closes this window; every failure, including an
 * empty code, ends in one failure message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using TransferUI.View.Windows;
using System.Resources;

namespace TransferUI.ViewModel.ShareViewModel
{
    /// <summary>
    /// 注册窗口的viewmodel
    /// </summary>
    public class RegisterViewModel : ViewModelBase
    {
        private RegisterWindow _registerWindow;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="registerWindow"></param>
        public RegisterViewModel(RegisterWindow registerWindow)
        {
            _registerWindow = registerWindow;
            if (RegisterTipsList == null)
            {
                RegisterTipsList = new List<RegisterTipsViewModel>();
            }

            string strProductName = LanguageResManager.GetResourceValue("Register_Title");
            SoftwareInfo swInfoDll = SoftwareInfo.getInstence();

            // Underscores in the application name become spaces; when IsProSplitFree is set, "Pro"
            // is also replaced by "Free", so "X_Pro" becomes "X Free". The result feeds both the
            // title and the tips item.
            string productName = swInfoDll.ProgramBaseInfo.AppName.ToString();
            if (swInfoDll.IsProSplitFree) 
            {
                productName = productName.Replace("_", " ").Replace("Pro", "Free");
            }
            else
            {
                productName = productName.Replace("_", " ");
            }
            // The Register_Title resource is a format string whose {0} receives the product name.
            MainTitle = string.Format(strProductName, productName);
            

            // The tips list always holds exactly this one item.
            RegisterTipsViewModel registerTipsVM = new RegisterTipsViewModel();

            //由函数获取
            registerTipsVM.ImportNumber = swInfoDll.ImportNum;
            //产品类型根据不同的产品更新。
            registerTipsVM.ProductName = productName;

            RegisterTipsList.Add(registerTipsVM);
        }

        private string _mainTitle = "";
        /// <summary>
        /// 窗口标题
        /// </summary>
        public string MainTitle
        {
            get { return _mainTitle; }
            set 
            {
                _mainTitle = value;
                OnPropertyChanged("MainTitle");
            }
        }

        private string _registerRemark = "";
        /// <summary>
        /// 注册提示信息
        /// </summary>
        public string RegisterRemark
        {
            get { return _registerRemark; }
            set 
            {
                _registerRemark = value;
                OnPropertyChanged("RegisterRemark");
            }
        }

        private string _registerCode = "";
        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode
        {
            get
            {
                return _registerCode;
            }
            set 
            { 
                _registerCode = value;
                OnPropertyChanged("RegisterCode");
            }
        }

        /// <summary>
        /// 注册提示信息集合
        /// </summary>
        private List<RegisterTipsViewModel> _registerTipsList;
        public List<RegisterTipsViewModel> RegisterTipsList
        {
            get { return _registerTipsList; }
            set 
            {
                _registerTipsList = value;
                OnPropertyChanged("RegisterTipsList");
            }
        }

        /// <summary>
        /// Command
        /// </summary>
        private ICommand _contactUsCommand;
        public ICommand ContactUsCommand
        {
            get
            {
                return new RelayCommand((param) =>
                            {
                                OpenContactUsCommand();
                            });
            }
            set 
            { 
                _contactUsCommand = value;
                OnPropertyChanged("ContactUsCommand");
            }
        }

        private ICommand _registerCommand;
        public ICommand RegisterCommand
        {
            get
            {
                return new RelayCommand((param) =>
                            {
                                RegisterLicenseCodeCommand();
                            });
            }
            set 
            { 
                _registerCommand = value;
                OnPropertyChanged("RegisterCommand");
            }
        }

        /// <summary>
        /// The support web page opens only when the application name, the ja-JP culture and
        /// IsJapanCooperation all match; any error while starting it is swallowed without a
        /// message.
        /// </summary>
        private void OpenContactUsCommand()
        { 
            //如果是日文版
            if (SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString() == "AnyTrans" &&
                LanguageResManager.Culture == "ja-JP" && 
                LanguageResManager.IsJapanCooperation)
            {
                try
                {
                    string strContactWeb = LanguageResManager.GetResourceValue("Support_WebPage_Url");
                    if (!string.IsNullOrEmpty(strContactWeb))
                    {
                        System.Diagnostics.Process.Start(strContactWeb);
                    }
                }
                catch (Exception)
                {

                }
            }
            else
            {
                //导出邮件
                string userEmail = "";
                // Otherwise an email window is opened: an affiliate build passes its own support
                // address, and other builds pass an empty string.
                bool isAffiliate = AffiliateManage.IsAffiliate;
                if (isAffiliate)
                {
                    userEmail = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                }
                CommonTool.OpenEmailBox(isAffiliate, userEmail); 
            }
        }

        private void RegisterLicenseCodeCommand()
        {
            bool isPrompt = false;
            // A null or empty code skips both checks, is logged and falls through to the failure
            // message.
            if (!string.IsNullOrEmpty(RegisterCode))
            {
                bool isRegister = false;
                try
                {
                    RegisterClass registerClass = RegisterClass.getInstence();
                    // First path: the trimmed code goes to WriteRegIniLicence. Any exception there
                    // counts as a failed attempt, so the second path still runs.
                    isRegister = registerClass.WriteRegIniLicence(RegisterCode.Trim());//注册，写对应文件
                }
                catch (Exception) 
                {
                    LogMessager.WriteInfo("Before registration code");
                    isRegister = false;
                }
                if (!isRegister)
                {
                    // The second path runs only when the first failed and VerifyRegisterDllSigner
                    // passes; it needs start and stop characters from MatchRegisterKeyChar.
                    if (ToolsHelperView.VerifyRegisterDllSigner())
                    {
                        ActivateManager ams = ActivateManager.CreateInstence();
                        // '0' marks a character that was not found: if either one is still '0'
                        // after MatchRegisterKeyChar, activation is not attempted.
                        char startChar = '0';
                        char stopChar = '0';
                        ToolsHelperView.MatchRegisterKeyChar(ref startChar, ref stopChar);
                        if (startChar != '0' && stopChar != '0')
                        {
                            // This path uppercases the code without trimming it; for example, "
                            // ab12 " is sent as " AB12 ".
                            string registerCodeUpper = RegisterCode.ToUpper();
                            isRegister = ams.RegisterActivateSoftware(registerCodeUpper, startChar, stopChar);
                        }
                        else
                        {
                            LogMessager.WriteInfo("Register Key Array Is Invalid.");
                            isRegister = false;
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Register Key Dll Is Invalid.");
                        isRegister = false;
                    }
                }
                if (!isRegister)
                {
                    isPrompt = true;
                }
                else
                {
                    isPrompt = false;
                    SoftwareInfo swInfo = SoftwareInfo.getInstence();
                    // Success is recorded on the shared SoftwareInfo. If the main window view
                    // model exists, it then gets a rebuilt title and its register button is
                    // collapsed.
                    swInfo.IsRegister = isRegister;

                    MainViewManager mainViewManagerVM = MainViewManager.getInstence();
                    MainWindowViewModel mainwindowVM = mainViewManagerVM.MainWindowVm;
                    if (mainwindowVM != null)
                    {
                        mainwindowVM.WindowTitle = CommonTool.SetWindowTitle();
                        mainwindowVM.RegisterVisibility = Visibility.Collapsed;
                    }
                    

                    string strMessage = LanguageResManager.GetResourceValue("MSG_Register_Successful");
                    CommonTool.RegisterWindow(strMessage);
                    // The window closes only after the success message call returns.
                    if (_registerWindow != null)
                    {
                        _registerWindow.Close();
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("License Code Is Null.");
                isPrompt = true;
            }
            // isPrompt is true for an empty code and when both paths fail, so each attempt shows
            // exactly one failure message.
            if (isPrompt) 
            {
                string strMessage = LanguageResManager.GetResourceValue("MSG_Register_Failed");
                CommonTool.RegisterWindow(strMessage);
            }
        }
    }
}
