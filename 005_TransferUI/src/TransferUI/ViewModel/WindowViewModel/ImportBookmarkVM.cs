/*
 * Gathers browser bookmarks (the Internet Explorer Favorites folder, Chrome's Bookmarks JSON file
 * and a copy of Firefox's places.sqlite) and user-entered items into one flat list of Bookmark
 * objects for a WPF import window. The constructor locates each browser's source once, stores the
 * paths in fields, and collapses the option for any browser whose source is missing.
 * ImportBookmark picks one browser from the selection flags, creates a new folder root, walks that
 * browser's tree depth-first and replaces AllInsertedBookmark with the result, while
 * InsertCustomerBookmark appends the user's list entries to it. Tree shape is kept by giving each
 * item a key from Bookmark.GetBookmarkKey and a one-entry ParentKeys list holding its parent's
 * key, and every builder adds a parent before its children.
 */
using CalrivioPodLib.Parsers.Information.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using TransferUI.Model;
using TransferUI.Utilities;
using TransferUI.Utilities.Bookmark;
using TransferUI.ViewModel.ControlViewModel;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel.WindowViewModel
{
    public class ImportBookmarkVM : ViewModelBase
    {
        #region  Members

        /// <summary>
        /// Result list that the import methods fill; ImportBookmark replaces it wholesale and
        /// InsertCustomerBookmark appends to it, so a caller holding the old reference does not see
        /// a later import.
        /// </summary>
        private List<CalrivioPodLib.Parsers.Information.Model.Bookmark> _allInsertedBookmark = new List<CalrivioPodLib.Parsers.Information.Model.Bookmark>();

        		
		/// <summary>
		/// The setter only stores the list and raises no property-change notification, unlike the
		/// other properties of this view model.
		/// </summary>
		public List<CalrivioPodLib.Parsers.Information.Model.Bookmark> AllInsertedBookmark 
		{
			get { return _allInsertedBookmark; }
            set { _allInsertedBookmark = value; }
		}

        //document path
        private string _ieFavoriteFolder = "";

        /// <summary>
        /// Full path of Chrome's Bookmarks file, or null when the constructor could not find it;
        /// ReadChromBookmarkJason receives this value.
        /// </summary>
        private string _chromeBookmarkFolder = "";

        /// <summary>
        /// Path of places.sqlite inside the chosen Firefox profile, or empty when no matching
        /// profile was found; it serves as the copy source and as the visibility test.
        /// </summary>
        private string _firefoxDBpath = "";

        /// <summary>
        /// Path of the copy of places.sqlite under the application's Temp folder. The database
        /// reader opens this copy, and CreateFirefoxBookmarks retries the copy only while this
        /// field is empty.
        /// </summary>
        private string _firefoxDBAnyTransTempPath = "";

        #endregion Members

        #region Constructor
        /// <summary>
        /// Resolves the three sources once per instance, so later changes on disk are noticed only
        /// by a new instance. Each browser option starts Visible and is collapsed here only when
        /// its source is missing.
        /// </summary>
        public ImportBookmarkVM()
        {
            // Environment.GetFolderPath returns an empty string when the Favorites folder does not
            // exist, which is the case caught here.
            _ieFavoriteFolder = GetIEFavoritePath();
            if (string.IsNullOrEmpty(_ieFavoriteFolder))
            {
                IsIEVisiable = Visibility.Collapsed;
            }
            _chromeBookmarkFolder = GetChromeBookmarkPath();

            if (string.IsNullOrEmpty(_chromeBookmarkFolder))
            {
                IsGoogleVisiable = Visibility.Collapsed;
            }
            // GetFirefoxDbPath also copies the database to the temp folder as a side effect, so
            // _firefoxDBAnyTransTempPath may already be set when it returns.
            _firefoxDBpath = GetFirefoxDbPath();
            if (string.IsNullOrEmpty(_firefoxDBpath))
            {
                IsFireFoxVisiable = Visibility.Collapsed;
            }
        }

        #region Bookmark  Info Process Methods


        /// <summary>
        /// Builds the Chrome Bookmarks path from the roaming application-data folder by swapping
        /// Roaming for Local, then returns null unless both the Google folder and the file exist.
        /// For example, ...\AppData\Roaming becomes ...\AppData\Local\Google\Chrome\User
        /// Data\Default\Bookmarks; only the Default profile is looked at.
        /// </summary>
        private string GetChromeBookmarkPath()
        {
            string strRet = "";
            try
            {
                strRet = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // String.Replace swaps every occurrence of Roaming anywhere in the path, not just
                // the last folder name.
                strRet = strRet.Replace("Roaming", "Local");
                strRet = Path.Combine(strRet,"Google");
            }
            catch
            {
                strRet = "";
            }
            // An exception above leaves an empty string, which maps to null here just like the
            // missing-folder and missing-file cases.
            if (string.IsNullOrEmpty(strRet))
            {
                return null;
            }
            if (!Directory.Exists(strRet))
            {
                return null;
            }
            strRet = Path.Combine(strRet, @"Chrome\User Data\Default\Bookmarks");
            if (!File.Exists(strRet))
            {
                return null;
            }
            return strRet;
        }
        private string GetIEFavoritePath()
        {
            return System.Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
        }
        /// <summary>
        /// Looks in the roaming Mozilla\Firefox\Profiles folder and considers only the first
        /// subdirectory returned, and only when its path ends with .default; any other layout
        /// yields an empty result. When a database path is found, it also copies the file into the
        /// application's Temp folder and records the copy. It returns the original database path,
        /// not the copy.
        /// </summary>
        private string GetFirefoxDbPath()
        {
            string strRet = "";
            string strPlacesDb = "";

            strRet = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            strRet = Path.Combine(strRet, @"Mozilla\Firefox\Profiles");
            if (Directory.Exists(strRet))
            {
                string[] dir = Directory.GetDirectories(strRet);
                if ((dir != null) && (dir.Length > 0) && dir[0].EndsWith(".default"))
                {
                    // dir[0] is already a full path, so Path.Combine returns it unchanged because
                    // a rooted second argument discards the first.
                    strRet = Path.Combine(strRet, dir[0]);
                    strPlacesDb = Path.Combine(strRet, "places.sqlite");
                }
            }
            if (!string.IsNullOrEmpty(strPlacesDb))
            {
                // Temp folder under the application's data path, created when missing;
                // CreateFirefoxBookmarks copies to the same location.
                string picFolder = Path.Combine(CommonTools.GetAPPDATAPath(), "Temp");
                if (!Directory.Exists(picFolder))
                {
                    Directory.CreateDirectory(picFolder);
                }
                string strPlacesDbTemp = Path.Combine(picFolder, "places.sqlite");
                try
                {
                    // The old copy is deleted first because File.Copy without the overwrite flag
                    // throws when the target already exists.
                    if (File.Exists(strPlacesDbTemp))
                    {
                        File.Delete(strPlacesDbTemp);
                    }
                    File.Copy(strPlacesDb, strPlacesDbTemp);
                }
                catch (IOException)
                {
                    // A locked or unreadable source is only logged here; the temp path below is
                    // then recorded only if a file still sits at the copy location.
                    LogMessager.WriteInfo("copy firefox places.sqlite to app temp error");
                }

                if (File.Exists(strPlacesDbTemp))
                {
                    _firefoxDBAnyTransTempPath = strPlacesDbTemp;
                }
            }

            // The return value, empty when no profile matched, decides the Firefox visibility in
            // the constructor.
            return strPlacesDb;
        }
        #endregion

        #endregion
        #region  Properties

        private ICommand _importBookmarkCommand;

        /// <summary>
        /// Each read of the getter creates a new RelayCommand that runs ImportBookmark and ignores
        /// its parameter.
        /// </summary>
        public ICommand ImportBookmarkCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    ImportBookmark();
                });
            }
            set
            {
                _importBookmarkCommand = value;
            }
        }

        private ICommand _insertCustomerBookmarkCommand;

        /// <summary>
        /// Same pattern as ImportBookmarkCommand: each read returns a new RelayCommand that invokes
        /// InsertCustomerBookmark.
        /// </summary>
        public ICommand InsertCustomerBookmarkCommand
        {
            get 
            { 
                return new RelayCommand((param) =>
                {
                    InsertCustomerBookmark();
                });
            }
            set 
            { 
                _insertCustomerBookmarkCommand = value; 
            }
        }

        #region   bookmark in the late list

        /// <summary>
        /// Entries the user added to the list by hand; InsertCustomerBookmark turns the Name and
        /// Url of each one into a bookmark.
        /// </summary>
        private ObservableCollection<BookmarkItemViewModel> _addedBookmarkItemVMs = new ObservableCollection<BookmarkItemViewModel>();

        public ObservableCollection<BookmarkItemViewModel> AddedBookmarkItemVMs
        {
            get { return _addedBookmarkItemVMs; }
            set 
            { 
                _addedBookmarkItemVMs = value;
                OnPropertyChanged("AddedBookmarkItemVMs");
            }
        }

        #endregion

        #region   user input bookmark item name url string

        private string _bookmarkItemName;

        public string BookmarkItemName
        {
            get { return _bookmarkItemName; }
            set
            {
                _bookmarkItemName = value;
                OnPropertyChanged("BookmarkItemName");
            }
        }

        private string _bookmarkItmeUrl;

        public string BookmarkItmeUrl
        {
            get { return _bookmarkItmeUrl; }
            set
            {
                _bookmarkItmeUrl = value;
                OnPropertyChanged("BookmarkItmeUrl");
            }
        }
        #endregion

        #region is import bookmark from browser
        private bool _isImportFromBrowser = true;

        public bool IsImportFromBrowser
        {
            get { return _isImportFromBrowser; }
            set 
            { 
                _isImportFromBrowser = value;
                OnPropertyChanged("IsImportFromBrowser");
                
            }
        }

        private bool _isImportByUser = false;

        public bool IsImportByUser
        {
            get { return _isImportByUser; }
            set 
            { 
                _isImportByUser = value;
                OnPropertyChanged("IsImportByUser");
            }
        }
        #endregion

        #region  three browser visiable

        private bool _isIESelected = true;

        /// <summary>
        /// ImportBookmark tests IsIESelected before IsFireFoxSelected and IsGoogleSelected, so when
        /// more than one flag is true the first in that order wins; IE starts selected.
        /// </summary>
        public bool IsIESelected
        {
            get { return _isIESelected; }
            set 
            { 
                _isIESelected = value;
                OnPropertyChanged("IsIESelected");
            }
        }

        private bool _isGoogleSelected = false;

        public bool IsGoogleSelected
        {
            get { return _isGoogleSelected; }
            set 
            { 
                _isGoogleSelected = value;
                OnPropertyChanged("IsGoogleSelected");
            }
        }

        private bool _isFireFoxSelected = false;

        public bool IsFireFoxSelected
        {
            get { return _isFireFoxSelected; }
            set 
            { 
                _isFireFoxSelected = value;
                OnPropertyChanged("IsFireFoxSelected");
            }
        }

        private bool _isCustomerSelected = false;

        public bool IsCustomerSelected
        {
            get { return _isCustomerSelected; }
            set 
            { 
                _isCustomerSelected = value;
                OnPropertyChanged("IsCustomerSelected");
            }
        }
        #endregion

        #region view message box display content
        private string _addBookmarkType;

        public string AddBookmarkType
        {
            get { return _addBookmarkType; }
            set 
            { 
                _addBookmarkType = value;
                OnPropertyChanged("AddBookmarkType");                
            }
        }

        /// <summary>
        /// The three browser visibilities start Visible and are changed only by the constructor,
        /// which collapses them when a source is missing.
        /// </summary>
        private Visibility _isIEVisiable = Visibility.Visible;

        public Visibility IsIEVisiable
        {
            get { return _isIEVisiable; }
            set 
            { 
                _isIEVisiable = value;
                OnPropertyChanged("IsIEVisiable");
            }
        }

        private Visibility _isGoogleVisiable = Visibility.Visible;

        public Visibility IsGoogleVisiable
        {
            get { return _isGoogleVisiable; }
            set 
            { 
                _isGoogleVisiable = value;
                OnPropertyChanged("IsGoogleVisiable");
            }
        }

        private Visibility _isFireFoxVisiable = Visibility.Visible;

        public Visibility IsFireFoxVisiable
        {
            get { return _isFireFoxVisiable; }
            set 
            { 
                _isFireFoxVisiable = value;
                OnPropertyChanged("IsFireFoxVisiable");
            }
        }

        private Visibility _deleteItemVisiable = Visibility.Collapsed;

        public Visibility DeleteItemVisiable
        {
            get { return _deleteItemVisiable; }
            set 
            { 
                _deleteItemVisiable = value;
                OnPropertyChanged("DeleteItemVisiable");
            }
        }
        #endregion 
        #endregion

        #region  Methods

        #region For Insert Bookmark

        /// <summary>
        /// Appends one non-folder bookmark per list entry to AllInsertedBookmark without clearing
        /// it and without ParentKeys, so the entries sit at top level beside any imported root. If
        /// this runs before ImportBookmark, a successful import replaces the list and drops these
        /// entries; an empty list adds nothing.
        /// </summary>
        public void InsertCustomerBookmark()
        {
            //插入用户自己添加到列表中的bookmark item
            if (AddedBookmarkItemVMs.Count > 0)
            {
                Bookmark tmp ;
                foreach (BookmarkItemViewModel info in AddedBookmarkItemVMs)
                {
                    tmp = new Bookmark();
                    tmp.Key = Bookmark.GetBookmarkKey();
                    tmp.Name = info.Name;
                    tmp.Url = info.Url;
                    tmp.IsFolder = false;
                    AllInsertedBookmark.Add(tmp);
                }
            }
            return;
        }
       
        /// <summary>
        /// Creates a new folder root named after the chosen browser plus a localized label,
        /// collects that browser's tree under it and assigns the result to AllInsertedBookmark. The
        /// list is replaced rather than merged, so a second import discards the first. When no
        /// browser flag is set, nothing changes.
        /// </summary>
        public void ImportBookmark()
        {
            //IE 浏览器
            if (IsIESelected)
            {
                Bookmark root = new Bookmark();
                root.Name = "IE " + LanguageResManager.GetResourceValue("MenuItem_id_21");
                root.IsFolder = true;
                root.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> insert = CreateIEBookmarks(root);
                if (insert != null)
                {
                    // The IE list always holds at least the root, so even an empty Favorites
                    // folder replaces the current list with just that root.
                    AllInsertedBookmark = insert;
                }
            }
                //火狐浏览器 
            else if (IsFireFoxSelected)
            {
                Bookmark root = new Bookmark();
                root.Name = "Firefox " + LanguageResManager.GetResourceValue("MenuItem_id_21");
                root.IsFolder = true;
                root.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> insert = null;
                insert = CreateFirefoxBookmarks(root);
                if (insert != null)
                {
                    // A null result (the temp copy failed) or a count of 1 (only the root, nothing
                    // read from the database) keeps the previous list.
                    if (insert.Count > 1)
                    {
                        AllInsertedBookmark = insert;
                    }
                }
            }
                //Chrome 浏览器
            else if (IsGoogleSelected)
            {

                Bookmark root = new Bookmark();
                root.Name = "Chrome " + LanguageResManager.GetResourceValue("MenuItem_id_21");
                root.IsFolder = true;
                root.Key = Bookmark.GetBookmarkKey();
                List<Bookmark> insert = CreateChromeBookmarks(root);
                if (insert != null)
                {
                    // A list with no entries (empty or unparsable JSON) or with only the root (no
                    // bookmark_bar, other or synced node) leaves AllInsertedBookmark unchanged.
                    if (insert.Count > 1)
                    {
                        AllInsertedBookmark = insert;
                    }
                }
            }
        }
        /// <summary>
        /// Reads the Bookmarks file, parses it as a one-element list of ChromeRootBookmark, and
        /// adds the root followed by the bookmark_bar, other and synced subtrees in that order. The
        /// root is added only after a successful parse, so a failed parse returns an empty list
        /// rather than null.
        /// </summary>
        private List<Bookmark> CreateChromeBookmarks(Bookmark chromeRoot)
        {
            // The reader wraps the file's top-level JSON object in brackets so the parser can take
            // it as a list.
            string jsonString = ReadChromBookmarkJason(_chromeBookmarkFolder);
            List<ChromeRootBookmark> rootBookmarks = null;
            List<Bookmark> insertedBookmarks = new List<Bookmark>(); ;
            if (!string.IsNullOrEmpty(jsonString))
            {
                try
                {
                    rootBookmarks = JsonSerializer.Parse<List<ChromeRootBookmark>>(jsonString);
                }
                catch
                {
                    rootBookmarks = null;
                }
                if ((rootBookmarks != null)&&(rootBookmarks.Count>0))
                {
                    insertedBookmarks.Add(chromeRoot);
                    // Only the first element is used; because of the bracket wrapping, it is the
                    // file's single top-level object.
                    rootsData temp = rootBookmarks[0].roots;

                    if (temp.bookmark_bar != null)
                    {

                        ChromeBookmark chromeRootItem = temp.bookmark_bar;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, chromeRootItem);
                    }
                    if (temp.other != null)
                    {
                        ChromeBookmark chromeRootItem = temp.other;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, chromeRootItem);
                    }
                    if (temp.synced != null)
                    {
                        ChromeBookmark chromeRootItem = temp.synced;
                        GetChromeBookmarks(insertedBookmarks, chromeRoot, chromeRootItem);
                    }
                }
            }
            return insertedBookmarks;
        }

        /// <summary>
        /// Turns one Chrome top-level node into a bookmark under the Chrome root and then adds its
        /// children beneath it. The node's URL is not copied; the entry carries only the node's
        /// name and folder flag.
        /// </summary>
        private void GetChromeBookmarks(List<Bookmark> insertedBookmarks, Bookmark chromeRoot, ChromeBookmark item)
        {
            Bookmark bookmark = new Bookmark();
            bookmark.Key = Bookmark.GetBookmarkKey();
            bookmark.Name = item.name;
            // Any type other than folder, such as url, produces a plain bookmark.
            bookmark.IsFolder = item.type=="folder"?true:false;
            List<string> parentKeys = new List<string>();
            parentKeys.Add(chromeRoot.Key);
            bookmark.ParentKeys = parentKeys;//当前的parentkey
            insertedBookmarks.Add(bookmark);
            RecusiveCreateBookmark(insertedBookmarks, bookmark, item.children);
        }
        /// <summary>
        /// Adds each child right after its parent in pre-order, giving it the passed bookmark as
        /// parent. A node's children are visited only when its type is folder, and a null or empty
        /// list ends the recursion.
        /// </summary>
        private void RecusiveCreateBookmark(List<Bookmark> insertedBookmarks, Bookmark bookmark, List<ChromeData> list)
        {
            if ((list != null) && (list.Count > 0))
            {
                Bookmark bookmarkItem;
                foreach (ChromeData item in list)
                {
                    bookmarkItem = new Bookmark();
                    bookmarkItem.Key = Bookmark.GetBookmarkKey();
                    bookmarkItem.Name = item.name;
                    bookmarkItem.IsFolder = item.type=="folder"?true:false;
                    bookmarkItem.Url = item.url;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(bookmark.Key);
                    bookmarkItem.ParentKeys = parentKeys;//当前的parentkey
                    
                    insertedBookmarks.Add(bookmarkItem);
                    if (bookmarkItem.IsFolder)
                    {
                        RecusiveCreateBookmark(insertedBookmarks, bookmarkItem, item.children);
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Reads the whole file as text and returns it wrapped in square brackets, e.g.
        /// {"roots":{...}} becomes [{"roots":{...}}]. The parameter has the same name as the field,
        /// and the caller passes that field.
        /// </summary>
        private string ReadChromBookmarkJason(string _chromeBookmarkFolder)
        {
            string ret = "";
            string strAllLines = "";
            using (StreamReader reader = new StreamReader(_chromeBookmarkFolder))
            {
                strAllLines = reader.ReadToEnd();
            }
            ret = "[" + strAllLines + "]";
            return ret;
        }
        /// <summary>
        /// Starts the list with the given root, makes sure a temp copy of places.sqlite exists, and
        /// reads the copy rather than the live database. Top-level entries become children of the
        /// root, and folders are expanded depth-first by RecusiveReadDbBookmark. Returns null only
        /// when the copy has to be made here and fails, after showing a message.
        /// </summary>
        private List<Bookmark> CreateFirefoxBookmarks(Bookmark fireFoxBookmarkRoot)
        {
            List<Bookmark> ret = new List<Bookmark>();
            ret.Add(fireFoxBookmarkRoot);
            #region  . method copy db file to temp folder for update

            // The copy is retried only when the constructor found the database but no copy was
            // recorded; when _firefoxDBpath is empty this block is skipped and the reader gets the
            // temp path as it stands.
            if ((!string.IsNullOrEmpty(_firefoxDBpath)) && (string.IsNullOrEmpty(_firefoxDBAnyTransTempPath)))
            {
                bool isSuccess = false;
                string picFolder = Path.Combine(CommonTools.GetAPPDATAPath(), "Temp");
                if (!Directory.Exists(picFolder))
                {
                    Directory.CreateDirectory(picFolder);
                }
                string strPlacesDbTemp = Path.Combine(picFolder, "places.sqlite");
                try
                {
                    if (File.Exists(strPlacesDbTemp))
                    {
                        File.Delete(strPlacesDbTemp);
                    }
                    File.Copy(_firefoxDBpath, strPlacesDbTemp);
                    if (File.Exists(strPlacesDbTemp))
                    {
                        _firefoxDBAnyTransTempPath = strPlacesDbTemp;
                        isSuccess = true;
                    }

                }
                catch (Exception ex)
                {
                    _firefoxDBAnyTransTempPath = "";
                    LogMessager.WriteInfo("copy firefox bookmark sqlite error:" + ex.Message.ToString());
                }
                if (!isSuccess)
                {
                    // The user sees a message, and the null result makes ImportBookmark keep its
                    // previous list.
                    ToolsHelperView.OpenConfirmWindow(LanguageResManager.GetResourceValue("Bookmark_id_15"), ButtonType.OkCancel);
                    return null;
                }
            }
            #endregion
            //从temp 目录下（从firefox 缓存中复制的文件）。
            FirefoxBookmarkDbReader reader = new FirefoxBookmarkDbReader(_firefoxDBAnyTransTempPath);
            // Entries from GetRootBookmarks go under the browser root; item.Key is the database id
            // used to look up each folder's children.
            List<FirefoxDBBookmark> fireFoxBookmarks = reader.GetRootBookmarks();
            if (fireFoxBookmarks != null)
            {
                Bookmark bookmark;
                foreach (FirefoxDBBookmark item in fireFoxBookmarks)
                {
                    bookmark = ConvertFirefoxDBBookmarkToBookmark(ret, fireFoxBookmarkRoot, item);
                    if (item.IsFolder)
                    {
                        RecusiveReadDbBookmark(ret, reader, bookmark, item.Key);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Fetches the children of the folder whose database id is id, adds each under
        /// addedBookmark and recurses into subfolders, so parents always precede their children in
        /// the list. A null or empty result ends that branch.
        /// </summary>
        private void RecusiveReadDbBookmark(List<Bookmark> insertedBookmarks, FirefoxBookmarkDbReader firefoxDbReader, Bookmark addedBookmark, int id)
        {
            List<FirefoxDBBookmark> fireFoxBookmarks = firefoxDbReader.GetFolderBookmarks(id);
            if ((fireFoxBookmarks != null) && fireFoxBookmarks.Count > 0)
            {
                Bookmark tmp ;
                foreach (FirefoxDBBookmark info in fireFoxBookmarks)
                {
                    tmp = ConvertFirefoxDBBookmarkToBookmark(insertedBookmarks, addedBookmark, info);
                    if (tmp.IsFolder)
                    {
                        RecusiveReadDbBookmark(insertedBookmarks, firefoxDbReader, tmp, info.Key);
                    }
                }
            }
        }
        /// <summary>
        /// Creates the bookmark, attaches it to the given parent (the browser root or an enclosing
        /// folder, whatever the parameter name says), appends it to the list and returns it so
        /// callers can recurse. A null or empty Url leaves Bookmark.Url at its default.
        /// </summary>
        private Bookmark ConvertFirefoxDBBookmarkToBookmark(List<Bookmark> insertedBookmarks, Bookmark fireFoxBookmarkRoot, FirefoxDBBookmark item)
        {
            Bookmark bookmark = new Bookmark();

            bookmark.Key = Bookmark.GetBookmarkKey();
            bookmark.Name = item.Name;
            bookmark.IsFolder = item.IsFolder;
            List<string> parentKeys = new List<string>();
            parentKeys.Add(fireFoxBookmarkRoot.Key);
            bookmark.ParentKeys = parentKeys;
            if (!string.IsNullOrEmpty(item.Url))
            {
                bookmark.Url = item.Url;
            }
            insertedBookmarks.Add(bookmark);
            return bookmark;
        }
        
        //遍历搜寻IE下的所有书签
        private List<Bookmark> CreateIEBookmarks(Bookmark root)
        {
            // Starts with the given root and walks the Favorites folder beneath it; the result
            // contains the root even when the folder is empty.
            List<Bookmark> ret = new List<Bookmark>();
            ret.Add(root);
            RecusiveFolder(_ieFavoriteFolder, ret, root);
            return ret;
        }
        /// <summary>
        /// Adds every file in path as a non-folder bookmark under root, then every subfolder as a
        /// folder bookmark followed by its own contents. Files come before folders at each level,
        /// so for a.url plus a folder Links holding b.url the order is a, Links, b. Any file type
        /// is included, and one whose URL cannot be read gets an empty Url.
        /// </summary>
        private void RecusiveFolder(string path, List<Bookmark> bookmarks, Bookmark root)
        {
            string[] directorys = Directory.GetDirectories(path);
            string[] fileNames = Directory.GetFiles(path);
            if ((fileNames != null) && (fileNames.Length > 0))
            {
                Bookmark fileBM ;
                foreach (string s in fileNames)
                {
                    fileBM = new Bookmark();
                    fileBM.Key = Bookmark.GetBookmarkKey();
                    fileBM.IsFolder = false;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(root.Key);
                    fileBM.ParentKeys = parentKeys;
                    FileInfo info = new FileInfo(s);
                    // The display name is the file name without its extension, e.g. News.url
                    // becomes News.
                    fileBM.Name = Path.GetFileNameWithoutExtension(info.Name);
                    fileBM.Url = ReadIEShotCutUrl(s);
                    bookmarks.Add(fileBM);
                }
            }

            if ((directorys != null)&&(directorys.Length>0))
            {
                Bookmark folderBM ;
                foreach (string s in directorys)
                {
                    folderBM= new Bookmark();
                    folderBM.Key = Bookmark.GetBookmarkKey();
                    folderBM.IsFolder = true;
                    List<string> parentKeys = new List<string>();
                    parentKeys.Add(root.Key);
                    folderBM.ParentKeys = parentKeys;
                    DirectoryInfo info = new DirectoryInfo(s);
                    folderBM.Name = info.Name;
                    bookmarks.Add(folderBM);
                    this.RecusiveFolder(s, bookmarks, folderBM);
                }
            }
        }
        /// <summary>
        /// Reads an Internet shortcut as INI-style text: the first line, or the second if the first
        /// is empty, is taken as a section header. Under [DEFAULT] the next line is used when its
        /// key is BASEURL; otherwise lines are scanned for [InternetShortcut] and the line after it
        /// is used when its key is URL. Returns an empty string when neither case matches.
        /// </summary>
        private string ReadIEShotCutUrl(string item)
        {
            string ret = "";
            string content="";
            try
            {
                //Files in FavoritePath are composed of ShotCuts Files,you should read real url from ShotCuts file
                using (StreamReader reader = new StreamReader(item))
                {
                    string str = reader.ReadLine();
                    if (string.IsNullOrEmpty(str))
                    {
                        str = reader.ReadLine();
                    }
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (str.ToUpper() == "[DEFAULT]")
                        {
                            content = reader.ReadLine();
                            // Splitting into at most two parts keeps any = inside the value, e.g.
                            // BASEURL=x?a=1 gives the key BASEURL and the value x?a=1.
                            string[] strSplited = (content ?? "").Split(new[] { '=' }, 2);
                            if ((strSplited!=null)&&(strSplited.Length>1)&&(strSplited[0].ToUpper() == "BASEURL"))
                            {
                                ret = strSplited[1];
                            }
                        }
                        // Also reached when the first line is [InternetShortcut] itself: the loop
                        // then exits at once, and the following line is read as the URL.
                        if (string.IsNullOrEmpty(ret))
                        {
                            // The header match is case-sensitive, and the scan stops at the first
                            // empty line or at end of file, so a blank line before the section
                            // means no URL is found.
                            while (str != "[InternetShortcut]")
                            {
                                str = "";
                                str = reader.ReadLine();
                                if (string.IsNullOrEmpty(str))
                                {
                                    break;
                                }
                            }
                            if (str == "[InternetShortcut]")
                            {
                                content = reader.ReadLine();
                                string[] strSplited = (content ?? "").Split(new[] { '=' }, 2);
                                // Only the line directly after the header is checked; its key is
                                // compared to URL without regard to letter case.
                                if ((strSplited!=null)&&(strSplited.Length>1)&&(strSplited[0].ToUpper() == "URL"))
                                {
                                    ret = strSplited[1];
                                }
                            }
                        }
                    }

                }     
            }
            catch (IOException ex)
            {
                // Only IOException is caught and logged, and the method then returns whatever
                // value was found before the failure.
                LogMessager.WriteInfo("read ie favorite error:" + ex.Message.ToString());
            }
            return ret;
        }

        #endregion 

        #endregion
    }
}
