/*
 * Sets a tab button's background image from mouse events. The Border's Tag is bound to the tab
 * view model's selected flag, and every handler skips a tab whose Tag is true. Because of that,
 * hover and leave images never replace the selected image. A left click on an unselected tab shows
 * the selected image and marks the tab selected in its TabHeaderViewModel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TransferUI.ViewModel;
using System.Windows.Threading;

namespace TransferUI.Controls
{
    /// <summary>
    /// TabButtonControl.xaml 的交互逻辑
    /// </summary>
    public partial class TabButtonControl : UserControl
    {
        #region Constructor

        /// <summary>
        /// TabButtonControl
        /// </summary>
        public TabButtonControl()
        {
            InitializeComponent();
        }
        #endregion
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
                        // Convert.ToBoolean treats a null Tag as false, so an unbound tab reacts
                        // like an unselected one.
                        if (!Convert.ToBoolean(bd.Tag))
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(
                    new Uri("pack://application:,,,/Resources/Image/Common/tab-on.png")));
                bd.Background = brush;
            }
          
        }

        private void tabBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            Border bd = sender as Border;
            if (!Convert.ToBoolean(bd.Tag))
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(
                    new Uri("pack://application:,,,/Resources/Image/Common/tab-no.png")));
                bd.Background = brush;
            }
        }

        private void tabBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border bd = sender as Border;
                            if (!Convert.ToBoolean(bd.Tag))
            {
                ImageBrush brush = new ImageBrush(new BitmapImage(
                    new Uri("pack://application:,,,/Resources/Image/Common/tab-sel.png")));
                bd.Background = brush;
              
                // Assumes the DataContext is a TabHeaderViewModel; any other context leaves this
                // variable null.
                TabHeaderViewModel tabheadviewmodel = this.DataContext as TabHeaderViewModel;
              
                tabheadviewmodel.IsSelectTab = true;
            }
        }
    }
}
