/*
 * The first window: it shows the product's logo and name while the program starts, then opens the
 * main window and closes itself. The main window is opened from the dispatcher once the splash has
 * been drawn, so the splash is seen while the main window builds.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ralviTo.Classes.CommonHelper;
using ralviTo.Classes.ValueHelper;
using ToolsHelper.AppLoadImg;
using ToolsHelper.RegisterInfo;

namespace ralviTo.Controls.LoadForm
{
    /// <summary>
    /// Interaction logic for SplashWindow.xaml
    /// </summary>
    public partial class SplashWindow : Window
    {
        private DispatcherTimer tm = new DispatcherTimer();

        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo software = SoftwareInfo.getInstence();
            StartImg startImg = StartImg.getInstence();
            Title = software.ProductName;
            TxtProductName.Text = software.ProductName;
            this.Icon = BitmapFrame.Create(new Uri(startImg.GetLoadImg(LoadImg.ICO), UriKind.RelativeOrAbsolute));
            ImgLogo.Source = new BitmapImage(new Uri(startImg.GetLoadImg(LoadImg.LOGO), UriKind.RelativeOrAbsolute));

            tm.Interval = TimeSpan.FromMilliseconds(StartValue.SplashMilliseconds);
            tm.Tick += OnTick;
            tm.Start();
        }

        /// <summary>
        /// Runs once: the main window takes over and the splash closes.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            tm.Stop();
            WindowHelper.OpenMainWindow(this);
        }
    }
}
