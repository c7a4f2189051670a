/*
 * Builds the list of selectable interface languages and applies the one the user picks. The
 * constructor reads the saved culture, resolves the language folder and starts a background
 * thread. That thread scans each subfolder for a .png flag and a .xaml resource and adds a
 * LanguageDetailViewModel to NationList through the dispatcher for each complete pair. If nothing
 * is found, it adds a built-in en-US entry instead. It then marks the entry matching the saved
 * culture, or en-us, as selected. Later, UpdateSoftWareLang pushes the selected entry into
 * LanguageResManager and asks the main window view model to refresh the text of its controls.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Threading;
using TransferUI.View.Windows;
using TransferUI.Utilities;
using ToolsHelper;
using RegisterInfo = ToolsHelper.RegisterInfo;
using System.Drawing;


namespace TransferUI.ViewModel.WindowViewModel
{
    public class LanguageSetViewModel : ViewModelBase
    {
        private LanguageSetWindow _langWindow;
        /// <summary>
        /// Set from the saved settings at construction. It is matched against LanguageName,
        /// ignoring case, when the initial selection is chosen.
        /// </summary>
        private string _currCultrue = "";
        public string CurrCultrue
        {
            get { return _currCultrue; }
            set
            {
                _currCultrue = value;
            }
        }
        private ObservableCollection<LanguageDetailViewModel> _nationList = new ObservableCollection<LanguageDetailViewModel>();
        public ObservableCollection<LanguageDetailViewModel> NationList
        {
            get { return _nationList; }
            set 
            { 
                _nationList = value;
                OnPropertyChanged("NationList");
            }
        }

        public LanguageSetViewModel(LanguageSetWindow languageWindow)
        {
            _langWindow = languageWindow;

            CurrCultrue = TransferUI.Properties.Settings.Default.Culture;
            // If LanguageResManager has no path and the startup path is empty, this stays "".
            // GetLanguageInfos then finds no directory and falls back to the built-in entry.
            string LocalLangPath = "";
            if (string.IsNullOrEmpty(LanguageResManager.LocalLangPath))
            {
                string startPath = ToolsHelperView.GetStartupPath();
                if (!string.IsNullOrEmpty(startPath))
                {
                    LocalLangPath = Path.Combine(startPath,"Language");
                }
            }
            else
            {
                LocalLangPath = LanguageResManager.LocalLangPath;
            }
            GetLanguageInfos(LocalLangPath);
        }

        private void GetLanguageInfos(string DirectoryPath)
        {
            // The disk scan runs on a new thread. Each Clear and Add on NationList is marshalled
            // through Application.Current.Dispatcher, because a bound ObservableCollection must be
            // changed on the UI thread.
            Thread thread = new Thread(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() => 
                {
                    // Clearing first means the scan replaces any existing entries instead of
                    // appending to them.
                    NationList.Clear();
                }));
               
                if (!string.IsNullOrEmpty(DirectoryPath) && Directory.Exists(DirectoryPath))
                {
                    // Lower-case culture names that are allowed when IsFreeProgram() returns true.
                    // Xaml files for any other language are skipped in that mode.
                    List<string> supportLangList = new List<string>() { "en-us", "fr-fr", "ja-jp", "de-de" };
                    string[] directories = Directory.GetDirectories(DirectoryPath);
                    if (directories != null && directories.Count() > 0)
                    {
                        foreach (var item in directories)
                        {
                            // Each immediate subfolder is one candidate language. Only files
                            // directly inside it are examined; nested folders are not.
                            string[] files = Directory.GetFiles(item);
                            if (files != null && files.Count() > 0)
                            {
                                string pngPath = "";
                                string xamlPath = "";
                                string languageName = "";

                                // Example: a folder holding flag.png and fr-FR.xaml gives pngPath
                                // = the png, languageName = "fr-FR" and xamlPath = the xaml. If a
                                // folder holds several png or accepted xaml files, the last one
                                // listed wins.
                                foreach (var file in files)
                                {
                                    if (file.EndsWith(".png"))
                                    {
                                        pngPath = file;
                                    }
                                    else
                                    {
                                        if (file.EndsWith(".xaml"))
                                        {
                                            FileInfo fileinfo = new FileInfo(file);
                                            string xamlName = fileinfo.Name;
                                            if (!string.IsNullOrEmpty(xamlName))
                                            {
                                                // The name is split on dots and the first part is
                                                // kept. For example, "de-DE.xaml" and
                                                // "de-DE.Resource.xaml" both give "de-DE".
                                                string[] array = xamlName.Split('.');
                                                if (array != null && array.Count() > 0)
                                                {
                                                    languageName = array[0];
                                                }

                                                if (string.IsNullOrEmpty(languageName))
                                                {
                                                    // A name that begins with a dot, such as ".xaml",
                                                    // gives an empty first part, so the file is ignored.
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (RegisterInfo.SoftwareInfo.IsFreeProgram())
                                                    { 
                                                        // Only languageName is lowercased, because the list
                                                        // entries are already lower-case. For example,
                                                        // "ja-JP" matches "ja-jp".
                                                        string validate = supportLangList.Find(m=>m==languageName.ToLower()); 
                                                        if(string.IsNullOrEmpty(validate))
                                                        {
                                                            continue;
                                                        } 
                                                    }
                                                }
                                            }

                                            xamlPath = file;
                                        }
                                    }

                                }

                                // A folder adds an entry only when it yields both a flag image and
                                // an accepted xaml file. The folder's own name becomes
                                // CountryName.
                                if (!string.IsNullOrEmpty(pngPath) && !string.IsNullOrEmpty(xamlPath))
                                {
                                    // Dispatcher.Invoke waits for the UI thread to finish. The
                                    // entry is therefore built from this iteration's values before
                                    // the scan moves on.
                                    Application.Current.Dispatcher.Invoke(new Action(() => 
                                    {
                                        LanguageDetailViewModel langDetailViewModel = new LanguageDetailViewModel(languageName, pngPath, xamlPath);
                                        DirectoryInfo directoryInfo = new DirectoryInfo(item);
                                        langDetailViewModel.CountryName = directoryInfo.Name;
                                        NationList.Add(langDetailViewModel);                      
                                    }));
     
                                }
                            }
                        }
                    }
                } 

                // Fallback: if the folder is missing, has no subfolders or no complete pair, one
                // en-US entry with packaged resource paths is added. The list then always holds at
                // least one entry.
                if (NationList.Count == 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() => 
                    {
                        string defaultLang = "en-US";
                        string flagImg = "/Resources/Image/LanguageSet/language_english.png";
                        string resourceXaml = "/Resources/Langs/Resource.xaml";
                        NationList.Add(new LanguageDetailViewModel(defaultLang, flagImg, resourceXaml)); 
                    }));
                }
                // Runs on the background thread after all the waiting Invoke calls have returned,
                // so it sees the finished list.
                SetCurrentLanguage(); 
            });
            thread.Start();
        }

        private void SetCurrentLanguage()
        {
            if (NationList != null && NationList.Count > 0)
            {
                // An empty saved culture becomes "en-US" and is stored back into CurrCultrue.
                if (string.IsNullOrEmpty(CurrCultrue))
                {
                    CurrCultrue = "en-US";
                }
                // The match ignores case, so a saved "fr-FR" selects an entry named "fr-fr". The
                // first entry that is already selected is deselected before the new one is marked.
                var languageItems = NationList.Where(n => n.LanguageName.ToLower() == CurrCultrue.ToLower());
                if (languageItems != null && languageItems.Count() > 0)
                {
                    var languageItem = languageItems.First();
                    if (languageItem != null)
                    {
                        var langItems = NationList.Where(n => n.IsSelected);
                        if (langItems != null && langItems.Count() > 0)
                        {
                            langItems.First().IsSelected = false;
                        }

                        languageItem.IsSelected = true;
                    }
                }
                else
                {
                    //默认
                    SetDefaultLang("en-us");
                }
            }
        }

        /// <summary>
        /// Selects the entry whose name matches langName, ignoring case. If no entry matches,
        /// nothing changes. For example, when the list holds only the fallback "en-US" entry,
        /// "en-us" selects it.
        /// </summary>
        private void SetDefaultLang(string langName)
        {
            var items = NationList.Where(n => n.LanguageName.ToLower() == langName.ToLower());
            if (items != null && items.Count() > 0)
            {
                var item = items.First();
                if (item != null)
                {
                    var selectItems = NationList.Where(n => n.IsSelected);
                    if (selectItems != null && selectItems.Count() > 0)
                    {
                        selectItems.First().IsSelected = false;
                    }
                }

                item.IsSelected = true; 
            } 
        }
        
        /// <summary>
        /// Applies the selected language only when its name differs from
        /// LanguageResManager.GetCultureValues(). In that case it sets ResourcePath before calling
        /// SetCurrCulture, and b records that a change was made so that only then is the main
        /// window refreshed.
        /// </summary>
        public void UpdateSoftWareLang()
        {
            bool b = false;
            if (NationList != null && NationList.Count > 0)
            {
                var items = NationList.Where(n => n.IsSelected);
                if (items != null && items.Count() > 0)
                {
                    var item = items.First();
                    if (item != null && !string.IsNullOrEmpty(item.LanguageName))
                    {
                        string currLang = LanguageResManager.GetCultureValues();
                        // This comparison is case-sensitive, so a selected "en-us" against a
                        // current "en-US" counts as a change and is applied again.
                        if (item.LanguageName != currLang)
                        {
                            LanguageResManager.ResourcePath = item.ResourcePath;
                            LanguageResManager.SetCurrCulture(item.LanguageName);
                            b = true;
                        } 
                    }
                }
            }
           
            if (b)
            {
                // The main window view model is reached through the MainViewManager instance. If
                // that view model is null, the resource change still stands, but no control
                // refresh is requested.
                MainViewManager mvm = MainViewManager.getInstence();
                MainWindowViewModel mainWindowViewModel = mvm.MainWindowVM;
                if (mainWindowViewModel != null)
                {
                    mainWindowViewModel.UpdateControlLanguage();
                }
            }
        }
        
    }


    /// <summary>
    /// One selectable language. LanguageName is the culture name taken from the xaml file name.
    /// FlagImgSource and ResourcePath are either scanned file paths or the fallback's resource
    /// paths. CountryName is the name of the folder the entry came from.
    /// </summary>
    public class LanguageDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// 国家名称
        /// </summary>
        private string _countryName = "";
        /// <summary>
        /// 输出语言
        /// </summary>
        private string _languageName = "";
        private string _flagImgSource;
        private bool _isSelected;

        /// <summary>
        /// StationName becomes LanguageName. CountryName is not set here and stays empty unless
        /// assigned, as happens with the built-in fallback entry.
        /// </summary>
        public LanguageDetailViewModel(string StationName, string FlagPath, string ResourcePath)
        {
            LanguageName = StationName;
            FlagImgSource = FlagPath;
            this.ResourcePath = ResourcePath;
        }

        public string CountryName
        {
            get { return _countryName; }
            set
            {
                _countryName = value;

                OnPropertyChanged("CountryName");
            }
        }

        public string LanguageName
        {
            get { return _languageName; }
            set
            {
                _languageName = value;
                OnPropertyChanged("LanguageName");
            }
        }


        public string FlagImgSource
        {
            get { return _flagImgSource; }
            set 
            { 
                _flagImgSource = value;  
                OnPropertyChanged("FlagImgSource");
            }
        }
        
        /// <summary>
        /// Set only through the constructor. UpdateSoftWareLang hands this value to
        /// LanguageResManager when the language is applied.
        /// </summary>
        public string ResourcePath { get; private set; }
        /// <summary>
        /// Raises a notification so that a bound list can show which entry is chosen.
        /// SetCurrentLanguage and SetDefaultLang deselect the first entry that is already selected
        /// before setting a new one.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }
}
