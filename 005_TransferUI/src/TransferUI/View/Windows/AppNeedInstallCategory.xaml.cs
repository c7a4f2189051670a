using System;
using System.Windows;
using System.Windows.Input;
using TransferUI.Utilities;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// AppNeedInstallCategory.xaml 的交互逻辑: 列出目标设备上未安装的应用, 确认是否继续
    /// </summary>
    public partial class AppNeedInstallCategory : Window
    {
        public AppNeedInstallCategory()
        {
            InitializeComponent();
            string windowTitle = ToolsHelperView.GetWindowTitle();
            window_Title.Text = windowTitle;
            this.Title = windowTitle;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnContinue_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
    }
}
