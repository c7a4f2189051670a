/*
 * Shows a fixed waiting message on load, then fills the tips text with a localized string picked
 * by the running application's name. The name comes from the shared SoftwareInfo instance and the
 * text from the shared ResourceHelper instance, both obtained through getInstence.
 */
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Windows.Resources;
using ToolsHelper.RegisterInfo;
using ralviTo.Classes.ResManager;

namespace ralviTo.Pager
{
    /// <summary>
    /// Interaction logic for ConnectWifi.xaml
    /// </summary>
    public partial class ConnectWifi : Page
    {
        private StringBuilder TipsBuilder;
        public ConnectWifi()
        {
            InitializeComponent();    
            TipsBuilder = new StringBuilder();
        }
        private void Page_Loaded(object sender , RoutedEventArgs e )
        {
            SoftwareInfo SoftInfo = SoftwareInfo.getInstence();
            // This message is a literal and is not read from the localized resources.
            textBlock2.Text = "Connect to wifi , Please wait...";
            AppNameEnum proName = SoftInfo.ProgramBaseInfo.AppName;
            SetTipsText(proName);
        }

        private void SetTipsText(AppNameEnum ProName)
        {
            // A new builder on each call means a repeated Loaded event (the page shown again)
            // replaces the tip instead of appending a second copy.
            TipsBuilder = new StringBuilder();
            ralviTo.Classes.ResManager.ResourceHelper reader = ralviTo.Classes.ResManager.ResourceHelper.getInstence();
            // Each product maps to its own resource key. A name matching none of these branches
            // leaves the builder empty, so TxtTips is set to an empty string.
            if (ProName == AppNameEnum.AnyTrans)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_AnyTrans"));
            }
            else if (ProName == AppNameEnum.BrowserApp)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_PhoneBrowse"));
            }
            else if(ProName == AppNameEnum.PhoneTrans)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_PhoneTrans"));
            }
            else if (ProName == AppNameEnum.PhoneTransPro)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_PhoneTransPro"));
            }
            else if (ProName == AppNameEnum.PodTrans)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_PodTrans"));
            }
            else if (ProName == AppNameEnum.PodTransPro)
            {
                TipsBuilder.Append(reader.GetKeyValues("NotConnectTips_PodTransPro"));
            }

            TxtTips.Text = TipsBuilder.ToString();
        }
    }
}
