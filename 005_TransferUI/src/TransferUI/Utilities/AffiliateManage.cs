/*
 * Decides at startup whether the program runs as an affiliate build, by loading a property-list
 * channel file and checking its signature. AffiliateInit finds Channel.data in a config folder
 * under the app-data path, or copies it there from the program directory. It rejects the file
 * unless its generator and product strings match, then asks VerifyAffiliateData to rebuild a text
 * from numbered fragments in the file's values, AES-encrypt it and compare it with the stored Data
 * value. On success the static AffiliationItem is filled from the file's URL keys and IsAffiliate
 * is set. GetAffiliateReplaceURL reads that shared state, so AffiliateInit must run first or every
 * lookup returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using Microsoft.Win32;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using ToolsHelper.Tool;

namespace TransferUI.Utilities
{
    public static class AffiliateManage
    {

        /// <summary>
        /// Stays null until AffiliateInit verifies a channel file; GetAffiliateReplaceURL treats
        /// null as "not initialised", logs it and returns an empty string.
        /// </summary>
        private static AffiliationModel _affiliationItem;
        /// <summary>
        /// 联盟对象
        /// </summary>
        public static AffiliationModel AffiliationItem
        {
            get { return _affiliationItem; }
            set { _affiliationItem = value; }
        }

        /// <summary>
        /// Written only by AffiliateInit, and true only after a channel file passes the generator,
        /// product and signature checks; an early return for a missing app-data path leaves it at
        /// its current value.
        /// </summary>
        public static bool IsAffiliate = false;

        /// <summary>
        /// AES加密Key
        /// </summary>
        private static string Key
        {
            get
            {
                return "YOUR_AES_KEY_PLACEHOLDER";
            }
        }

        /// <summary>
        /// AES加密，偏移量
        /// </summary>
        private static string IV
        {
            get
            {
                return "YOUR_AES_IV_PLACEHOLDER";
            }
        }

        /// <summary>
        /// 初始化联盟属性
        /// </summary>
        public static void AffiliateInit()
        {
            // Without an app-data path there is nowhere to keep the working copy, so
            // initialisation stops before any file is touched.
            string appDataPath = CommonTools.GetAPPDATAPath();
            if (string.IsNullOrEmpty(appDataPath))
            {
                return;
            }
            string channelFilePath = string.Empty;
            //1.查看iMobieConfig文件夹，没有则创建
            string mobieConfigPath = Path.Combine(appDataPath, "calriVioConfig");
            // The folder is created on first run so the copy step below has a target directory.
            if (!Directory.Exists(mobieConfigPath))
            {
                Directory.CreateDirectory(mobieConfigPath);
            }
            //2.查看Channel.data文件，是否已存在
            channelFilePath = Path.Combine(mobieConfigPath, "Channel.data");
            object ChannelInfo=null;
            // An existing copy is preferred; only when it cannot be parsed is it overwritten from
            // the program directory and read again.
            if (File.Exists(channelFilePath))
            {
                //2.1读取Channel.data信息，如有不合法则进行替换
                ChannelInfo = ReadChannelFileData(channelFilePath);

                // Null means the plist reader threw. Copying over the damaged file lets it recover
                // on this start, as long as the program directory still holds a readable
                // Channel.data; if that copy also fails, ChannelInfo stays null.
                if (ChannelInfo == null)
                {
                    LogMessager.WriteInfo("History File Damage!");
                    //读取联盟文件失败，则判定为无效联盟文件，找寻程序目录替代
                    if (CreateChannelToiMobieConfig(channelFilePath))
                    {
                        ChannelInfo = ReadChannelFileData(channelFilePath);
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("Create calriVio Config File!");
                // 2.2 Channel.data 文件不存在，则从程序目录拷贝
                if (CreateChannelToiMobieConfig(channelFilePath))
                {
                    ChannelInfo = ReadChannelFileData(channelFilePath);
                }
            }

            //3.对联盟文件数据进行验证
            if (ChannelInfo != null && ChannelInfo is Dictionary<string, object>)
            {
                Dictionary<string, object> dictElement = ChannelInfo as Dictionary<string, object>;
                // A missing GenerateStr or ProductTypeStr key is tolerated; only a present key
                // with another value rejects the file, and a null value compares as "" and so also
                // rejects it. These early returns leave AffiliationItem as it was.
                if (dictElement.ContainsKey("GenerateStr"))
                {
                    var GenerateStr = dictElement["GenerateStr"] != null ? dictElement["GenerateStr"].ToString() : "";
                    //生成来源不为Windows，则认定为非法
                    if (GenerateStr != "Windows")
                    {
                        IsAffiliate = false;
                        ChannelInfo = null;
                        return;
                    }
                }
                if (dictElement.ContainsKey("ProductTypeStr"))
                {
                    var ProductTypeStr = dictElement["ProductTypeStr"] != null ? dictElement["ProductTypeStr"].ToString() : "";
                    //程序类型非AnyTrans，则认定为非法
                    if (ProductTypeStr != "AnyTrans")
                    {
                        IsAffiliate = false;
                        ChannelInfo = null;
                        return;
                    }
                }
                // Without a Data entry there is no signature to compare against, so the file is
                // treated as unverified.
                if (dictElement.ContainsKey("Data"))
                {
                    var Data = dictElement["Data"];
                    IsAffiliate = VerifyAffiliateData(Data, dictElement);
                }
                else
                {
                    IsAffiliate = false;
                }
                LogMessager.WriteInfo("Affiliate Verify Result:" + IsAffiliate);
                
                // Each key is copied only when present; absent keys keep the model's empty-string
                // defaults. Stored values may still carry an "index,," prefix, which
                // GetAffiliateReplaceURL strips later.
                if (IsAffiliate)
                {
                    if (dictElement.ContainsKey("Language"))
                    {
                        var Language = dictElement["Language"] != null ? dictElement["Language"].ToString() : "";
                        LogMessager.WriteInfo("Affiliate Language:" + Language);
                    }
                    LogMessager.WriteInfo("------------------------Affiliate Log Message---------------------------");
                    //初始化联盟链接数据数据
                    AffiliationItem = new AffiliationModel();
                    if (dictElement.ContainsKey("ProductTypeStr"))
                    {
                        AffiliationItem.ProductName = dictElement["ProductTypeStr"] != null ? dictElement["ProductTypeStr"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("VersionStr"))
                    {
                        AffiliationItem.ProductVersion = dictElement["VersionStr"] != null ? dictElement["VersionStr"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("CreateTimeStr"))
                    {
                        AffiliationItem.CreateTimeText = dictElement["CreateTimeStr"] != null ? dictElement["CreateTimeStr"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("UpgradeURL"))
                    {
                        AffiliationItem.UpgradeURL = dictElement["UpgradeURL"] != null ? dictElement["UpgradeURL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Buy_URL"))
                    {
                        AffiliationItem.BuyURL = dictElement["Buy_URL"] != null ? dictElement["Buy_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Review_URL"))
                    {
                        AffiliationItem.ReviewURL = dictElement["Review_URL"] != null ? dictElement["Review_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Contact_URL"))
                    {
                        AffiliationItem.ContactURL = dictElement["Contact_URL"] != null ? dictElement["Contact_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Guide_URL"))
                    {
                        AffiliationItem.GuideURL = dictElement["Guide_URL"] != null ? dictElement["Guide_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Home_URL"))
                    {
                        AffiliationItem.HomePageURL = dictElement["Home_URL"] != null ? dictElement["Home_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Support_URL"))
                    {
                        AffiliationItem.SupportURL = dictElement["Support_URL"] != null ? dictElement["Support_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Product_URL"))
                    {
                        AffiliationItem.ProductPageUrl = dictElement["Product_URL"] != null ? dictElement["Product_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("About_Home_URL"))
                    {
                        AffiliationItem.AboutHomeURL = dictElement["About_Home_URL"] != null ? dictElement["About_Home_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("IMB_AD_URL"))
                    {
                        AffiliationItem.IMBADURL = dictElement["IMB_AD_URL"] != null ? dictElement["IMB_AD_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Download_URL"))
                    {
                        AffiliationItem.DownloadURL = dictElement["Download_URL"] != null ? dictElement["Download_URL"].ToString() : "";
                    }
                    if (dictElement.ContainsKey("Update_URL"))
                    {
                        AffiliationItem.UpdateURL = dictElement["Update_URL"] != null ? dictElement["Update_URL"].ToString() : "";
                    }
                }
                else
                {
                    // A failed signature discards the parsed dictionary; AffiliationItem is not
                    // reset here, so it keeps whatever an earlier call stored.
                    dictElement.Clear();
                    ChannelInfo = null;
                    GC.Collect();
                    return;
                }
            }
            else
            {
                LogMessager.WriteInfo("Invalid Channel File!");
                IsAffiliate = false;
            }
        }
        /// <summary>
        /// 读取Channel.data文件数据
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static object ReadChannelFileData(string filePath)
        {
            // Any exception from the plist reader is logged and turned into null, so AffiliateInit
            // takes its recovery path instead of failing.
            object dicInfo = null;
            try
            {
                dicInfo = ToolsHelper.Plist.PListReadWrite.readPlist(filePath);
            }
            catch
            {
                LogMessager.WriteInfo("Read Channel.data File Is Error.");
                dicInfo = null;
            }
            return dicInfo;
        }

        /// <summary>
        /// 从程序目录拷贝Channel.data到配置文件夹下
        /// </summary>
        /// <param name="mobiePath"></param>
        /// <returns></returns>
        private static bool CreateChannelToiMobieConfig(string mobiePath)
        {
            // Copies the Channel.data shipped next to the executable onto the config copy. Returns
            // true only when the copy succeeds, and false when the startup path is unknown, the
            // source is absent or any file operation throws.
            bool isCreated = false;
            //获取当前执行路径，并拷贝对应Channel.data文件
            string startUpPath = ToolsHelperView.GetStartupPath();
            if (string.IsNullOrEmpty(startUpPath))
            {
                return isCreated;
            }
            string channelFilePath = Path.Combine(startUpPath, "Channel.data");
            try
            {
                if (File.Exists(channelFilePath))
                {
                    // File.Copy without the overwrite flag throws when the target exists, so the
                    // old copy is deleted first.
                    if (File.Exists(mobiePath))
                    {
                        File.Delete(mobiePath);
                    }
                    //拷贝数据到Config文件夹下
                    File.Copy(channelFilePath, mobiePath);
                    //拷贝完成
                    isCreated = true;
                }
                else
                {
                    isCreated = false;
                }
            }
            catch (Exception e)
            {
                isCreated = false;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            return isCreated;
        }


        /// <summary>
        /// 验证联盟数据的有效性
        /// </summary>
        /// <returns></returns>
        public static bool VerifyAffiliateData(object Data, Dictionary<string, object> dictElement)
        {
            // Every dictionary value whose text contains ",," is read as "index,,fragment" and
            // placed at that index in an array sized to the key count. The non-empty fragments are
            // joined in index order and encrypted, and the result must equal Data's text exactly.
            if (dictElement == null)
            {
                return false;
            }
            bool isFlagFile = false;
            if (Data == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(Data.ToString()))
            {
                //进行客户端字符处理，将Data的部分进行截取，并拼接
                int iCount = dictElement.Count;
                string[] itemDatas = new string[iCount];

                foreach (KeyValuePair<string, object> item in dictElement)
                {
                    if (item.Value != null)
                    {
                        string itemData = item.Value.ToString();
                        if (itemData.Contains(",,"))
                        {
                            string reTItemData = itemData.Replace(",,", "|");
                            try
                            {
                                // Replacing ",," with "|" and then splitting turns "2,,ab" into
                                // ["2","ab"]. A fragment that itself contains "|" or ",," is cut
                                // there: "2,,a|b" keeps only "a".
                                string[] arrItemText = reTItemData.Split(new char[] { '|' });
                                int iIndex = Convert.ToInt32(arrItemText[0]);
                                itemDatas[iIndex] = arrItemText[1];
                            }
                            catch (Exception ex)
                            {
                                LogMessager.WriteInfo("unkonw Exception:" + ex.Message);
                            }
                        }
                    }
                }
                if (itemDatas != null && itemDatas.Count() > 0)
                {
                    //拼接成待验证的文本
                    StringBuilder strEnterData = new StringBuilder();
                    // Empty slots are skipped, so gaps in the index sequence do not matter; only
                    // the relative order of the fragments affects the text.
                    foreach (string item in itemDatas)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            strEnterData.Append(item);
                        }
                    }
                    //第二步 对拼接成功的待验证文本进行AES字符加密
                    string encryptData = CreateEncryptData(strEnterData.ToString());
                    //第三步，将结果与Channel.data数据中的Data加密字段进行比对
                    if (encryptData == Data.ToString())
                    {
                        // The match is an exact, case-sensitive comparison of the two strings, so
                        // any difference in padding or letter case fails verification.
                        isFlagFile = true;
                    }
                    else
                    {
                        isFlagFile = false;
                    }
                }
                LogMessager.WriteInfo("Verify Result:"+isFlagFile);
            }
            else
            {
                LogMessager.WriteInfo("Channel File Missing Verify Data");
                isFlagFile = false;
            }
            return isFlagFile;
        }

        /// <summary>
        /// 将连接字段进行字符加密
        /// </summary>
        /// <param name="EnterData"></param>
        /// <returns></returns>
        private static string CreateEncryptData(string EnterData)
        {
            // Empty input yields null rather than an encrypted empty string, so an empty fragment
            // set can never equal the non-empty Data text that VerifyAffiliateData requires.
            string encryptData = "";
            if (!string.IsNullOrEmpty(EnterData))
            {
                // The key is set on AESManage itself before each encryption, because AESEncrypt
                // takes no key argument.
                AESManage.DefaultKey = "YOUR_AFFILIATE_KEY_PLACEHOLDER";
                AESManage.SetAESPasswordKey(AESManage.DefaultKey);
                encryptData = AESManage.AESEncrypt(EnterData, true);
            }
            else
            {
                encryptData = null;
            }
            return encryptData;
        }

        /// <summary>
        /// 获取传入类型的替代URL
        /// </summary>
        /// <param name="replaceEnum"></param>
        /// <returns></returns>
        public static string GetAffiliateReplaceURL(ReplaceEnum replaceEnum)
        {
            // Maps each ReplaceEnum value to one AffiliationItem field, and any unlisted value
            // falls to default with "". The text entries (SupportT, ContactT, GuideT, HomePageT)
            // read fields that AffiliateInit does not fill, so they stay empty unless set
            // elsewhere.
            string replaceUrl = "";
            if (AffiliationItem != null)
            {
                switch (replaceEnum)
                {
                    case ReplaceEnum.Buy:
                        replaceUrl = AffiliationItem.BuyURL;
                        break;
                    case ReplaceEnum.Reviews:
                        replaceUrl = AffiliationItem.ReviewURL;
                        break;
                    case ReplaceEnum.Upgrade:
                        replaceUrl = AffiliationItem.UpgradeURL;
                        break;
                    case ReplaceEnum.SupportT:
                        replaceUrl = AffiliationItem.SupportText;
                        break;
                    case ReplaceEnum.SupportU:
                        replaceUrl = AffiliationItem.SupportURL;
                        break;
                    case ReplaceEnum.ContactT:
                        replaceUrl = AffiliationItem.ContactText;
                        break;
                    case ReplaceEnum.ContactU:
                        replaceUrl = AffiliationItem.ContactURL;
                        break;
                    case ReplaceEnum.GuideT:
                        replaceUrl = AffiliationItem.GuideText;
                        break;
                    case ReplaceEnum.GuideU:
                        replaceUrl = AffiliationItem.GuideURL;
                        break;
                    case ReplaceEnum.HomePageT:
                        replaceUrl = AffiliationItem.HomePageText;
                        break;
                    case ReplaceEnum.HomePageU:
                        replaceUrl = AffiliationItem.HomePageURL;
                        break;
                    case ReplaceEnum.ProductPageU:
                        replaceUrl = AffiliationItem.ProductPageUrl;
                        break;
                    case ReplaceEnum.AboutHomeU:
                        replaceUrl = AffiliationItem.AboutHomeURL;
                        break;
                    case ReplaceEnum.DownloadU:
                        replaceUrl = AffiliationItem.DownloadURL;
                        break;
                    case ReplaceEnum.UpdateURL:
                        replaceUrl = AffiliationItem.UpdateURL;
                        break;
                    default:
                        break;
                }

            }
            else
            {
                LogMessager.WriteInfo("Init Affiliate File Is Error!");
                replaceUrl = "";
            }
            // Null or empty values skip prefix stripping and are returned as they are.
            if (!string.IsNullOrEmpty(replaceUrl))
            {
                replaceUrl = GetChannelRealText(replaceUrl);
            }
            return replaceUrl;
        }

        /// <summary>
        /// 返回String2.Value的实际值
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string GetChannelRealText(string text)
        {
            // Removes an "index,," prefix kept from the channel file: "4,,abc" becomes "abc",
            // "4,," becomes "", and text without ",," is returned unchanged. As in
            // VerifyAffiliateData, only the piece between the first and second separator is kept.
            if (text.Contains(",,"))
            {
                string reTItemData = text.Replace(",,", "|");
                string[] arrItemText = reTItemData.Split(new char[] { '|' });
                if (arrItemText != null && arrItemText.Length > 1)
                {
                    return arrItemText[1];
                }
                else
                {
                    return "";
                }
            }
            else
            {
                return text;
            }
        }


    }
}
