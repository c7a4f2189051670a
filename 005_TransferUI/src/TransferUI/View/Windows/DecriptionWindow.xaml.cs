using System.Windows;
using System.Windows.Input;
using CalrivioPodLib.Parsers.Backup;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// 加密备份的密码输入窗口：密码正确时Result为true。
    /// </summary>
    public partial class DecriptionWindow : Window
    {
        private Decryption _decription;

        public bool Result { get; private set; }

        public DecriptionWindow(Decryption decription)
        {
            InitializeComponent();
            _decription = decription;
            this.Title = TransferUI.Utilities.ToolsHelperView.GetWindowTitle();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (_decription != null && _decription.CheckPassword(passwordBox.Password))
            {
                Result = true;
                this.Close();
            }
            else
            {
                txtError.Visibility = Visibility.Visible;
                passwordBox.Clear();
                passwordBox.Focus();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }

        private void passwordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnOK_Click(btnOK, null);
            }
        }
    }
}
