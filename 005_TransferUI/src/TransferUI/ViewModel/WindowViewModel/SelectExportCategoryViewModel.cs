using System.Collections.Generic;
using System.Collections.ObjectModel;

using TransferUI.Model;
using TransferUI.Utilities;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 导出全部时选择要导出的分类（到电脑或到iTunes）。
    /// </summary>
    public class SelectExportCategoryViewModel : ViewModelBase
    {
        private ObservableCollection<MenuItemModel> _allExportMenuItems = new ObservableCollection<MenuItemModel>();
        private OperatingType _operatingType;

        public SelectExportCategoryViewModel(List<MenuItemModel> menuItems, OperatingType operatingType)
        {
            _operatingType = operatingType;
            if (menuItems != null)
            {
                foreach (MenuItemModel item in menuItems)
                {
                    _allExportMenuItems.Add(item);
                }
            }
        }

        /// <summary>
        /// 可导出的分类
        /// </summary>
        public ObservableCollection<MenuItemModel> AllExportMenuItems
        {
            get { return _allExportMenuItems; }
        }

        /// <summary>
        /// 导出目标（电脑或iTunes）
        /// </summary>
        public OperatingType OperatingType
        {
            get { return _operatingType; }
        }

        /// <summary>
        /// 选中分类的名称，与设备页缓存的页面键（MenuItemCategory名称）相同。
        /// </summary>
        public List<string> GetSelectedItems()
        {
            List<string> selectedItems = new List<string>();
            foreach (MenuItemModel item in _allExportMenuItems)
            {
                if (item.IsSelected)
                {
                    selectedItems.Add(item.ItemCategory.ToString());
                }
            }
            return selectedItems;
        }
    }
}
