/*
 * Dialog for choosing the software language. It shows the shared window title, can be dragged,
 * shadows its border while active, and reports the outcome through DialogResult. Saving passes the
 * change to the LanguageSetViewModel set as DataContext and returns true; closing returns false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;
using ToolsHelper.SysLog;

namespace TransferUI.View.Windows
{
    public partial class LanguageSetWindow : Window
    {
        public LanguageSetWindow()
        {
            InitializeComponent();
            string windowTitle = ToolsHelperView.GetWindowTitle();
            window_Title.Text = windowTitle;
            this.Title = windowTitle;
        }

        #region 修改语言
        private string _cultureName = "";  
        #endregion

        /// <summary>
        /// 容许用户拖动窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // WPF throws when DialogResult is set on a window that was not opened with ShowDialog,
            // so callers must show this window modally.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// 代替XAML中的border,为它添加阴影.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(true);
        }

        /// <summary>
        /// 代替XAML中的border,为它添加阴影.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = (Effect)ToolsHelperView.CreateDropShadowEffect(false);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void SaveLanguageSetting_Click(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not a LanguageSetViewModel, the click does nothing and the
            // dialog stays open.
            LanguageSetViewModel languageSetViewModel = this.DataContext as LanguageSetViewModel;
            if (languageSetViewModel != null)
            {
                // The view model applies the language before DialogResult is set. A caller that
                // sees true can rely on the update having already run.
                languageSetViewModel.UpdateSoftWareLang();
                DialogResult = true;
                this.Close();
            }
        }
    }
}
