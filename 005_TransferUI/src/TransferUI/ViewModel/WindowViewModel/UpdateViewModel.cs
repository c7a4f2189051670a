/*
 * Checks for a new version of the program. The update information is an XML file at the update
 * address (the affiliate's UpdateURL, else the Update_Url key of the edition's config resources):
 *   <UpdateInfo>
 *     <ProductName/> <AppVersion>1.2.0</AppVersion> <ReleaseTime/> <MinTime/> <MustUpdate>false</MustUpdate>
 *     <IsTimeLimit>true</IsTimeLimit> <LimitDays>7</LimitDays> <LimitItems>50</LimitItems>
 *     <ReleaseLogList>
 *       <ReleaseLog Language="en-US" Url="download address"> <Detail>one line of notes</Detail>... </ReleaseLog>
 *     </ReleaseLogList>
 *   </UpdateInfo>
 * The automatic check (ProgramValidTools at start) also takes the trial limits from it; the manual
 * check (main menu) tells the user the result. The update window shows only for a newer version.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Xml;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class UpdateViewModel
    {
        public delegate void UpdateCompleteHandler(bool state);
        /// <summary>
        /// Raised when the automatic check ends; state is false when no update information could
        /// be read.
        /// </summary>
        public event UpdateCompleteHandler UpdateCompleteEvent;

        private UpdateInfo _updateData = null;
        /// <summary>
        /// The update information read by the last check, null when it failed.
        /// </summary>
        public UpdateInfo UpdateData
        {
            get { return _updateData; }
        }

        private bool _isNewVersion = false;
        /// <summary>
        /// Whether the last check offered a version newer than the running one.
        /// </summary>
        public bool IsNewVersion
        {
            get { return _isNewVersion; }
        }

        private string _updateUrl = "";
        /// <summary>
        /// Address of the update information; taken from the configuration when not set.
        /// </summary>
        public string UpdateUrl
        {
            get { return _updateUrl; }
            set { _updateUrl = value; }
        }

        private string _currentVersion = "";
        /// <summary>
        /// Version of the running program; taken from the Product_Version resource when not set.
        /// </summary>
        public string CurrentVersion
        {
            get { return _currentVersion; }
            set { _currentVersion = value; }
        }

        /// <summary>
        /// 自动检测更新（在后台线程调用）
        /// </summary>
        public void AutoGetSoftwareUpdateInfo()
        {
            bool state = GetSoftwareUpdateInfo();
            if (UpdateCompleteEvent != null)
            {
                UpdateCompleteEvent(state);
            }
        }

        /// <summary>
        /// 手动检测更新
        /// </summary>
        public void ManualGetSoftwareUpdateInfo()
        {
            Thread thread = new Thread(() =>
            {
                bool state = GetSoftwareUpdateInfo();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!state)
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("UpdateWindow_id_2"));
                    }
                    else if (IsNewVersion)
                    {
                        ShowUpdateWindow();
                    }
                    else
                    {
                        ToolsHelperView.OpenMessageWindow(LanguageResManager.GetResourceValue("UpdateWindow_id_1"));
                    }
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// 显示更新窗口（有新版本时）
        /// </summary>
        public void ShowUpdateWindow()
        {
            if (UpdateData == null || !IsNewVersion || Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                UpdateWindow updateWindow = new UpdateWindow();
                updateWindow.DataContext = new UpdateDetailViewModel(UpdateData);
                Window owner = Application.Current.MainWindow;
                if (owner != null && owner.IsLoaded)
                {
                    updateWindow.Owner = owner;
                    updateWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
                else
                {
                    updateWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                updateWindow.ShowDialog();
            }));
        }

        /// <summary>
        /// Reads the update information and compares its version with the running one.
        /// </summary>
        private bool GetSoftwareUpdateInfo()
        {
            _updateData = null;
            _isNewVersion = false;
            try
            {
                if (string.IsNullOrEmpty(UpdateUrl))
                {
                    UpdateUrl = GetConfigUpdateUrl();
                }
                if (string.IsNullOrEmpty(UpdateUrl))
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo("Update url is empty.");
                    return false;
                }
                string xml;
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    xml = client.DownloadString(UpdateUrl);
                }
                _updateData = ParseUpdateInfo(xml);
                if (string.IsNullOrEmpty(CurrentVersion))
                {
                    CurrentVersion = LanguageResManager.GetResourceValue("Product_Version");
                }
                Version current;
                if (_updateData.AppVersion != null && Version.TryParse(CurrentVersion, out current))
                {
                    _isNewVersion = _updateData.AppVersion > current;
                }
                ToolsHelper.SysLog.LogMessager.WriteInfo("Update version:" + _updateData.AppVersion + " current:" + CurrentVersion);
                return true;
            }
            catch (Exception ex)
            {
                _updateData = null;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                return false;
            }
        }

        private string GetConfigUpdateUrl()
        {
            string url = "";
            if (AffiliateManage.IsAffiliate)
            {
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.UpdateURL);
            }
            if (string.IsNullOrEmpty(url))
            {
                url = LanguageResManager.GetResourceValue("Update_Url");
            }
            return url;
        }

        private static UpdateInfo ParseUpdateInfo(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            XmlElement root = document.DocumentElement;
            UpdateInfo info = new UpdateInfo();
            string version = GetText(root, "AppVersion");
            if (!string.IsNullOrEmpty(version))
            {
                info.AppVersion = new Version(version);
            }
            info.ProductName = GetText(root, "ProductName");
            info.ReleaseTime = GetText(root, "ReleaseTime");
            info.MinTime = GetText(root, "MinTime");
            info.MustUpdate = GetText(root, "MustUpdate").ToLower() == "true";
            info.IsTimeLimit = GetText(root, "IsTimeLimit").ToLower() == "true";
            int number;
            if (int.TryParse(GetText(root, "LimitDays"), out number))
            {
                info.LimitDays = number;
            }
            if (int.TryParse(GetText(root, "LimitItems"), out number))
            {
                info.LimitItems = number;
            }
            info.ReleaseLogList = new List<ReleaseLog>();
            foreach (XmlNode node in root.SelectNodes("ReleaseLogList/ReleaseLog"))
            {
                ReleaseLog log = new ReleaseLog();
                log.Language = node.Attributes["Language"] != null ? node.Attributes["Language"].Value : "";
                log.Url = node.Attributes["Url"] != null ? node.Attributes["Url"].Value : "";
                log.Details = new List<string>();
                foreach (XmlNode detail in node.SelectNodes("Detail"))
                {
                    log.Details.Add(detail.InnerText);
                }
                info.ReleaseLogList.Add(log);
            }
            return info;
        }

        private static string GetText(XmlElement root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            return node != null ? node.InnerText.Trim() : "";
        }
    }
}
