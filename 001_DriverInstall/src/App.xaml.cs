using DriverInstall.ViewModel;
using System.Windows;

namespace DriverInstall
{
    /// <summary>
    /// 程序入口：用命令行参数（调用者窗口句柄 …… 要重新启动的程序）创建主窗口并显示
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            MainWindow mainWindow = new MainWindow(e.Args);
            mainWindow.DataContext = new MainWindowViewModel(mainWindow);
            this.MainWindow = mainWindow;
            mainWindow.Show();
        }
    }
}
