using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
namespace TransferUI.Utilities
{
    #region enum辅助类
    /// <summary>
    /// 格式化方式枚举；；
    /// </summary>
    public enum ReplaceEnum
    {
        /// <summary>
        /// TopWinzardBuyWinzardXamlUserControl购买链接替换格式字符串 "{1}"
        /// </summary>
        Buy,
        /// <summary>
        /// TopWinzardRegisterUserControl购买链接替换格式字符串   "{4}"
        /// </summary>
        Reviews,
        /// <summary>
        /// TopWinzardBuyWinzardXamlUserControl与TopWinzardNotRegisterUserControl升级链接旧格式字符串  "{7}" 
        /// </summary>
        Upgrade,
        /// <summary>
        /// Supportui Link
        /// </summary>
        SupportT,
         /// <summary>
        /// Supportui Link
        /// </summary>
        SupportU,
        /// <summary>
        /// Contacthttp:
        /// </summary>
        ContactT,
        /// <summary>
        /// Contacthttp:
        /// </summary>
        ContactU,
        /// <summary>
        /// Guide Link
        /// </summary>
        GuideT,
        /// <summary>
        /// Guide Link
        /// </summary>
        GuideU,
        /// <summary>
        /// "HomePagehttp:"
        /// </summary>
        HomePageT,
        /// <summary>
        /// "HomePagehttp:"
        /// </summary>
        HomePageU,
        /// <summary>
        /// ProductPage
        /// </summary>
        ProductPageU,
        /// <summary>
        /// About Home.
        /// </summary>
        AboutHomeU,
        /// <summary>
        /// Download Link
        /// </summary>
        DownloadU,
        /// <summary>
        /// Update url
        /// </summary>
        UpdateURL
    }
    #endregion
}
