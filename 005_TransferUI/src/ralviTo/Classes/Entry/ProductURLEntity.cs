/*
 * Holds the program's fixed web links (home page, iTunes download, support, mail and social pages)
 * in one shared instance. After InitUrl is called, it also holds one edition's link table, taken
 * from URL.GetURL. Callers get the instance through getInstence, call InitUrl with the edition,
 * and then read ProductUrl, which stays null until InitUrl has run.
 */
using ToolsHelper;
using RegisterInfo = ToolsHelper.RegisterInfo;
using System.Collections.Generic;

namespace ralviTo.Classes.Entry
{
    public class ProductURLEntity
    {
        private string _home = "http://www.vendor.example/";
        private string _iTunesDownLoadUrl = "http://www.apple.com/itunes/download/";
        private string _support = "http://www.vendor.example/support/";
        private string _email = "mailto:support@vendor.example";
        private string _facebook = "http://www.facebook.com/ExampleVendor";
        private string _twitter = "http://twitter.com/ExampleVendor_Inc";
        private static ProductURLEntity _instence;
        private Dictionary<string, string> _productUrl;
        private ProductURLEntity() { }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static ProductURLEntity getInstence()
        {
            if (_instence == null)
            {
                _instence = new ProductURLEntity();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }
        public string Home
        {
            get { return _home; }
        }
        public string ITunesDownLoadUrl
        {
            get { return _iTunesDownLoadUrl; }
            // This is the only link with a setter, so it is the only one callers can replace.
            set { _iTunesDownLoadUrl = value; }
        }
        public string Support
        {
            get { return _support; }
        }

        public string Email
        {
            get { return _email; }
        }

        public string Facebook
        {
            get { return _facebook; }
        }

        public string Twitter
        {
            get { return _twitter; }
        }
        public Dictionary<string, string> ProductUrl
        {
            get { return _productUrl; }
        }
        /// <summary>
        /// 根据产品名称初始化URL
        /// </summary>
        /// <param name="appName">产品名称</param>
        public void InitUrl(RegisterInfo.AppNameEnum appName)
        {
            // Builds the whole link table anew and keeps only this edition's entry. The enum
            // value's name must be a key in GetURL, or the indexer throws KeyNotFoundException.
            _productUrl = (URL.GetURL())[appName.ToString()];
        }
    }
}
