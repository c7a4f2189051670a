/*
 * Drives the product registration dialog, which fills its texts from resource templates, opens the
 * purchase page or the mail client, and sends the typed licence code to RegisterClass. When it is
 * built with a parent window, that window owns the browser and mail calls, and a MainWindow parent
 * is updated after a successful registration. Window_Loaded switches rendering to software and
 * sets the button images before any text is filled. Window_Closing runs on every close path and
 * clears the MainWindow's registerIsActive flag, so the main window can track whether this dialog
 * is open.
 */
using ralviTo.Classes;
using ralviTo.Classes.Entry;
using ralviTo.Classes.ResManager;
using ralviTo.Dialog;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Resources;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.AppLoadImg;
using System.IO;
using System.Windows.Media;
using ralviTo.Control;

namespace ralviTo.Share
{
    /// <summary>
    /// Interaction logic for Register.xaml
    /// </summary>
    public partial class Register : Window
    {
        /// <summary>
        /// 调用该窗体的父窗体
        /// </summary>
        private Window _parentWindow;
        /// <summary>
        /// Leaves _parentWindow null, so the MainWindow updates on success and close are skipped,
        /// and the browser and mail calls get a null owner.
        /// </summary>
        public Register()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 点击关闭按钮，注册窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgClose_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 点击“以后注册”按钮，窗体关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgRegisterLater_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window closes first, and then a full collection is forced.
            this.Close();
            //强制系统回收不用的内存
            GC.Collect();
        }

        /// <summary>
        /// 设置按钮图片
        /// </summary>
        private void SetButtonImage()
        { 
            this.BtnLicense.ShowDown = @"../Resource/ShareImg/get_license_code_click.png";
            this.BtnLicense.ShowUp = @"../Resource/ShareImg/get_license_code_hover.png";
            this.BtnLicense.ShowMove = @"../Resource/ShareImg/get_license_code_hover.png";
            this.BtnLicense.ShowLeave = @"../Resource/ShareImg/get_license_code.png";

            this.ImgRegister.ShowDown = @"../Resource/ShareImg/navscreen/register_click.png";
            this.ImgRegister.ShowUp = @"../Resource/ShareImg/navscreen/register.png";
            this.ImgRegister.ShowMove = @"../Resource/ShareImg/navscreen/register_hover.png";
            this.ImgRegister.ShowLeave = @"../Resource/ShareImg/navscreen/register.png";

            // The close button gets its look from StatisticsTool rather than from the image paths
            // above.
            StatisticsTool.SetWindowClose(this.ImgClose);
        }
        /// <summary>
        /// 将软件的显示方式设置为软件渲染
        /// </summary>
        private void ModeSoftWare()
        {
                    // Needs the window's HWND presentation source, which only exists once the
                    // window is shown, so this is called from Window_Loaded and not from a
                    // constructor.
                    HwndSource hwndSource = PresentationSource.FromVisual(this.ImgRegister) as HwndSource;
                    HwndTarget hwndTarget = hwndSource.CompositionTarget;
                    hwndTarget.RenderMode = RenderMode.SoftwareOnly;
        }
        /// <summary>
        /// 窗口加载时初始化界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Rendering is switched before the button images and texts are set.
            ModeSoftWare();
            SetButtonImage();

            StartImg img = StartImg.getInstence();
            string strLoadImgPath = img.GetLoadImg(LoadImg.ICON);
            Uri imguri = new Uri(strLoadImgPath, UriKind.RelativeOrAbsolute);
            this.Icon = BitmapFrame.Create(imguri);

            SoftwareInfo softInfo = SoftwareInfo.getInstence();

            ResourceHelper res = ResourceHelper.getInstence();
            string RegisterTitle = res.GetMessage("STIP001");

