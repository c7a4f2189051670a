/*
 * Borderless dialog that lists per-item transfer results in a two-column grid, with a message box
 * below. The second constructor picks the column widths by result kind. Whenever the content panel
 * changes size, the window grows to fit its content and re-centres itself vertically on the
 * primary screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TransferUI.Utilities;
using CalrivioPodLib.CommonEnum;

namespace TransferUI.View.Dialog
{
    /// <summary>
    /// ResultDetailView.xaml 的交互逻辑
    /// </summary>
    public partial class ResultDetailView : Window
    {
        public ResultDetailView()
        {         
            InitializeComponent();
            
            String windowTitle = ToolsHelperView.GetWindowTitle();
            this.lblTitle.Content = windowTitle;
            this.Title = windowTitle;
        }

        /// <summary>
        /// 上传设备AppInfo专用
        /// </summary>
        public ResultDetailView(ResultTypeEnum ShowType, bool isLoadApp)
        {
            InitializeComponent();
            
            String windowTitle = ToolsHelperView.GetWindowTitle();
            this.lblTitle.Content = windowTitle;
            this.Title = windowTitle;
            // Widths by case: an app upload gives name 120 and status 195. Otherwise Import gives
            // 252 and 133, and any other ResultTypeEnum gives 108 and 195.
            if (isLoadApp)
            {
                NameColumn.Width = 120;
                StatusColumn.Width = 195;
            }
            else
            {
                if (ShowType == ResultTypeEnum.Import)
                {
                    NameColumn.Width = 252;
                    StatusColumn.Width = 133;
                }
                else
                {
                    NameColumn.Width = 108;
                    StatusColumn.Width = 195;
                }
            }
            DataTemplate template = StatusColumn.CellTemplate;
            // LoadContent builds a new TextBlock from the status cell template. That TextBlock is
            // then sized to the status column's displayed width and set to trim with an ellipsis.
            DependencyObject obj = template.LoadContent();
            if (obj != null && obj is TextBlock)
            {
                TextBlock block = obj as TextBlock;
                block.Width = StatusColumn.Width.DisplayValue;
                block.TextTrimming = TextTrimming.CharacterEllipsis;
            }
          
        }

        #region 窗体事件

        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            //阴影颜色
            myDropShadowEffect.Color = Colors.Black;
            //阴影边缘大小
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;

            MainPanel.Effect = myDropShadowEffect;
        }

        #endregion

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //当获得的高度过大超出显示器时，需要做处理
            this.Height = e.NewSize.Height + this.lblTitle.ActualHeight + this.BottomBorder.ActualHeight + 18;
            //重新垂直居中
            double displayHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            // Centring happens only once the main window object exists.
            if (mainWindow != null)
            {
                this.Top = ((displayHeight / 2) - (this.Height / 2));
            }
        }
    }
}
