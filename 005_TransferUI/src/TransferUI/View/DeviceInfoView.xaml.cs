/*
 * Code-behind for a XAML panel holding a text line and a row of storage rectangles; the
 * constructor only loads that layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.View
{
    /// <summary>
    /// DeviceInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        #region consturctor

        /// <summary>
        /// DeviceInfoView.
        /// </summary>
        public DeviceInfoView()
        {
            InitializeComponent();
        }

        #endregion
    }
}
