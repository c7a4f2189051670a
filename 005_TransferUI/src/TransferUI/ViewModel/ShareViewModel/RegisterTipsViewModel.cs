/*
 * Backs one registration tip item: it exposes the import count and product name shown to the user,
 * and a command that works out a purchase URL and opens it through CommonTool.OpenURL_shellMethod.
 */
using System.Windows;
using System.Windows.Input;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.Utilities;
using ToolsHelper.RegisterInfo;

namespace TransferUI.ViewModel.ShareViewModel
{
    /// <summary>
    /// 注册提示信息的viewmodel
    /// </summary>
    public class RegisterTipsViewModel : ViewModelBase
    {
        /// <summary>
        /// 可导入的数量
        /// </summary>
        private int _importNumber;
        /// <summary>
        /// Filled from SoftwareInfo.ImportNum by RegisterViewModel when it builds this item.
        /// </summary>
        public int ImportNumber
        {
            get { return _importNumber; }
            set 
            {
                 _importNumber = value;
                 OnPropertyChanged("ImportNumber");
            }
        }

        /// <summary>
        /// 产品类型
        /// </summary>
        private string _productName = "";
        public string ProductName
        {
            get { return _productName; }
            set
            {
                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        private ICommand _licenseCodeCommand;
        public ICommand LicenseCodeCommand
        {
            get
            {
                return new RelayCommand((param) =>
                            {
                                GetLicenseCodeCommand();
                            });
            }
            set 
            { 
                _licenseCodeCommand = value;
                OnPropertyChanged("LicenseCodeCommand");
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public RegisterTipsViewModel()
        {

        }

        /// <summary>
        /// 获取购买通行证
        /// </summary>
        private void GetLicenseCodeCommand()
        {

            string buyURL = "";

            // The buy URL is chosen by precedence. The affiliate URL comes first, then the
            // MycommerceManage URL, which overwrites it when both flags are set. The localized
            // Buy_Url resource is used only when both leave the URL empty.
            if (AffiliateManage.IsAffiliate)
            {
                buyURL = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
            }
            if (MycommerceManage.IsMycommerce)
            {
                buyURL = MycommerceManage.GetProductBuyUrl();
            }
            if (string.IsNullOrEmpty(buyURL))
            {
                buyURL = LanguageResManager.GetResourceValue("Buy_Url");
            }
            if (!string.IsNullOrEmpty(buyURL))
            {
                SoftwareInfo swInfo = SoftwareInfo.getInstence();
                // The URL is treated as a format string, and its {0} placeholder, if present,
                // receives the application version.
                buyURL = string.Format(buyURL, swInfo.ProgramBaseInfo.AppVersion);
                CommonTool.OpenURL_shellMethod(buyURL);
            }
        }
    }
}
