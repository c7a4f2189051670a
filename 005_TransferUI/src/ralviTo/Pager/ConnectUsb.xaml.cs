/*
 * When the page loads, reads the installed edition from the SoftwareInfo singleton and shows the
 * matching localized not-connected hint in TxtTips. The edition selects a resource key,
 * ResourceHelper turns that key into text, and the text passes through TipsBuilder before it is
 * assigned.
 */
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

using ToolsHelper.RegisterInfo;
using ralviTo.Classes.ResManager;

namespace ralviTo.Pager
{
    /// <summary>
    /// Interaction logic for ConnectUsb.xaml
    /// </summary>
    public partial class ConnectUsb : Page
    {
        /// <summary>
        /// Replaced with a new builder on every SetTipsText call, so text from an earlier load
        /// never carries over.
        /// </summary>
        StringBuilder TipsBuilder;
        public ConnectUsb()
        {
            InitializeComponent();
            TipsBuilder = new StringBuilder();
        }

        /// <summary>
        /// Loaded can fire again when the page re-enters the visual tree, which refreshes the hint.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo softinfo = SoftwareInfo.getInstence();
            AppNameEnum ProName = softinfo.ProgramBaseInfo.AppName;

            SetTipsText(ProName);

        }

        private void SetTipsText(AppNameEnum ProName)
        {
            TipsBuilder = new StringBuilder();
            ResourceHelper resource = ResourceHelper.getInstence();
            // An edition not listed in this chain appends nothing, which leaves TxtTips empty.
            if (ProName == AppNameEnum.AnyTrans)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_AnyTrans"));
            }
            else if (ProName == AppNameEnum.PhoneBrowse)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_PhoneBrowse"));
            }
            else if (ProName == AppNameEnum.PhoneTranfer)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_PhoneTrans"));
            }
            else if (ProName == AppNameEnum.PhoneTranferPro)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_PhoneTransPro"));
            }
            else if (ProName == AppNameEnum.PodTransfer)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_PodTrans"));
            }
            else if (ProName == AppNameEnum.PodTransferPro)
            {
                TipsBuilder.Append(resource.GetKeyValues("NotConnectTips_PodTransPro"));
            }
            // Assignment replaces any earlier hint rather than adding to it.
            TxtTips.Text = TipsBuilder.ToString();
        }
    }
}
