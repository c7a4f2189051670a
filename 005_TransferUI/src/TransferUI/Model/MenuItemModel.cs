/*
 * Bindable state for one menu entry: selection, owning device serial, button image and name,
 * category, backup-or-transfer type, item count, total size, and several visibility flags. Setters
 * notify through ViewModelBase, except IsPhotos and ResourceName, whose changes a bound view does
 * not see. Setting CountNumber also updates CountVisibiliy, so the count badge shows only for a
 * positive number.
 */
using System.Windows;

using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.Model
{
    public class MenuItemModel : ViewModelBase
    {
        private bool _isSelected;
        /// <summary>
        /// 是否选中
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

        /// <summary>
        /// Starts as an empty string rather than null, so bindings and comparisons see "" before a
        /// device is assigned.
        /// </summary>
        private string _serialNo = "";
        /// <summary>
        /// 设备的唯一号
        /// </summary>
        public string SerialNo
        {
            get { return _serialNo; }
            set
            {
                _serialNo = value;
                OnPropertyChanged("SerialNo");
            }
        }

        private string _imageBtnName;
        /// <summary>
        /// 选项名称（图片按钮类型）
        /// </summary>
        public string ImageBtnName
        {
            get
            {
                return _imageBtnName;
            }
            set
            {
                _imageBtnName = value;
                OnPropertyChanged("ImageBtnName");
            }
        }

        private string _imagePath;
        /// <summary>
        /// 图片路径
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _imagePath;
            }
            set
            {
                _imagePath = value;
                OnPropertyChanged("ImagePath");
            }
        }

        private string _menuItemName;
        /// <summary>
        /// 选项名称
        /// </summary>
        public string MenuItemName
        {
            get
            {
                return _menuItemName;
            }
            set
            {
                _menuItemName = value;
                OnPropertyChanged("MenuItemName");
            }
        }

        /// <summary>
        /// Defaults to Other, while ItemCategory starts at its enum's zero value.
        /// </summary>
        private MenuItemCategory _parentItemCategory = MenuItemCategory.Other;
        /// <summary>
        /// 父菜单类型
        /// </summary>
        public MenuItemCategory ParentItemCategory
        {
            get { return _parentItemCategory; }
            set
            {
                _parentItemCategory = value;
                OnPropertyChanged("ParentItemCategory");
            }
        }

        private bool _isPhotos;
        /// <summary>
        /// 是否照片
        /// </summary>
        public bool IsPhotos
        {
            get { return _isPhotos; }
            // Raises no change notification.
            set { _isPhotos = value; }
        }

        private string _resourceName;
        /// <summary>
        /// 功能名称(多语言)
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            // Raises no change notification, so a later change does not update bound text.
            set { _resourceName = value; }
        }

        /// <summary>
        /// Defaults to the enum's zero value until assigned.
        /// </summary>
        private MenuItemCategory _itemCategory;
        /// <summary>
        /// 菜单类型分辨枚举值
        /// </summary>
        public MenuItemCategory ItemCategory
        {
            get { return _itemCategory; }
            set
            {
                _itemCategory = value;
                OnPropertyChanged("ItemCategory");
            }
        }

        private MenuItemType _itemType;
        /// <summary>
        /// 菜单类型（区分备份与传输）
        /// </summary>
        public MenuItemType ItemType
        {
            // Defaults to the enum's zero value until assigned.
            get { return _itemType; }
            set
            {
                _itemType = value;
                OnPropertyChanged("ItemType");
            }
        }

        /// <summary>
        /// 文件项数统计(不包括子项)
        /// </summary>
        private int _countNumber;
        public int CountNumber
        {
            get { return _countNumber; }
            set
            {
                _countNumber = value;
                // Example: 0 or -1 gives Collapsed, 3 gives Visible. The CountVisibiliy
                // notification fires before the one for CountNumber.
                if (_countNumber <= 0)
                {
                    this.CountVisibiliy = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    this.CountVisibiliy = System.Windows.Visibility.Visible;
                }
                OnPropertyChanged("CountNumber");
            }
        }

        private long _fileSize;
        /// <summary>
        /// 文件大小统计(不包括子项)
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                // Changing the size leaves CountVisibiliy alone; only CountNumber drives it.
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// Starts hidden and becomes Visible only once CountNumber is set above zero.
        /// </summary>
        private Visibility _countVisibiliy = Visibility.Collapsed;
        /// <summary>
        /// 数目显示
        /// </summary>
        public Visibility CountVisibiliy
        {
            get { return _countVisibiliy; }
            set
            {
                _countVisibiliy = value;
                OnPropertyChanged("CountVisibiliy");
            }
        }

        /// <summary>
        /// Stays hidden until a caller sets it.
        /// </summary>
        private Visibility _IcloudVisibiliy = Visibility.Collapsed;
        /// <summary>
        /// "已同步到iCloud"图片是否显示
        /// </summary>
        public Visibility IcloudVisibiliy
        {
            get { return _IcloudVisibiliy; }
            set
            {
                _IcloudVisibiliy = value;
                OnPropertyChanged("IcloudVisibiliy");
            }
        }

        /// <summary>
        /// Stays hidden until a caller sets it.
        /// </summary>
        private Visibility _indicatorTriangleVisibility = Visibility.Collapsed;
        /// <summary>
        /// 三角形的图片是否显示
        /// </summary>
        public Visibility IndicatorTriangleVisibility
        {
            get { return _indicatorTriangleVisibility; }
            set
            {
                _indicatorTriangleVisibility = value;
                OnPropertyChanged("IndicatorTriangleVisibility");
            }
        }

        /// <summary>
        /// Defaults to false, so the button starts disabled until set.
        /// </summary>
        private bool _isBtnEnabled;
        /// <summary>
        /// 按钮是否可用
        /// </summary>
        public bool IsBtnEnabled
        {
            get { return _isBtnEnabled; }
            set { _isBtnEnabled = value; OnPropertyChanged("IsBtnEnabled"); }
        }

        /// <summary>
        /// Leaves every field at its declared default.
        /// </summary>
        public MenuItemModel()
            : base()
        {
        }

    }
}
