using TransferUI.Model;

namespace TransferUI.PageManage
{
    /// <summary>
    /// One entry of a device's menu as DeviceCommandManager decides it: the category it opens, the
    /// folder it sits in, its kind, the language key of its name and its icon.
    /// </summary>
    public class DeviceCommand
    {
        public DeviceCommand(MenuItemCategory category, MenuItemCategory parentCategory, MenuItemType itemType, string resourceName)
        {
            Category = category;
            ParentCategory = parentCategory;
            ItemType = itemType;
            ResourceName = resourceName;
        }

        public MenuItemCategory Category { get; private set; }

        /// <summary>
        /// The folder entry the command is listed under; Other for an entry of the menu rows.
        /// </summary>
        public MenuItemCategory ParentCategory { get; private set; }

        public MenuItemType ItemType { get; private set; }

        public string ResourceName { get; private set; }

        public string ImagePath
        {
            get { return "/Resources/Image/DeviceManageView/CommandIcon/" + Category.ToString() + ".png"; }
        }
    }
}
