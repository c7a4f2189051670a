using System;
using System.Collections.Generic;
using System.IO;
using TransferUI.DataAccess;
using TransferUI.DataAccess.Photo.PhotoFromWin7;
using Xunit;

namespace Tests.TransferUI.Photos
{
    /// <summary>
    /// The photos of a camera (a stand-in device folder with three DCIM files) deleted through
    /// PortablePhotoManager, which off Windows XP works through the portable-device API (DeviceManager).
    /// </summary>
    [Collection("DeviceStandIn")]
    public class CameraPhotoTests : IDisposable
    {
        private const string Serial = "CAM-1";

        private readonly string _oldRoot;
        private readonly string _root;
        private readonly string _cameraRoll;

        public CameraPhotoTests()
        {
            _root = Path.Combine(Path.GetTempPath(), "camera_devices_" + Guid.NewGuid().ToString("N"));
            string device = Path.Combine(_root, Serial);
            _cameraRoll = Path.Combine(device, "DCIM", "100APPLE");
            Directory.CreateDirectory(_cameraRoll);
            File.WriteAllText(Path.Combine(device, "device.xml"),
                "<device><name>" + Serial + "</name><serial>" + Serial + "</serial><model>iPhone</model><version>9.3.2</version></device>");
            foreach (string name in new[] { "IMG_0001.JPG", "IMG_0002.JPG", "IMG_0003.MOV" })
            {
                File.WriteAllText(Path.Combine(_cameraRoll, name), name);
            }
            _oldRoot = Environment.GetEnvironmentVariable("DEVICE_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _root);
            // what PortablePhotoManager.LoadLocationPortableDevice runs on its thread off Windows XP
            DeviceManager.InitWindowsPortableDevics();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _oldRoot);
            DeviceManager.InitWindowsPortableDevics();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void DeletesTheNamedPhotosFromTheCamera()
        {
            List<string> deleted = PortablePhotoManager.getInstence().DeletePortableDeviceData("cam-1 ",
                new List<string> { "img_0001.jpg", "IMG_0003.MOV", "IMG_0009.JPG" });

            Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0003.MOV" }, deleted);
            Assert.Equal(new[] { Path.Combine(_cameraRoll, "IMG_0002.JPG") }, Directory.GetFiles(_cameraRoll));
        }

        [Fact]
        public void DeletesNothingFromAnotherDevice()
        {
            List<string> deleted = PortablePhotoManager.getInstence().DeletePortableDeviceData("CAM-2",
                new List<string> { "IMG_0001.JPG" });

            Assert.Null(deleted);
            Assert.Equal(3, Directory.GetFiles(_cameraRoll).Length);
        }
    }
}
