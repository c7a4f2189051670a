/*
 * Holds the product details and link overrides read from a verified channel file. Every field
 * starts as an empty string, so unset entries read as "" rather than null, though the setters
 * accept null. AffiliateInit fills the URL, name, version and date fields; the generator and text
 * fields stay empty unless other code assigns them.
 */
namespace TransferUI.Utilities
{
    /// <summary>
    /// 联盟对象
    /// </summary>
    public class AffiliationModel
    {

        private string _productName = "";
        /// <summary>
        /// 产品名称(如AnyTrans)
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        /// <summary>
        /// AffiliateInit checks the file's GenerateStr value but does not copy it here.
        /// </summary>
        private string _generateText = "";
        /// <summary>
        /// 生成来源(Demo来源Windows)
        /// </summary>
        public string GenerateText
        {
            get { return _generateText; }
            set { _generateText = value; }
        }
                
        private string _productVersion = "";
        /// <summary>
        /// 产品版本(如7.0.0)
        /// </summary>
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        /// <summary>
        /// Holds the raw CreateTimeStr text from the file; it is never parsed into a date.
        /// </summary>
        private string _createTimeText = "";
        /// <summary>
        /// 生成日期(年月日)
        /// </summary>
        public string CreateTimeText
        {
            get { return _createTimeText; }
            set { _createTimeText = value; }
        }

        /// <summary>
        /// Like the other URL fields, this may still carry the file's "index,," prefix.
        /// GetAffiliateReplaceURL removes that prefix, but reading the property directly does not.
        /// </summary>
        private string _buyURL = "";
        /// <summary>
        /// 购买URL
        /// </summary>
        public string BuyURL
        {
            get { return _buyURL; }
            set { _buyURL = value; }
        }

        private string _reviewURL = "";
        /// <summary>
        /// 评论URL
        /// </summary>
        public string ReviewURL
        {
            get { return _reviewURL; }
            set { _reviewURL = value; }
        }

        private string _upgradeURL = "";
        /// <summary>
        /// 升级URL
        /// </summary>
        public string UpgradeURL
        {
            get { return _upgradeURL; }
            set { _upgradeURL = value; }
        }

        private string _updateURL = "";
        /// <summary>
        /// 更新版本URL
        /// </summary>
        public string UpdateURL
        {
            get { return _updateURL; }
            set { _updateURL = value; }
        }

        /// <summary>
        /// The text fields are reachable through GetAffiliateReplaceURL, but AffiliateInit never
        /// fills them.
        /// </summary>
        private string _contactText = "";
        /// <summary>
        /// 联系信息文本
        /// </summary>
        public string ContactText
        {
            get { return _contactText; }
            set { _contactText = value; }
        }

        private string _contactURL = "";
        /// <summary>
        /// 联系信息URL
        /// </summary>
        public string ContactURL
        {
            get { return _contactURL; }
            set { _contactURL = value; }
        }

        private string _guideText = "";
        /// <summary>
        /// 手册文本
        /// </summary>
        public string GuideText
        {
            get { return _guideText; }
            set { _guideText = value; }
        }

        private string _guideURL = "";
        /// <summary>
        /// 手册URL
        /// </summary>
        public string GuideURL
        {
            get { return _guideURL; }
            set { _guideURL = value; }
        }

        private string _homePageText = "";
        /// <summary>
        /// 首页文本
        /// </summary>
        public string HomePageText
        {
            get { return _homePageText; }
            set { _homePageText = value; }
        }

        private string _homePageURL = "";
        /// <summary>
        /// 首页URL
        /// </summary>
        public string HomePageURL
        {
            get { return _homePageURL; }
            set { _homePageURL = value; }
        }

        private string _productPageUrl = "";
        /// <summary>
        /// 产品的URL
        /// </summary>
        public string ProductPageUrl
        {
            get { return _productPageUrl; }
            set { _productPageUrl = value; }
        }

        private string _supportText = "";
        /// <summary>
        /// 支持文本
        /// </summary>
        public string SupportText
        {
            get { return _supportText; }
            set { _supportText = value; }
        }

        private string _supportURL = "";
        /// <summary>
        /// 支持URL
        /// </summary>
        public string SupportURL
        {
            get { return _supportURL; }
            set { _supportURL = value; }
        }

        private string _aboutHomeURL="";
        /// <summary>
        /// 关于主页URL
        /// </summary>
        public string AboutHomeURL
        {
            get { return _aboutHomeURL; }
            set { _aboutHomeURL = value; }
        }
        
        private string _downloadURL="";
        /// <summary>
        /// 下载URL
        /// </summary>
        public string DownloadURL
        {
            get { return _downloadURL; }
            set { _downloadURL = value; }
        }

        /// <summary>
        /// Filled from IMB_AD_URL, but no ReplaceEnum case returns it, so it is only reachable
        /// through AffiliationItem, with any index prefix still attached.
        /// </summary>
        private string _iMBADURL = "";
        /// <summary>
        /// 广告URL
        /// </summary>
        public string IMBADURL
        {
            get { return _iMBADURL; }
            set { _iMBADURL = value; }
        }
        
    }
}