            string RegisterRemark = res.GetMessage("STIP002");
            string RegisterProcess = res.GetMessage("STIP003");
            string procOne = res.GetMessage("STIP004");
            string procTwo = res.GetMessage("STIP005");
            string procThree = res.GetMessage("STIP006");
            string registerCode = res.GetMessage("STIP007");
            //注册版本最大数量
            string imNum =  res.GetMessage("STIP008");
            // STIP008 is a template whose {0} is the product name, and it is used for both the
            // header text and the window title.
            this.textBlock3.Text = string.Format(imNum,softInfo.ProductName);
            this.Title = string.Format(imNum, softInfo.ProductName);
            if (!String.IsNullOrEmpty(RegisterTitle))
            {
                this.RegisterTitle.Text = string.Format(RegisterTitle, softInfo.ProductName);
            }
            if (!String.IsNullOrEmpty(RegisterTitle))
            {
                // The template takes two arguments, so a text such as "{0} items in {1}" with
                // ImportNum 5 and product name P becomes "5 items in P".
                this.RegisterRemark.Text = string.Format(RegisterRemark, softInfo.ImportNum, softInfo.ProductName);
            }
            this.lblRegisterProcess.Text = RegisterProcess;
            this.lblProcessOne.Text = procOne;
            if (!String.IsNullOrEmpty(RegisterTitle))
            {
                this.lblProcessTwo.Text = string.Format(procTwo, softInfo.ProductName);
            }
            this.lblProcessThree.Text = procThree;
            this.lblRegisterCode.Text = registerCode;
        }

        private void BtnLicense_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var arg = e.RoutedEvent;
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            ProductURLEntity prodUrlEntity = ProductURLEntity.getInstence();
            // The URL table is filled for this application's name before the lookup, so the "Buy"
            // key below refers to this product.
            prodUrlEntity.InitUrl(softInfo.ProgramBaseInfo.AppName);
            //打开购买链接
            if (prodUrlEntity.ProductUrl.ContainsKey(URLNameEnum.Buy.ToString ()))
            {
                StatisticsTool.OpenExplorer(_parentWindow , prodUrlEntity.ProductUrl[URLNameEnum.Buy.ToString()]);
            }
        }

        private void ImgRegister_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToolsHelper.RegisterInfo.RegisterClass register = ToolsHelper.RegisterInfo.RegisterClass.getInstence();
            // Leading and trailing spaces from pasting are trimmed before the code is checked.
            string info = this.tbLicense.Text.Trim();
            try
            {
                if (register.WriteRegisterByLicence(info))
                { 
                    MessageFrm mess = new MessageFrm(ResourceHelper.getInstence().GetMessage("ITIP021"),false);
                    mess.ShowInTaskbar = false;
                    mess.Owner = this;
                    // The success message is modal and owned by this dialog, so the steps below
                    // wait until the user dismisses it.
                    mess.ShowDialog();
                    
                    ToolsHelper.RegisterInfo.SoftwareInfo info1 = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                    // Reloads the stored registration state so that later reads of SoftwareInfo
                    // see the product as registered.
                    info1.GetRegisterInfo();

                    if (_parentWindow  !=null && _parentWindow is  MainWindow)
                    {
                        MainWindow  main  =  _parentWindow as MainWindow;
                        main.ResourceBtn.Visibility = System.Windows.Visibility.Visible;
                        // A width of zero collapses the grid column that holds the register
                        // button, which hides it without removing it.
                        main.ToolRegisterBtn.Width = new GridLength(0);
                        main.Activate();
                    }
                    this.Close();
                }
                else
                {
                    // A rejected code shows a message with no owner and then closes the dialog, so
                    // the user must reopen it to try again.
                    MessageFrm mess = new MessageFrm(ResourceHelper.getInstence().GetMessage("ITIP023"), false);
                    mess.ShowDialog();
                    this.Close(); 
                }
            }
            catch (Exception er)
            {
                string err = null;

                // An exception whose message is exactly "ITIP022" carries a resource key and is
                // translated; any other message is shown as it is.
                if (er.Message.Trim() == "ITIP022")
                {
                    err = ResourceHelper.getInstence().GetMessage(er.Message.Trim());
                }
                else
                {
                    err = er.Message;
                }

                MessageFrm mess = new MessageFrm(err, false);
                mess.Owner = this;
                // After an exception the dialog stays open, so the user can correct the code and
                // retry.
                mess.ShowDialog();
            }

        }

        /// <summary>
        /// 鼠标左键弹起
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MyBorder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the border closes the dialog without registering.
            this.Close(); 
        }


        /// <summary>
        /// 移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Panel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
             // DragMove is only valid while the left button is down, which is why it is bound to
             // MouseLeftButtonDown on the header panel.
             this.DragMove();
        }

        /// <summary>
        /// 关闭窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImgClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 打开邮件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The mail client is opened with the parent window, which is null when the
            // parameterless constructor was used.
            StatisticsTool.OpenEmailBox(_parentWindow);
        }

        public Register(Window ParentWindow)
        {
            // The parent is stored before InitializeComponent, so it is already set when Loaded
            // and the click handlers run.
            _parentWindow = ParentWindow;
            InitializeComponent();
        }


        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_parentWindow != null && _parentWindow is MainWindow)
            {
                MainWindow main = _parentWindow as MainWindow;
                // Runs for every close path, including success, failure and the close buttons, so
                // the flag is always cleared.
                main.registerIsActive = false;
            }
        }
    }
}
