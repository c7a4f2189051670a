/*
 * Builds the data behind the transfer result page from counts that earlier transfer code left in
 * shared singletons. The parameterless constructor reads the single-type tally in ResultSingleton.
 * The bool constructor reads the per-type dictionary in MultipleTransResultSingleton. Each fills
 * one ResultDetailViewModel, adds it to TransCountCollection and picks TempName, the name of the
 * summary layout, from the counts or from which transfer types are present. Both call
 * SetCnetVisibility and LikefackbookTips first, so the banner visibility and the tip text are set
 * before any counts are read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ImobiePodLib.Transfer.MediaTrans;
using ImobiePodLib.Transfer.MultipleTypeTrans;
using ToolsHelper;
using TransferUI.Model.Entity;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Every property raises a change notification so bound views refresh, and all of them are
    /// filled during construction.
    /// </summary>
    public class ResultViewModel : ViewModelBase
    {
        private UrlEntity urlEntity = new UrlEntity();
        public string LikeFackBookTips
        {
            get
            {
                return this._likeFackBookTips;
            }
            set
            {
                this._likeFackBookTips = value;
                base.OnPropertyChanged("LikeFackBookTips");
            }
        }
        /// <summary>
        /// Stays empty when the tip resource is missing, so the bound text shows nothing.
        /// </summary>
        private string _likeFackBookTips = "";
        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value; only SetCnetVisibility changes
        /// it, and only to Collapsed.
        /// </summary>
        private Visibility _cnetVisibility;
        public Visibility CnetVisibility
        {
            get
            {
                return _cnetVisibility;
            }
            set
            {
                _cnetVisibility = value;
                OnPropertyChanged("CnetVisibility");
            }
        }

        public string TransResultMessage
        {
            get
            {
                return this._transResultMessage;
            }
            set
            {
                this._transResultMessage = value;
                base.OnPropertyChanged("TransResultMessage");
            }
        }
        private string _transResultMessage = "";
        /// <summary>
        /// Holds the summary layout name chosen in the constructors, from the success and skip
        /// counts or from the set of transfer types.
        /// </summary>
        private string _tempName;
        public string TempName
        {
            get
            {
                return this._tempName;
            }
            set
            {
                this._tempName = value;
                base.OnPropertyChanged("TempName");
            }
        }
        /// <summary>
        /// Created in the constructors and given exactly one ResultDetailViewModel; it stays null
        /// when the bool constructor gets false.
        /// </summary>
        private ObservableCollection<ResultDetailViewModel> _transCountCollection;
        public ObservableCollection<ResultDetailViewModel> TransCountCollection
        {
            get { return _transCountCollection; }
            set
            {
                _transCountCollection = value;
                base.OnPropertyChanged("TransCountCollection");
            }
        }


        /// <summary>
        /// Formats the Result_Like_Fackbook resource with the product name in its first
        /// placeholder; if the resource is null or empty, the property keeps its empty value.
        /// </summary>
        private void LikefackbookTips()
        {
            string str = LanguageResManager.GetResourceValue("Result_Like_Fackbook");
            if (!string.IsNullOrEmpty(str))
            {
                RegisterInfo.SoftwareInfo softwareInfo = RegisterInfo.SoftwareInfo.getInstence();
                this.LikeFackBookTips = string.Format(str, softwareInfo.ProductName);
            }


        }

        public ResultViewModel()
        {
            SetCnetVisibility();
            LikefackbookTips();
            ResultSingleton resultSingleton = ResultSingleton.getInstence();
            int mediaSuccessCount = resultSingleton.MediaSuccessCount;
            int mediaFaildCount = resultSingleton.MediaFaildCount;
            int mediaExsitCount = resultSingleton.MediaExsitCount;
            int mediaIgnoreCount = resultSingleton.MediaIgnoreCount;
            // Skipped counts items that already existed, were ignored or failed, so failures
            // appear in both FailCount and SkippedCount; for example, 3 existing, 1 ignored and 2
            // failed give 6.
            int skippedCount = mediaExsitCount + mediaIgnoreCount + mediaFaildCount;
            int playlistSuccessCount = resultSingleton.PlaylistSuccessCount;
            int playlistFaildCount = resultSingleton.PlaylistFaildCount;
            int playlistExsitCount = resultSingleton.PlaylistExsitCount;
            int playlistIgnoreCount = resultSingleton.PlaylistIgnoreCount;
            ResultDetailViewModel resultDetailViewModel = null;            
            bool isPlaylistComlpete = false;           
            // Any playlist result switches to the two-list detail model and to the playlist
            // layouts below.
            if (resultSingleton.PlaylistResultInfoList.Count > 0)
            {
                isPlaylistComlpete = true;
                resultDetailViewModel = new ResultDetailViewModel(resultSingleton.ResultInfoList, resultSingleton.PlaylistResultInfoList);
            }
            else
            {
                resultDetailViewModel = new ResultDetailViewModel(resultSingleton.ResultInfoList);
            }
            // Only counts above one take the plural resource, so 0 and 1 both use the singular
            // word; for example, 0 gives "0" followed by Message_Result_Item.
            resultDetailViewModel.SuccessCount = mediaSuccessCount > 1 ? mediaSuccessCount + LanguageResManager.GetResourceValue("Message_Result_Items") : mediaSuccessCount + LanguageResManager.GetResourceValue("Message_Result_Item");
            resultDetailViewModel.MessageContent = mediaSuccessCount > 1 ? LanguageResManager.GetResourceValue("Message_Result_Havebeen") : LanguageResManager.GetResourceValue("Message_Result_Hasbeen");
            resultDetailViewModel.FailCount = mediaFaildCount.ToString();
            resultDetailViewModel.SkippedCount = skippedCount.ToString();
            resultDetailViewModel.ProductName = RegisterInfo.SoftwareInfo.getInstence().ProductName;            
            int playlistCount = resultSingleton.PlaylistResultInfoList.Count;
            // The playlist count follows the same rule: more than one result takes the plural
            // resource, and 0 or 1 takes the singular.
            resultDetailViewModel.PlaylistCount = playlistCount > 1 ? playlistCount + LanguageResManager.GetResourceValue("Message_Result_Playlists") : playlistCount + LanguageResManager.GetResourceValue("Message_Result_Playlist");

            // A new instance always starts with a null collection, so it is created here.
            if (TransCountCollection == null)
            {
                TransCountCollection = new ObservableCollection<ResultDetailViewModel>();
            }
            if (isPlaylistComlpete)
            {
                // The all-success layout needs at least one success and nothing skipped; 0
                // successes with 0 skipped still falls to the mixed layout.
                if (mediaSuccessCount != 0 && skippedCount == 0)
                {
                    TempName = "TransAllSuccessOrPlayListTemp";
                }
                else
                {
                    TempName = "TransSuccessOrSkipAndPlaylistTemp";
                }
            }
            else
            {
                if (mediaSuccessCount != 0 && skippedCount == 0)
                {
                    TempName = "TransAllSuccessTemp";

                }
                else
                {
                    TempName = "TransSuccessOrSkipTemp";
                }
            }
            TransCountCollection.Add(resultDetailViewModel);
        }


        /// <summary>
        /// Fills one detail model with per-type success and skip strings for media, books,
        /// ringtones and apps; when multi is false, nothing is set, so TransCountCollection stays
        /// null and TempName is unset.
        /// </summary>
        public ResultViewModel(bool multi)
        {
            if (multi)
            {
                SetCnetVisibility();
                LikefackbookTips();
                MultipleTransResultSingleton result = MultipleTransResultSingleton.getInstence();
                Dictionary<MultipleTransType, ResultRecord> dic = result.ResultDic;
                ResultDetailViewModel model = new ResultDetailViewModel();
                // Each type block runs only if its key exists, so the model's fields for absent
                // types keep their defaults.
                if ((dic != null) && (dic.Count() > 0))
                {
                    if (dic.ContainsKey(MultipleTransType.Media))
                    {
                        int mediaSuccessCount = dic[MultipleTransType.Media].MediaSuccessCount;
                        int mediaFaildCount = dic[MultipleTransType.Media].MediaFaildCount;
                        int mediaExsitCount = dic[MultipleTransType.Media].MediaExsitCount;
                        int mediaIgnoreCount = dic[MultipleTransType.Media].MediaIgnoreCount;
                        // As in the single-type case, failed items are added into the skip count.
                        int mediaSkipCount = mediaExsitCount + mediaIgnoreCount + mediaFaildCount ;
                        // Passes this type's result entity list to the model under the Media key;
                        // the other blocks do the same for their own keys.
                        model.SetAllTypeList(MultipleTransType.Media, dic[MultipleTransType.Media].Resultentity);
                        model.MediaSkipCount = mediaSkipCount.ToString();
                        model.MediaSuccessCount = mediaSuccessCount.ToString();
                       
                    }

                    if (dic.ContainsKey(MultipleTransType.EBooks))
                    {
                        int iBooksSourceSuccessCount = dic[MultipleTransType.EBooks].MediaSuccessCount;
                        int iBooksSourceFaildCount = dic[MultipleTransType.EBooks].MediaFaildCount;
                        int iBooksSourceExsitCount = dic[MultipleTransType.EBooks].MediaExsitCount;
                        int iBooksSourceIgnoreCount = dic[MultipleTransType.EBooks].MediaIgnoreCount;
                        int ibookskippedCount = iBooksSourceExsitCount + iBooksSourceIgnoreCount + iBooksSourceFaildCount;
                        model.SetAllTypeList(MultipleTransType.EBooks, dic[MultipleTransType.EBooks].Resultentity);
                        model.IbookSuccessCount = iBooksSourceSuccessCount.ToString();
                        model.IbookSkipCount = ibookskippedCount.ToString();
                     
                    }

                    if (dic.ContainsKey(MultipleTransType.Ringtone))
                    {
                        int ringToneSuccessCount = dic[MultipleTransType.Ringtone].MediaSuccessCount;
                        int ringToneFaildCount = dic[MultipleTransType.Ringtone].MediaFaildCount;
                        int ringToneExsitCount = dic[MultipleTransType.Ringtone].MediaExsitCount;
                        int ringToneIgnoreCount = dic[MultipleTransType.Ringtone].MediaIgnoreCount;
                        int ringToneSkiaped = ringToneExsitCount + ringToneIgnoreCount + ringToneFaildCount;
                        model.SetAllTypeList(MultipleTransType.Ringtone, dic[MultipleTransType.Ringtone].Resultentity);
                        model.RingToneSuccessCount = ringToneSuccessCount.ToString();
                        model.RingToneSkipCount = ringToneSkiaped.ToString();
                       
                    }

                    if (dic.ContainsKey(MultipleTransType.App))
                    {
                        int appSuccessCount = dic[MultipleTransType.App].MediaSuccessCount;
                        int appFaildCount = dic[MultipleTransType.App].MediaFaildCount;
                        int appEsixtCount = dic[MultipleTransType.App].MediaExsitCount;
                        int appIgnoreCount = dic[MultipleTransType.App].MediaIgnoreCount;
                        int appSkipCount = appEsixtCount + appIgnoreCount + appFaildCount;
                        model.SetAllTypeList(MultipleTransType.App, dic[MultipleTransType.App].Resultentity);
                        model.APPSuccessCount = appSuccessCount.ToString();
                        model.AppSkipCount = appSkipCount.ToString();
                        
                    }                    
                }

                if (this.TransCountCollection == null)
                {
                    TransCountCollection = new ObservableCollection<ResultDetailViewModel>();
                }
                // The layout depends on how many types are present and which ones, and each
                // combination of the four types has its own name.
                if (dic != null && dic.Count() > 0)
                {
                    // If the single key is none of the four handled types, TempName is left unset.
                    if (dic.Count == 1)
                    {
                        if (dic.ContainsKey(MultipleTransType.Media))
                        {
                            TempName = "OnlyMediaTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Ringtone))
                        {
                            TempName = "OnlyRingToneTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.EBooks))
                        {
                            TempName = "OnlyiBooksTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "OnlyAppTemp";
                        }
                       
                    }
                    else if (dic.Count == 2)
                    {
                        if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.Ringtone))
                        {
                            TempName = "MediaRingtoneTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.EBooks))
                        {
                            TempName = "MediaIbookTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "MediaAppTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Ringtone) && dic.ContainsKey(MultipleTransType.EBooks))
                        {
                            TempName = "RingtoneibookTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Ringtone) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "RingtoneAppTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.EBooks) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "iBookAppTemp";
                        }
                    }
                    else if (dic.Count == 3)
                    {
                        if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.Ringtone) && dic.ContainsKey(MultipleTransType.EBooks))
                        {
                            TempName = "MediaRingtoneibookTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.Ringtone) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "MediaRingtoneAppTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Media) && dic.ContainsKey(MultipleTransType.EBooks) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "MediaiBookAppTemp";
                        }
                        else if (dic.ContainsKey(MultipleTransType.Ringtone) && dic.ContainsKey(MultipleTransType.EBooks) && dic.ContainsKey(MultipleTransType.App))
                        {
                            TempName = "RingtoneiBookAppTemp";
                        }
                    }
                    else
                    {
                        TempName = "MediaRingtoneiBookAppTemp";
                    }
                }
                else
                {
                    TempName = "NoItemTemp";
                }
                TransCountCollection.Add(model);
            }
        }

        /// <summary>
        /// Collapses the banner only when the app name, the UI culture and the cooperation flag all
        /// match; otherwise the visibility keeps its current value.
        /// </summary>
        private void SetCnetVisibility()
        {

            if (RegisterInfo.SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString() == "AnyTrans" && LanguageResManager.Culture=="ja-JP" && LanguageResManager.IsJapanCooperation == true)
            {
                CnetVisibility = Visibility.Collapsed;
            }
        }

    }
}
