/*
 * Checks whether a connected device has Find My turned on or encrypted backups, and shows the
 * matching window on the WPF UI thread. Both windows are opened through Dispatcher.Invoke, which
 * blocks the calling thread until the delegate finishes. Prompt text comes from
 * LanguageResManager.GetResourceValue, so it follows the language dictionary merged at the time.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using WindowViewModel = TransferUI.ViewModel.WindowViewModel;

namespace TransferUI.Utilities
{
    /// <summary>
    /// the helpfer class for if device had opened the find my device function, 
    /// if device had enable the backup Encryption.
    /// </summary>
    public static class iCloudHelper
    {
        /// <summary>
        /// check the device if has opend find my device.
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        public static bool CheckDeviceOpenFindMyDevice(CalrivioPodLib.IPod ipod) 
        {
            // Returns false for a null device, for Find My turned off, or when no application is
            // running; true means the Find My window was shown and then closed.
            if (ipod == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("IPod Object Is Null.");
                return false;
            }
            if (ipod.iPhoneObject.IsOpenFindMyDevice())
            {
                if (System.Windows.Application.Current == null)
                {
                    return false;
                }
                // ShowDialog runs inside Invoke, so the caller waits until the user closes the
                // modal window.
                System.Windows.Application.Current.Dispatcher.Invoke(
                    (System.Action)(() =>
                    {
                        string productType = getDeviceFamily(ipod);
                        iCloudWindow window = new iCloudWindow(true, productType)
                        {
                            Owner = MainViewManager.getInstence().MainWindowObject,
                            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                        };
                        window.ShowDialog();
                    })
                );
                return true;
            }
            return false;
        }

        /// <summary>
        /// Maps the lowercased device family name to a display label by substring: "iphone" gives
        /// "iPhone", "ipad" gives "iPad", "ipod_touch" gives "iPod Touch", and any other family
        /// gives an empty string.
        /// </summary>
        private static string getDeviceFamily(CalrivioPodLib.IPod ipod) 
        {
            string productType = string.Empty;
            string productDevice = ipod.DeviceInfo.Family.ToString();
            productDevice = productDevice.ToLower();
            if (productDevice.Contains("iphone"))
            {
                productType = "iPhone";
            }
            else if (productDevice.Contains("ipad"))
            {
                productType = "iPad";
            }
            else if (productDevice.Contains("ipod_touch"))
            {
                productType = "iPod Touch";
            }
            return productType;
        }


        /// <summary>
        /// check the device's backup encryption is enabled.
        /// </summary>
        /// <param name="ipod"></param>
        /// <returns></returns>
        public static bool CheckDeviceBackupIsEncryption(CalrivioPodLib.IPod ipod) 
        {
            // Any exception from the device query is logged and reported as not encrypted.
            bool isEncryption = false;
            IPhoneConnector.IPhone phone = ipod.iPhoneObject;
            try
            {
                isEncryption = phone.GetDeviceBackUpEncryption();
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
            return isEncryption;
        }


        public static void OpenBackupEncryptionTips(CalrivioPodLib.IPod ipod, TransferUI.ViewModel.WindowViewModel.ResultEnum operationType) 
        {
            string deviceType = string.Empty;
            string promotContent = string.Empty;

            string productType = getDeviceFamily(ipod);
         
            // Builds the label shown in the prompt: a name "Kitchen" on an iPhone becomes "Kitchen
            // iPhone", a name already containing "iphone" in any case stays as it is, and an empty
            // family label leaves the name unchanged because every string contains "". An empty
            // name becomes "device".
            string nameDevice = ipod.DeviceInfo.DeviceName;
            if (!string.IsNullOrEmpty(nameDevice))
            {
                if (!nameDevice.ToLower().Contains(productType.ToLower()))
                {
                    nameDevice = nameDevice + " " + productType;
                }
                deviceType = nameDevice;
            }
            else
            {
                deviceType = "device";
            }
            // The resource string is used as a format with {0} for the device label; for operation
            // types other than Clone and Merge the prompt stays empty.
            if (operationType == WindowViewModel.ResultEnum.Clone)
            {
                promotContent = string.Format(LanguageResManager.GetResourceValue("Clone_id_37"), deviceType);
            }
            else if (operationType == WindowViewModel.ResultEnum.Merge)
            {
                promotContent = string.Format(LanguageResManager.GetResourceValue("Merge_id_17"), deviceType);
            }

            if (System.Windows.Application.Current == null)
            {
                return;
            }
            // The confirm window is created on the UI thread, with its title and cancel caption
            // also read from the language resources.
            System.Windows.Application.Current.Dispatcher.Invoke
               (
                   (System.Action)(() =>
                   {
                       string title = LanguageResManager.GetResourceValue("Clone_id_38");
                       string cancelBtnContent = LanguageResManager.GetResourceValue("Clone_uncheck_encrypt_backup");
                       ToolsHelperView.OpenConfirmWindow(promotContent, ButtonType.NoButton, title, cancelBtnContent);
                   })
               );
        }
    }
}
