/*
 * Maps each edition name to a small table of web links keyed by URLNameEnum names, so
 * ProductURLEntity.InitUrl can pick out one edition's links. GetURL rebuilds the whole nested
 * dictionary from literal pairs on every call through CreateDictionary, and stores the result in
 * the static _urlDic over the previous one. Keys at both levels are enum names turned into
 * strings, so a link is looked up with a key such as URLNameEnum.Buy.ToString(). Not every edition
 * has every key: the paid editions have Buy, plain PodTrans and PhoneTrans have Upgrade, and
 * PhoneBrowse has neither, so callers reading those keys need a ContainsKey check.
 */
using System.Collections.Generic;
using ToolsHelper;
using RegisterInfo = ToolsHelper.RegisterInfo;

namespace ralviTo.Classes.Entry
{
    /// <summary>
    /// URL命名
    /// </summary>
    public enum URLNameEnum
    {
        /// <summary>
        /// 产品主页
        /// </summary>
        Product_Home,
        /// <summary>
        /// 购买地址
        /// </summary>
        Buy,
        /// <summary>
        /// 检查更新
        /// </summary>
        Check_Update,
        /// <summary>
        /// 帮助文档
        /// </summary>
        Guide,
        /// <summary>
        /// 升级绿色版
        /// </summary>
        Upgrade
    }
    /// <summary>
    /// Only GetURL is public, and it is static; the class keeps no other state.
    /// </summary>
    public class URL
    {
        /// <summary>
        /// Replaced on each GetURL call; the returned reference is this same object.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _urlDic;
        //初始化URL
        public static Dictionary<string, Dictionary<string, string>> GetURL()
        {
            // A fresh table on every call means changes a caller makes to a returned table never
            // reach the table from a later call.
            _urlDic = new Dictionary<string, Dictionary<string, string>>();
            // Dictionary.Add throws ArgumentException on a repeated key, so each edition name may
            // be added only once in this method.
            _urlDic.Add(RegisterInfo.AppNameEnum.AnyTrans.ToString(),  //AnyTrans 
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Buy.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/anytrans/",
                    "http://www.vendor.example/anytrans/buy.htm",
                    "http://www.vendor.example/anytrans/download.htm",
                    "http://www.vendor.example/anytrans/guide.htm"
                }));
            // GoTransfer shares AnyTrans's home, buy and guide pages and differs only in its
            // update-check page.
            _urlDic.Add(RegisterInfo.AppNameEnum.GoTransfer.ToString(),  //goTransfer
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Buy.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/anytrans/",
                    "http://www.vendor.example/anytrans/buy.htm",
                    "http://www.vendor.example/anytrans/gotd-update.htm",
                    "http://www.vendor.example/anytrans/guide.htm"
                }));

            _urlDic.Add(RegisterInfo.AppNameEnum.PodTransPro.ToString(),  //pro版
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Buy.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/podtrans-pro/",
                    "http://www.vendor.example/podtrans-pro/buy.htm",
                    "http://www.vendor.example/podtrans-pro/download.htm",
                    "http://www.vendor.example/podtrans-pro/guide.htm"
                }));
            _urlDic.Add(RegisterInfo.AppNameEnum.PhoneTransPro.ToString(),  //phonetransfer pro
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Buy.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/phonetrans-pro/",
                    "http://www.vendor.example/phonetrans-pro/buy.htm",
                    "http://www.vendor.example/phonetrans-pro/download.htm",
                    "http://www.vendor.example/phonetrans-pro/guide.htm"
                }));
            // The plain edition lists Upgrade where the paid editions list Buy.
            _urlDic.Add(RegisterInfo.AppNameEnum.PodTrans.ToString(),  //普通版
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Upgrade.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/podtrans/",
                    "http://www.vendor.example/podtrans/upgrade.htm",
                    "http://www.vendor.example/podtrans/download.htm",
                    "http://www.vendor.example/podtrans/guide.htm"
                }));
            _urlDic.Add(RegisterInfo.AppNameEnum.PhoneTrans.ToString(),  //phonetransfer
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Upgrade.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/phonetrans/",
                    "http://www.vendor.example/phonetrans/upgrade.htm",
                    "http://www.vendor.example/phonetrans/download.htm",
                    "http://www.vendor.example/phonetrans/guide.htm"
                }));
            // PhoneBrowse has only three links, with neither a Buy nor an Upgrade entry.
            _urlDic.Add(RegisterInfo.AppNameEnum.PhoneBrowse.ToString(),  //phonebrowse
                CreateDictionary(new string[] {
                    URLNameEnum.Product_Home.ToString(),
                    URLNameEnum.Check_Update.ToString(),
                    URLNameEnum.Guide.ToString()
                }, new string[] {
                    "http://www.vendor.example/phonebrowse/",
                    "http://www.vendor.example/phonebrowse/download.htm",
                    "http://www.vendor.example/phonebrowse/guide.htm"
                }));
            return _urlDic;
        }
        //供内部方法调用的创建字典的方法
        private static Dictionary<string, string> CreateDictionary(string[] key, string[] value)
        {
            Dictionary<string, string> urlDic = new Dictionary<string, string>();
            // Pairs key[i] with value[i]. If value is shorter than key, an
            // IndexOutOfRangeException is thrown, and any extra values are ignored. For example,
            // PhoneBrowse passes three keys and three values, giving three entries.
            for (int i = 0; i < key.Length; i++)
            {
                urlDic.Add(key[i], value[i]);
            }
            return urlDic;
        }

    }
}
