using System.Windows;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// 提示关闭设备的“查找我的设备”（或备份加密）后再继续的窗口
    /// </summary>
    public partial class iCloudWindow : Window
    {
        /// <param name="isFindMyDevice">true：设备打开了“查找我的设备”；false：设备的备份已加密</param>
        /// <param name="productType">设备类型，如 iPhone、iPad</param>
        public iCloudWindow(bool isFindMyDevice, string productType)
        {
            InitializeComponent();
            this.Title = ToolsHelperView.GetWindowTitle();
            string key = isFindMyDevice ? "iCloud_FindMyDevice_Tips" : "iCloud_BackupEncrypted_Tips";
            txtMessage.Text = string.Format(LanguageResManager.GetResourceValue(key), productType);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
