/*
 * Shows a device's details as key/value rows taken from its DeviceDetailedViewModel data context
 * and lets the user export them. The clipboard and notepad buttons both go through
 * CreateDeviceDetailedFile, which writes every row to a per-device temp text file. The clipboard
 * button then copies that file's text, and the notepad button passes the file path to
 * ToolsHelperView.OpenWebPage. The copy command instead builds text from only the selected list
 * rows. Failures show a localized message and are logged rather than thrown.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CalrivioPodLib;
using System.IO;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using TransferUI.ViewModel.WindowViewModel;
using System.Windows.Input;
using TransferUI.Utilities;
namespace TransferUI.View.Windows
{
    /// <summary>
    /// DeviceDetailed.xaml 的交互逻辑
    /// </summary>
    public partial class DeviceDetailed : Window
    {
        public DeviceDetailed()
        {
            InitializeComponent();
            // The same title goes both into the custom title text block and into Window.Title, so
            // the taskbar shows it too.
            SetWindowTitle();
        }

        private void SetWindowTitle()
        {
            string windowTitle = ToolsHelperView.GetWindowTitle();
            this.window_Title.Text = windowTitle;
            this.Title = windowTitle;
        }
        private void WindowTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down, which is why it is called
            // from this handler.
            DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // The drop shadow is rebuilt on each activation change, with true while the window is
            // active and false when it is not.
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(true);
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            this.mainBorder.Effect = ToolsHelperView.CreateDropShadowEffect(false);
        }


        private void clipboardBtn_Click(object sender, RoutedEventArgs e)
        {
            // A null return, from missing data or a failed write, fails the File.Exists check, so
            // nothing is copied.
            string filePath = CreateDeviceDetailedFile();
            if (File.Exists(filePath))
            {
                CopyItemToClipboard(filePath);
            }
        }

        private void notepadBtn_Click(object sender, RoutedEventArgs e)
        {
            string filePath = CreateDeviceDetailedFile();
            if (File.Exists(filePath))
            {
                ToolsHelperView.OpenWebPage(filePath);
            }
        }
        /// <summary>
        /// 生成设备信息检测文档
        /// </summary>
        private string CreateDeviceDetailedFile()
        {
            DeviceDetailedViewModel deviceDetailedViewModel = this.DataContext as DeviceDetailedViewModel;
            // An empty or missing row list produces no file, and the method returns null.
            if (deviceDetailedViewModel.DetailedDatas == null || deviceDetailedViewModel.DetailedDatas.Count == 0)
            {
                return null;
            }
            IPod ipodObj = deviceDetailedViewModel.podObj;

            // The serial number selects a per-device temp folder. The file name is the device name
            // after CorrectFileName, then an underscore, the yyyyMMdd date and .txt, so a device
            // named Pod gives Pod_ plus eight digits and .txt.
            string uniqueID = ipodObj.DeviceInfo.SerialNumber;
            string temp = CommonTools.GetProgramTempPath(uniqueID);
            String ipodName = DirectoryNameValidater.CorrectFileName(ipodObj.DeviceInfo.DeviceName) + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";

            // A file from the same day is removed first. If this delete fails, the error is
            // ignored here, and the delete inside the try below raises it into the catch.
            if (File.Exists(Path.Combine(temp, ipodName)))
            {
                try
                {
                    File.Delete(Path.Combine(temp, ipodName));
                }
                catch { }
            }

            temp = Path.Combine(temp, ipodName);

            try
            {
                if (File.Exists(temp))
                {
                    File.Delete(temp);
                }
                // Each row becomes one line of the form Key: Value. The writer is closed before
                // returning, so the caller reads fully flushed text.
                using (FileStream dFile = new FileStream(temp, FileMode.Create, FileAccess.Write))
                {
                    StreamWriter sw = new StreamWriter(dFile);
                    foreach (DeviceDetailedModel model in deviceDetailedViewModel.DetailedDatas)
                    {
                        sw.WriteLine(model.KeyName + ": " + model.ValueText);
                    }
                    sw.Close();
                    dFile.Close();
                }
                return temp;
            }
            catch
            {
                // Any I/O failure shows and logs the localized message, and the method then falls
                // through to return null.
                string resValue = LanguageResManager.GetResourceValue("DeviceDetailed_id_3");
                ToolsHelperView.OpenMessageWindow(resValue);
                LogMessager.WriteInfo(resValue);
            }
            return null;

        }
        /// <summary>
        /// 拷贝文件到剪切板
        /// </summary>
        /// <param name="filePath">目标文件的绝对路径</param>
        private void CopyItemToClipboard(string filePath)
        {
            try
            {
                // Clipboard access or the file read can throw, so the failure is reported to the
                // user instead of propagating.
                Clipboard.Clear();
                Clipboard.SetText(File.ReadAllText(filePath));
            }
            catch
            {
                string resValue = LanguageResManager.GetResourceValue("DeviceDetailed_id_4");
                ToolsHelperView.OpenMessageWindow(resValue);
                LogMessager.WriteInfo(resValue);
            }
        }
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The copy command is always enabled, even when no rows are selected.
            e.CanExecute = true;
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CutCopyListViewData();
        }
        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {

        }
        private void CutCopyListViewData()
        {
            if (DataContainerListView.SelectedItems == null)
            {
                return;
            }
            // The new thread immediately dispatches the whole body back to the UI thread and waits
            // for it, because SelectedItems and the Clipboard must be used there. Lines use
            // Key:Value with no space and end in CRLF.
            System.Threading.ThreadStart ts = new System.Threading.ThreadStart(() =>
            {
                System.Text.StringBuilder builder = new StringBuilder();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (var model in DataContainerListView.SelectedItems)
                    {
                        DeviceDetailedModel deviceDetailedModel = model as DeviceDetailedModel;
                        builder.Append(deviceDetailedModel.KeyName);
                        builder.Append(":");
                        builder.Append(deviceDetailedModel.ValueText);
                        builder.Append("\r\n");
                    }
                    CopyToClipboard(builder, false);
                }));
            });
            System.Threading.Thread trd = new System.Threading.Thread(ts);
            trd.Start();
        }
        private void CopyToClipboard(StringBuilder builder, Boolean cut)
        {
            // The text is placed on the clipboard as Unicode text.
            Clipboard.SetText(builder.ToString(), TextDataFormat.UnicodeText);
        }
    }
}
