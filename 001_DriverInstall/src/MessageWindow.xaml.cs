using System.Windows;
using System.Windows.Input;

namespace DriverInstall
{
    /// <summary>
    /// 提示窗口：调用者把提示文字写进 WindowText
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
