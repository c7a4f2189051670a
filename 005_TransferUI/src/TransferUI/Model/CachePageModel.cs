/*
 * Caches one DataBaseViewModel per page key so that a page's view model can be fetched again
 * later. GetPageViewModel also records the requested key as PageKeyName, SetPageViewModel adds or
 * overwrites an entry, and CleanCachePageDict empties the cache; PageNum and SerialNo are only
 * stored here.
 */
using System;
using System.Collections.Generic;
using TransferUI.ViewModel.ControlViewModel;
using ToolsHelper.SysLog;

namespace TransferUI.Model
{
    public class CachePageModel
    {
        private int _pageNum;

        public int PageNum
        {
            get { return _pageNum; }
            set { _pageNum = value; }
        }

        private string _serialNo = "";

        public string SerialNo
        {
            get { return _serialNo; }
            set { _serialNo = value; }
        }

        private Dictionary<string, DataBaseViewModel> _pageVMDict = new Dictionary<string, DataBaseViewModel>();

        public Dictionary<string, DataBaseViewModel> PageVMDict
        {
            get { return _pageVMDict; }
            set { _pageVMDict = value; }
        }

        private string _pageKeyName = "";

        public string PageKeyName
        {
            get { return _pageKeyName; }
            set { _pageKeyName = value; }
        }

        /// <summary>
        /// The key is recorded even when nothing is cached for it; a miss returns null, and a null
        /// key makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public DataBaseViewModel GetPageViewModel(string keyName)
        {
            PageKeyName = keyName;
            DataBaseViewModel viewModel = null;
            if (PageVMDict.ContainsKey(keyName))
            {
                viewModel = PageVMDict[keyName];
            }
            return viewModel;
        }

        /// <summary>
        /// Setting an existing key replaces its view model; a null key throws inside the try and is
        /// only logged, leaving the cache unchanged.
        /// </summary>
        public void SetPageViewModel(string keyName, DataBaseViewModel viewModel)
        {
            try
            {
                if (!PageVMDict.ContainsKey(keyName))
                {
                    PageVMDict.Add(keyName, viewModel);
                }
                else
                {
                    PageVMDict[keyName] = viewModel;
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Set Page ViewModel Exception." + ex.Message);
            }
        }

        public void CleanCachePageDict()
        {
            if (PageVMDict.Count > 0)
            {
                PageVMDict.Clear();
            }
        }
    }
}
