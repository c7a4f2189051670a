/*
 * Builds the text for an update-details window from an UpdateInfo. The constructor picks one
 * release log, preferring the current UI culture and falling back to "en-US", and turns it into a
 * download URI and a header-plus-notes string. Version, product, dates and the update flag are
 * read straight from the shared UpdateInfo, and the Needupdate setter also writes MustUpdate back
 * into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class UpdateDetailViewModel : ViewModelBase
    {
        private readonly UpdateInfo _updateInfo = null;

        private string _updateUri = null;
        private string _releaselog = null;
        private string _messageTips = null;

        /// <summary>
        /// Passing null throws here, since ReleaseLogList is read at once. GetInfo runs before any
        /// view can bind, so its change notices reach no listeners.
        /// </summary>
        public UpdateDetailViewModel(UpdateInfo updateInfo)
        {
            _updateInfo = updateInfo;
            GetInfo(updateInfo.ReleaseLogList);
        }

        #region 属性
        public string Version
        {
            get
            {
                // A missing version shows as an empty string.
                if (_updateInfo.AppVersion != null)
                {
                    return _updateInfo.AppVersion.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        public string ProductName
        {
            get { return _updateInfo.ProductName; }
        }

        public string Releasedate
        {
            get { return _updateInfo.ReleaseTime; }
        }

        public string MinDateTime
        {
            get { return _updateInfo.MinTime; }
        }

        public string UpdateUri
        {
            get { return _updateUri; }
            set
            {
                _updateUri = value;
                OnPropertyChanged("UpdateUri");
            }
        }
        public bool Needupdate
        {
            get { return _updateInfo.MustUpdate; }
            set
            {
                // Equal values return early, so no change notice fires when nothing changed.
                if (value == _updateInfo.MustUpdate)
                    return;
                _updateInfo.MustUpdate = value;
                OnPropertyChanged("Needupdate");
            }
        }
        public string Releaselog
        {
            get { return _releaselog; }
            set
            {
                _releaselog = value;
                OnPropertyChanged("Releaselog");
            }
        }

        public string MessageTips
        {
            get { return _messageTips; }
            set
            {
                _messageTips = value;
                OnPropertyChanged("MessageTips");
            }
        }

        #endregion

        /// <summary>
        /// 获得更新信息
        /// </summary>
        /// <param name="ReleaseLoglist"></param>
        private void GetInfo(List<ReleaseLog> ReleaseLoglist)
        {
            // A null or empty list leaves UpdateUri and Releaselog null.
            if (ReleaseLoglist != null && ReleaseLoglist.Count() > 0)
            {
                string CurrentCulture = LanguageResManager.Culture;
                ReleaseLog releaseLog = null;

                if (!string.IsNullOrEmpty(CurrentCulture))
                {
                    // Matching is exact string equality, so a culture of "zh-CN" only matches an
                    // entry whose Language is that same string, and the first match wins.
                    foreach (ReleaseLog rl in ReleaseLoglist)
                    {
                        if (rl.Language == CurrentCulture)
                        {
                            releaseLog = rl;
                            break;
                        }
                    }
                }

                //没有查找到
                if (releaseLog == null)
                {
                    // Reached when the culture is empty or unmatched. If no "en-US" entry exists
                    // either, nothing below runs.
                    foreach (ReleaseLog rl in ReleaseLoglist)
                    {
                        if (rl.Language == "en-US") //默认英文
                        {
                            releaseLog = rl;
                            break;
                        }
                    }
                }

                if (releaseLog != null)
                {
                    string RELEASEDATE = LanguageResManager.GetResourceValue("UpdateWindow_id_5");
                    string VERSION = LanguageResManager.GetResourceValue("UpdateWindow_id_6");

                    // The header joins two localized labels with the version and release time, and
                    // ends in a newline.
                    string tempStr = RELEASEDATE + Version + VERSION +Releasedate +"\n";

                    // UpdateUri is set even when the notes end up empty.
                    UpdateUri = releaseLog.Url;
                    string logDetails = "";
                    if (releaseLog.Details != null && releaseLog.Details.Count > 0)
                    {
                        // Lines are joined with "\n" and no trailing break, so Details ["Fix
                        // A","Fix B"] gives "Fix A\nFix B".
                        for (int j = 0; j < releaseLog.Details.Count; j++)
                        {
                            logDetails += releaseLog.Details[j];
                            if (j < releaseLog.Details.Count - 1)
                                logDetails += "\n";
                        }
                    }

                    // Without note lines the header alone is never shown, and Releaselog stays
                    // null.
                    if (!String.IsNullOrEmpty(logDetails))
                    {
                        Releaselog = tempStr + logDetails;
                    }
                }
            }
        }
    }
}
