namespace TransferUI.Utilities
{
    //big - sort - includes overall function modules Some enumeration, are in the small enumeration - members sorted
    #region main - sort of similar enumeration

    /// <summary>
    /// UITabControl xaml in control types
    /// </summary>
    public enum ControlTab
    {
        /// <summary>
        /// New Tab,from windows normal to MDITab
        /// </summary>
        NewTab,
        /// <summary>
        /// Not Connect Phone, update image files, reload data, control state is not changed
        /// </summary>
        UpdateNoConnect,
        /// <summary>
        /// New Tab ,Not Connect Phone, update image files, reload data, control state is not changed
        /// </summary>
        NewUpdateNoConnect,
        /// <summary>
        /// Delete File
        /// </summary>
        DeleteTab
    }

    /// <summary>
    /// Operation Result 
    /// </summary>
    public enum DataOperation
    {
        /// <summary>
        /// Rename
        /// </summary>
        update,
        /// <summary>
        /// Create New playlist
        /// </summary>
        add
    }
    public enum Operation
    {

        Media,   Filter,  PlayList
    }
    public enum ButtonType
    {
        /// <summary>
        /// ok button 
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("MSGBox_Btn_id_7")]
        Ok,
        /// <summary>
        /// ok cancel ButtonType  
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("Common_id_1")]
        OkCancel,
        /// <summary>
        /// two button "Yes" and "Cancel"
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("MSGBox_Btn_id_2")]
        Yes,
        /// <summary>
        /// two button "Yes" and "No"
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("Common_id_3")]
        YesNO,
        /// <summary>
        /// one button "Close"
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("Common_id_10")]
        Close,
        /// <summary>
        /// no button
        /// </summary>
        NoButton,
        /// <summary>
        /// two button "Retry" and "Cancel"
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("MSGBox_Btn_id_4")]
        RetryCancel,
        /// <summary>
        /// two button "Continue" and "Cancel"
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("Common_id_6")]
        ContinueCancel
    }

    /// <summary>
    ///  to the mainwindow LeftTree Bind Data,ListNodes.Insert(nodeOrder,treeview);
    /// </summary>
    public enum LeftTreeNodesEnum
    {
        /// <summary>
        /// "Summary"
        /// </summary>
        Category_Summary = 0,
        /// <summary>
        /// "Category_Playlist"
        /// </summary>
        Category_Playlist = 1,
        /// <summary>
        /// "Category_Music"
        /// </summary>
        Category_Music = 2,     //Colloction
        /// <summary>
        /// "Category_Movies"
        /// </summary>
        Category_Movies = 3,        //Movies Colloction videos
        /// <summary>
        /// "Category_TVShow"
        /// </summary>
        Category_TVShow = 4,    //TVShow Colloction videos
        /// <summary>
        /// "Category_MusicVideo"
        /// </summary>
        Category_MusicVideo = 5,    //MusicVideo Colloction videos
        /// <summary>
        /// "Podcasts"
        /// </summary>
        Category_PodCasts = 6,
        /// <summary>
        /// "Category_iTunesU"
        /// </summary>
        Category_iTunesU = 7,   //iTunesU videos
        /// <summary>
        /// "Category_iBooks"
        /// </summary>
        Category_iBooks = 8,
        /// <summary>
        /// "Category_Audiobook"
        /// </summary>
        Category_Audiobook = 9,     //Audiobook
        /// <summary>
        /// "Category_Ringtone"
        /// </summary>
        Category_Ringtone = 10, //Ringtone
        /// <summary>
        /// "Category_VoiceMemos"
        /// </summary>
        Category_VoiceMemos = 11,   //voice memos
        /// <summary>
        /// "Category_FileSystem"
        /// </summary>
        Category_FileSystem = 12,   //file system
        /// <summary>
        /// "Category_Applications"
        /// </summary>
        Category_Applications = 13,     //Applications
        /// <summary>
        /// "Category_Storage"
        /// </summary>
        Category_Storage = 14,     //storage
        /// <summary>
        /// "LeftTreeNodes_Category_iTunesAllLib"
        /// </summary>
        Category_iTunesAllLib = 15,    //iTunes Lib All
        /// <summary>
        /// "iTunesLib"
        /// </summary>
        Category_iTunesLib = 16,    //iTunes Lib Playlist
         /// <summary>
        /// "Category_iTunesLibPlayList"
        /// </summary>
        Category_iTunesLibPlayList = 17,
        /// <summary>
        /// "Category_Photos"
        /// </summary>
        Category_Photos = 18
    }
    /// <summary>
    /// operating type
    /// </summary>
    public enum OperatingType
    {
        /// <summary>
        /// Transfer to iTunes
        /// </summary>
        toiTunes=0,
        /// <summary>
        /// Transfer to Pc
        /// </summary>
        toPC,
        /// <summary>
        /// Transfer to Device
        /// </summary>
        toDevice,
        /// <summary>
        /// Import
        /// </summary>
        Import,
        /// <summary>
        /// Export 
        /// </summary>
        Export,
        /// <summary>
        /// clone
        /// </summary>
        Clone
    }
    
    //UI types showed
    /// <summary>
    /// Show Format  Type 
    /// </summary>
    public enum ViewLayout
    {
        /// <summary>
        /// Normal list ,only song,play time,size,genre...
        /// </summary>
        Routine = 0,
        /// <summary>
        /// Show Filter Panel
        /// </summary>
        Filter = 1,
        /// <summary>
        /// Artist mode to show ,Only support music
        /// </summary>
        Artist = 2,
        /// <summary>
        /// album mode to show
        /// </summary>
        Album = 3
    }

    /// <summary>
    /// list constraint from genre?artist?or album
    /// </summary>
    public enum FilterType
    {
        /// <summary>
        /// from genre
        /// </summary>
        genre=0,
        /// <summary>
        /// from artist
        /// </summary>
        artist,
        /// <summary>
        /// from album constraint
        /// </summary>
        album
    }

    /// <summary>
    /// Winzard Step
    /// </summary>
    public enum WinzardStep
    {
        /// <summary>
        /// WinzardStartView
        /// </summary>
        WinzardStartView,
        /// <summary>
        /// DeviceSelectView
        /// </summary>
        DeviceSelect,
        /// <summary>
        /// TransTypeView
        /// </summary>
        TransTypeView,
        /// <summary>
        /// Device to pc ,TransType only has media:types
        /// </summary>
        DeviceTransTypeView,
        /// <summary>
        /// PlayListView
        /// </summary>
        PlayListView,
        /// <summary>
        /// MediaTypeView
        /// </summary>
        MediaTypeView,
        /// <summary>
        /// finish help
        /// </summary>
        WinzardFinishView
    }

    /// <summary>
    /// in order to get media to transfer and show path
    /// </summary>
    [GlobalizationEnumHelper.LocalizationDescription("WizardRadioType")]
    public enum RadioType
    {
        /// <summary>
        /// all
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("RadioType_content_4")]
        AllMedia,//most of time ,iPod contains iTunes 
        /// <summary>
        /// playlist
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("RadioType_content_2")]
        Playlist,
        /// <summary>
        /// Devices media type 
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("RadioType_content_3")]
        MediaType,
        /// <summary>
        /// iTunes media type
        /// </summary>
        [GlobalizationEnumHelper.LocalizationDescription("RadioType_content_3")]
        iTunesMediaType,
    }

    /// <summary>
    /// Winzard OpenSource id
    /// </summary>
    public enum iWizardOpenSource
    {
        /// <summary>
        /// Manage Devices
        /// </summary>
        Devices=0,
        /// <summary>
        /// Manage iTunes
        /// </summary>
        iTunes
    }
    /// <summary>
    /// Winzard Types,mainwindow Connect Types
    /// </summary>
    public enum WinzardType
    {
        /// <summary>
        /// iTunes Lib
        /// </summary>
        iTunes_Library=0,
        /// <summary>
        /// PC File
        /// </summary>
        PC_Folder,
        /// <summary>
        /// 设备
        /// </summary>
        Other_Device,
        /// <summary>
        /// 向导
        /// </summary>
        Winzard
    }
    #endregion
}
