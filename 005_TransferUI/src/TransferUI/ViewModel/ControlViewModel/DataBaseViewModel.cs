/*
 * Base for data-module view models: it holds bindable display state (item name, statistics text,
 * visibility flags, message bubble images) and leaves loading, export and counting to subclasses
 * through abstract members. The statistics text is built from an item count and a total size,
 * choosing a localized format by plural and by whether a size is present. StatisticalDatas caches
 * both values so UpdateStatisticalDatas can rebuild the text later without the caller passing them
 * again. That rebuild also reads menuItemModel, so the field must be set first. Some properties
 * raise change notifications, while others are plain and do not notify bindings.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using TransferUI.Controls;
using TransferUI.Model;
using TransferUI.Utilities;


namespace TransferUI.ViewModel.ControlViewModel
{
    /// <summary>
    /// Subclasses supply LoadViewModelData, the export actions and GetExportCount; SearchData is
    /// optional and does nothing by default.
    /// </summary>
    public abstract class DataBaseViewModel : ViewModelBase, IExporter
    {
        public SwitchButton switchButton;
        /// <summary>
        /// Read by UpdateStatisticalDatas for the module's name, so it must be assigned before that
        /// call.
        /// </summary>
        public MenuItemModel menuItemModel;
        public String SearchString = "";
        public string currTransfer = "";
        private bool _isDragExport;
        private string _dragExportFolderPath = string.Empty;
        private bool _toDeviceEnabled;
        private bool _isUnfoldMenuBtn;
        private Visibility _isToItunesVisiable;
        private Visibility _toDeviceVisiable;
        private String _itemName = "";
        private String _statisticalText = "";
        /// <summary>
        /// The three bubble images are created at construction from relative resource URIs;
        /// DefaultImage has no initial value and stays null until set.
        /// </summary>
        private BitmapImage _leftImage = new BitmapImage(new Uri("/Resources/Image/Message/mu_left.png", UriKind.Relative));
        private BitmapImage _msgrightImage = new BitmapImage(new Uri("/Resources/Image/Message/blue_right.png", UriKind.Relative));
        private BitmapImage _imsgrightImage = new BitmapImage(new Uri("/Resources/Image/Message/green_right.png", UriKind.Relative));
        private BitmapImage _defaultImage;
        /// <summary>
        /// Collapsed by default, so content bound to it stays hidden until a subclass sets it.
        /// </summary>
        private Visibility _isHasData = Visibility.Collapsed;
        /// <summary>
        /// Last count and size passed to StatisticalDatas, kept for UpdateStatisticalDatas; both
        /// start at zero, which yields an empty statistics text.
        /// </summary>
        private int cacheItemCount;
        private Int64 cacheSize;

        protected DataBaseViewModel()
        {
        }


        /// <summary>
        /// 刷新该模块的数据
        /// </summary>
        public abstract void LoadViewModelData();

        /// <summary>
        /// IsDragExport and DragExportFolderPath raise no change notification, so bindings will not
        /// see later updates.
        /// </summary>
        public bool IsDragExport
        {
            get { return _isDragExport; }
            set { _isDragExport = value; }
        }

        public string DragExportFolderPath
        {
            get { return _dragExportFolderPath; }
            set { _dragExportFolderPath = value; }
        }

        public bool ToDeviceEnabled
        {
            set
            {
                _toDeviceEnabled = value;
                OnPropertyChanged("ToDeviceEnabled");
            }
            get { return _toDeviceEnabled; }
        }


        public bool IsUnfoldMenuBtn
        {
            get { return _isUnfoldMenuBtn; }
            set
            {
                _isUnfoldMenuBtn = value;
                OnPropertyChanged("IsUnfoldMenuBtn");
            }
        }

        public Visibility IsToItunesVisiable
        {
            set
            {
                _isToItunesVisiable = value;
                OnPropertyChanged("IsToItunesVisiable");
            }
            get { return _isToItunesVisiable; }
        }

        public Visibility ToDeviceVisiable
        {
            set
            {
                _toDeviceVisiable = value;
                OnPropertyChanged("ToDeviceVisiable");
            }
            get { return _toDeviceVisiable; }
        }

        /// <summary>
        /// 列表条目名字
        /// </summary>
        public String ItemName
        {
            get { return _itemName; }
            set
            {
                // ItemName notifies only when the value actually changes, unlike the other
                // notifying setters here, which notify on every set.
                if (value != _itemName)
                {
                    _itemName = value;
                    OnPropertyChanged("ItemName");
                }
            }
        }
        /// <summary>
        /// 数据统计信息
        /// </summary>
        public String StatisticalText
        {
            get { return _statisticalText; }
            set
            {
                _statisticalText = value;
                OnPropertyChanged("StatisticalText");
            }
        }
        /// <summary>
        /// 默认图片
        /// </summary>
        public BitmapImage DefaultImage
        {
            // The image properties have plain setters with no change notification, so replacing an
            // image after binding will not refresh the view.
            get { return _defaultImage; }
            set { _defaultImage = value; }
        }
        /// <summary>
        /// message列表左边图片
        /// </summary>
        public BitmapImage LeftImage
        {
            get { return _leftImage; }
            set { _leftImage = value; }
        }
        /// <summary>
        /// MSG右边图片
        /// </summary>
        public BitmapImage MsgrightImage
        {
            get { return _msgrightImage; }
            set { _msgrightImage = value; }
        }
        /// <summary>
        /// iMessage右边图片
        /// </summary>
        public BitmapImage ImsgrightImage
        {
            get { return _imsgrightImage; }
            set { _imsgrightImage = value; }
        }

        public Visibility IsHasData
        {
            set
            {
                _isHasData = value;
                OnPropertyChanged("IsHasData");
            }
            get { return _isHasData; }
        }
        /// <summary>
        /// 统计数据信息
        /// </summary>
        /// <param name="itemCount"></param>
        /// <param name="totalSize">总数据大小，文件，图片，缓存等</param>
        public void StatisticalDatas(int itemCount, Int64 totalSize)
        {
            // Values are cached before formatting so UpdateStatisticalDatas can rebuild the same
            // text later.
            cacheSize = totalSize;
            cacheItemCount = itemCount;
            // A count of zero or less gives an empty text whatever the size.
            if (itemCount > 0)
            {
                String s = "";
                // A size of zero or less leaves the size out. For example, 3 items of 2048 bytes
                // fill "MSG_COM_Items_Tips" with 3 and the size string, while 1 item of size 0
                // fills the singular count-only format with 1.
                if (totalSize > 0)
                {
                    if (itemCount > 1)
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Items_Tips");
                    }
                    else
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Item_Tips");
                    }
                    // The size is turned into display text by ToolsHelperView before it fills the
                    // format's second placeholder.
                    String size = ToolsHelperView.GetFileSizeString(totalSize, 2, true);
                    this.StatisticalText = String.Format(s, itemCount, size);
                }
                else
                {
                    if (itemCount > 1)
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Items_Count_Tips");
                    }
                    else
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Item_Count_Tips");
                    }
                    this.StatisticalText = String.Format(s, itemCount);
                }
            }
            else
            {
                this.StatisticalText = "";
            }
        }


        /// <summary>
        /// Repeats StatisticalDatas' formatting from the cached values after refreshing ItemName,
        /// so the texts can be rebuilt without the original arguments; menuItemModel must be
        /// non-null here.
        /// </summary>
        public void UpdateStatisticalDatas()
        {
            this.ItemName = this.menuItemModel.MenuItemName;

            if (cacheItemCount > 0)
            {
                String s = "";
                if (cacheSize > 0)
                {
                    if (cacheItemCount > 1)
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Items_Tips");
                    }
                    else
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Item_Tips");
                    }
                    String size = ToolsHelperView.GetFileSizeString(cacheSize, 2, true);
                    this.StatisticalText = String.Format(s, cacheItemCount, size);
                }
                else
                {
                    if (cacheItemCount > 1)
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Items_Count_Tips");
                    }
                    else
                    {
                        s = LanguageResManager.GetResourceValue("MSG_COM_Item_Count_Tips");
                    }
                    this.StatisticalText = String.Format(s, cacheItemCount);
                }
            }
            else
            {
                this.StatisticalText = "";
            }
        }
        /// <summary>
        /// 统计数据信息
        /// </summary>
        /// <param name="itemCount"></param>
        public void StatisticalCount(int itemCount)
        {
            String s = "";
            // Unlike StatisticalDatas, a zero count is not cleared: 0 is not greater than 1, so it
            // fills the singular "MSG_COM_Item_Count_Tips" format with 0.
            if (itemCount > 1)
            {
                s = LanguageResManager.GetResourceValue("MSG_COM_Items_Count_Tips");
            }
            else
            {
                s = LanguageResManager.GetResourceValue("MSG_COM_Item_Count_Tips");
            }
            this.StatisticalText = String.Format(s, itemCount);
        }

        public abstract void ExportAllToPc();

        public abstract void ExportAllToItunes();

        public abstract int GetExportCount();

        public abstract void ExportSelectedItemsToPC();
        /// <summary>
        /// Does nothing in the base class; subclasses that support search override it.
        /// </summary>
        public virtual void SearchData(String searchString)
        {

        }
    }
}
