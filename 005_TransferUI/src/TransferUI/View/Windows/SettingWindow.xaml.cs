/*
 * Code-behind for the settings window. It takes its title from ToolsHelperView, lets the user drag
 * the window, and swaps the border shadow on activation changes. On save, it asks the
 * SettingViewModel in DataContext to persist the settings before closing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TransferUI.Utilities;
using TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// Interaction logic for SettingWindow.xaml
    /// </summary>
    public partial class SettingWindow : Window
    {
        #region Constructor
        public SettingWindow()
        {
            InitializeComponent();

            // The same string is used for the in-window title text block and for Window.Title.
            string title = ToolsHelperView.GetWindowTitle();
            window_Title.Text = title;
            this.Title = title;

        }
        #endregion

        #region Window_Event

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MoveSettingWin_Click(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws InvalidOperationException unless the left mouse button is pressed.
            DragMove();
        }

        #region 修改border颜色
        private void Window_Activated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }
        #endregion


        private void SaveSettings_Click(object sender, RoutedEventArgs e)
        {
            SettingViewModel model = DataContext as SettingViewModel;
            // If DataContext is not a SettingViewModel, the click does nothing and the window
            // stays open.
            if (model != null) {
                model.SaveSettingMethod();
                this.Close();
            }
        }
        #endregion

       
    }
}
