/*
 * Shows a not-connected hint chosen by which product the running program reports itself as. On
 * load, the page reads the app name from the shared software-info instance and passes it to
 * SetTipsText. SetTipsText looks up the matching localized string through the resource helper and
 * puts it in TxtTips.
 */
using ralviTo.Classes.ResManager;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using ToolsHelper.RegisterInfo;
namespace ralviTo.Pager
{
    /// <summary>
    /// NotConnect.xaml 的交互逻辑
    /// </summary>
    public partial class NotConnect : Page
    {
        private StringBuilder TipsBuilder;

        public NotConnect()
        {
            InitializeComponent();
            // This builder is replaced in SetTipsText before any text is added.
            TipsBuilder = new StringBuilder();
        }

        private  void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo SInfo = SoftwareInfo.getInstence();
            AppNameEnum AppName = SInfo.ProgramBaseInfo.AppName;
            
            this.SetTipsText(AppName);
        }

        private void SetTipsText(AppNameEnum ProName)
        {
            // A fresh builder on each call means a repeated load replaces the hint instead of
            // appending to it.
            TipsBuilder = new StringBuilder();
            ResourceHelper resHelper = ResourceHelper.getInstence();
            // The first branch maps two enum values to one shared key, and each later branch has a
            // key of its own; a value with no branch leaves the builder empty, so TxtTips is set
            // to an empty string.
            if (ProName == AppNameEnum.AnyTrans || ProName == AppNameEnum.AnyTrans_Pro)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_AnyTrans"));
            }
            else if (ProName == AppNameEnum.PhoneBrowse)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_PhoneBrowse"));
            }
            else if (ProName == AppNameEnum.PhoneTrans)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_PhoneTrans"));
                
            }
            else if (ProName == AppNameEnum.PhoneTrans_Pro)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_PhoneTransPro"));
                

            }
            else if (ProName == AppNameEnum.PodTrans)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_PodTrans"));

            }
            else if (ProName == AppNameEnum.PodTrans_Pro)
            {
                TipsBuilder.Append(resHelper.GetKeyValues("NotConnectTips_PodTransPro"));
                

            }
            TxtTips.Text = TipsBuilder.ToString();
        }

    }
}
