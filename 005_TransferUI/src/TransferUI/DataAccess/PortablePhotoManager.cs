/*
 * Picks a device back end by Windows version: on Windows XP (NT 5.1) it works through
 * DeviceCameraControl, and on any other version through DeviceManager. One shared instance is
 * created lazily and handed to callers. Loading devices runs on a named background thread and
 * returns at once. Deletion runs on the caller's thread and returns the list that the chosen back
 * end produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TransferUI.DataAccess.Photo.PhotoFromWin7;
using TransferUI.DataAccess.Photo.PhotoFromXP;

namespace TransferUI.DataAccess
{
    public class PortablePhotoManager
    {
        /// <summary>
        /// Created on the first getInstence call and returned on every later call, so all callers
        /// share one object.
        /// </summary>
        private static PortablePhotoManager _instence;

        public static PortablePhotoManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new PortablePhotoManager();
                return _instence;
            }

            return _instence;
        }

        public bool VerifySystemIsXp()
        {
            var isXp = false;

            // Only NT 5.1 counts as XP. For example, Vista (6.0) and Windows 7 (6.1) both take the
            // DeviceManager path.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major == 5
                && Environment.OSVersion.Version.Minor == 1)
            {
                isXp = true;
            }
            else
            {
                isXp = false;
            }

            return isXp;
        }

        public void LoadLocationPortableDevice()
        {
            // Enumerates devices off the calling thread, so the caller is not blocked. Nothing
            // here waits for the thread to finish or reports when it is done.
            Thread thread = new Thread(() =>
            {
                if (this.VerifySystemIsXp())
                {
                    var cameraControl = DeviceCameraControl.CreateInstence();
                    cameraControl.LoadConnectionDevices();

                }
                else
                {
                    DeviceManager.InitWindowsPortableDevics();
                }
            });

            thread.Name = "PortableDeviceThread";

            thread.Start();
        }

        public List<string> DeletePortableDeviceData(string serialNumber, List<string> RemovePhotos)
        {
            if (this.VerifySystemIsXp())
            {
                List<string> removePhotos;
                DeviceCameraControl cameraControl = DeviceCameraControl.CreateInstence();
                // On XP the serial number is not used. Only the photo list reaches the camera
                // control, converted to an array.
                removePhotos = cameraControl.DeleteDevicesPicture(RemovePhotos.ToArray());

                return removePhotos;

            }
            else
            {
                return DeviceManager.DeleteFiles(serialNumber, RemovePhotos);
            }
        }
    }
}
