using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers.Photo;
using CalrivioPodLib.Transfer.MediaOperate;
using CalrivioPodLib.Transfer.MediaTrans;
using ToolsHelper.Tool;
using TransferUI.Transfer.PrepareData;
using Xunit;

namespace Tests.TransferUI.Photos
{
    /// <summary>
    /// One stand-in device folder with two camera-roll photos (DCIM) and the albums "Trip" (one photo) and "Party" (two),
    /// connected through the device library stand-in.
    /// </summary>
    public class PhotoDeviceFixture : IDisposable
    {
        public const string Serial = "PHOTO-1";

        private readonly string _oldRoot;

        public PhotoDeviceFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "photo_devices_" + Guid.NewGuid().ToString("N"));
            DeviceFolder = Path.Combine(Root, Serial);
            Directory.CreateDirectory(DeviceFolder);
            File.WriteAllText(Path.Combine(DeviceFolder, "device.xml"),
                "<device><name>" + Serial + "</name><serial>" + Serial + "</serial><model>iPhone</model><version>9.3.2</version>" +
                "<capacity>17179869184</capacity><free>8589934592</free><jailbroken>false</jailbroken></device>");
            WriteFile("DCIM/100APPLE/IMG_0001.jpg", 10);
            WriteFile("DCIM/100APPLE/IMG_0002.jpg", 20);
            WriteFile("Photos/Trip/beach.jpg", 30);
            WriteFile("Photos/Party/cake.jpg", 40);
            WriteFile("Photos/Party/candles.jpg", 50);
            Save("photos", new List<NewPhoto>
            {
                new NewPhoto { Key = 1, FileName = "beach.jpg", OriginalName = "beach.jpg", FilePath = "Photos/Trip/beach.jpg", FileSize = 30 },
                new NewPhoto { Key = 2, FileName = "cake.jpg", OriginalName = "cake.jpg", FilePath = "Photos/Party/cake.jpg", FileSize = 40 },
                new NewPhoto { Key = 3, FileName = "candles.jpg", OriginalName = "candles.jpg", FilePath = "Photos/Party/candles.jpg", FileSize = 50 }
            });
            Save("albums", new List<NewPhotoAlbum>
            {
                new NewPhotoAlbum { Key = 1, Title = "Trip", AlbumType = AlbumTypeEnum.MyAlbum, PhotoKeys = new List<int> { 1 } },
                new NewPhotoAlbum { Key = 2, Title = "Party", AlbumType = AlbumTypeEnum.MyAlbum, PhotoKeys = new List<int> { 2, 3 } }
            });

            _oldRoot = Environment.GetEnvironmentVariable("DEVICE_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", Root);
            CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.SerialNumber);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end && Pod == null)
            {
                Thread.Sleep(50);
            }
        }

        public string Root { get; private set; }

        public string DeviceFolder { get; private set; }

        public IPod Pod
        {
            get { return CIPodManager.getInstence().GetCIPodByKey(Serial); }
        }

        private void WriteFile(string relativePath, int length)
        {
            string file = Path.Combine(DeviceFolder, relativePath.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Enumerable.Range(0, length).Select(i => (byte)(i + length)).ToArray());
        }

        private void Save<T>(string kind, List<T> records)
        {
            string file = Path.Combine(DeviceFolder, "Records", kind + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(typeof(List<T>)).Serialize(stream, records);
            }
        }

        public void Dispose()
        {
            CIPodManager.getInstence().DestoryCIPodByKey(Serial);
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", _oldRoot);
            try
            {
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The device calls the photo pages make (PhotoViewModel, PhotoAlbumViewModel): listing by album, the
    /// export copy, a new album with a photo imported into it, taking photos out of an album and the export error path.
    /// </summary>
    [Collection("DeviceStandIn")]
    public class PhotoTests : IClassFixture<PhotoDeviceFixture>
    {
        private readonly PhotoDeviceFixture _device;

        public PhotoTests(PhotoDeviceFixture device)
        {
            _device = device;
        }

        private PhotoManager LoadPhotos()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            PhotoManager photoManager = new PhotoManager();
            photoManager.LoadDevicePhotoData(pod);
            return photoManager;
        }

        /// <summary>Adds pictures to the device as ImportViewModel does for a photo page, into the album PhotoOperateInfo names.</summary>
        private void ImportPhotos(params string[] pictures)
        {
            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            prepare.InitPrepareData(_device.Pod, Nodes.photos);
            prepare.PrepareImportTracks(pictures);
            ManualResetEvent done = new ManualResetEvent(false);
            FileImporter importer = new FileImporter(_device.Pod, SyncCtrType.Add, Nodes.photos, prepare.PrepareTracks, 0);
            importer.FileProgressCompleteEvent += (messID, parms) => done.Set();
            importer.startProgress();
            Assert.True(done.WaitOne(20000));
        }

        private static List<string> Names(PhotoManager photoManager, NewPhotoAlbum album)
        {
            return photoManager.GetPhotoInfoByAlbum(album).Select(p => p.FileName).OrderBy(n => n).ToList();
        }

        [Fact]
        public void DevicePhotos_AreListedByAlbum()
        {
            PhotoManager photoManager = LoadPhotos();

            NewPhotoAlbum cameraRoll = photoManager.PhotoAlbumList.Single(a => a.AlbumType == AlbumTypeEnum.CameraRoll);
            NewPhotoAlbum trip = photoManager.PhotoAlbumList.Single(a => a.Title == "Trip");
            Assert.True(cameraRoll.IsDeviceAlbum);
            Assert.Equal(new List<string> { "IMG_0001.jpg", "IMG_0002.jpg" }, Names(photoManager, cameraRoll));
            Assert.False(trip.IsDeviceAlbum);
            Assert.Equal(new List<string> { "beach.jpg" }, Names(photoManager, trip));
        }

        [Fact]
        public void TwoPhotos_AreExportedToAPcFolder()
        {
            IPod pod = _device.Pod;
            PhotoManager photoManager = LoadPhotos();
            NewPhotoAlbum cameraRoll = photoManager.PhotoAlbumList.Single(a => a.AlbumType == AlbumTypeEnum.CameraRoll);
            string pcFolder = Path.Combine(_device.Root, "export_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pcFolder);

            foreach (NewPhoto photo in photoManager.GetPhotoInfoByAlbum(cameraRoll))
            {
                Assert.True(pod.FileSystem.FileExists(photo.FilePath));
                pod.FileSystem.CopyFileFromDevice(photo.FilePath, Path.Combine(pcFolder, DirectoryNameValidater.CorrectFileName(photo.FileName)));
            }

            Assert.Equal(new[] { "IMG_0001.jpg", "IMG_0002.jpg" }, Directory.GetFiles(pcFolder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Equal(File.ReadAllBytes(Path.Combine(_device.DeviceFolder, "DCIM", "100APPLE", "IMG_0002.jpg")),
                File.ReadAllBytes(Path.Combine(pcFolder, "IMG_0002.jpg")));
        }

        [Fact]
        public void ExportToAFolderThatCannotBeWritten_Fails()
        {
            IPod pod = _device.Pod;
            PhotoManager photoManager = LoadPhotos();
            NewPhoto photo = photoManager.GetPhotoInfoByAlbum(photoManager.PhotoAlbumList.Single(a => a.Title == "Trip")).Single();
            // A "folder" that is a file: nothing can be written under it, whoever runs the test.
            string notAFolder = Path.Combine(_device.Root, "not_a_folder.txt");
            File.WriteAllText(notAFolder, "");

            Assert.ThrowsAny<IOException>(() => pod.FileSystem.CopyFileFromDevice(photo.FilePath, Path.Combine(notAFolder, photo.FileName)));
        }

        [Fact]
        public void PhotoDeletedFromItsOnlyAlbum_LeavesTheDevice()
        {
            IPod pod = _device.Pod;
            PhotoManager photoManager = LoadPhotos();
            NewPhotoAlbum party = photoManager.PhotoAlbumList.Single(a => a.Title == "Party");
            NewPhoto cake = photoManager.GetPhotoInfoByAlbum(party).Single(p => p.FileName == "cake.jpg");
            ManualResetEvent completed = new ManualResetEvent(false);
            List<string> errors = new List<string>();

            AbstractProcedure procedure = new DeletePhotos(pod, photoManager, party.Key, new List<int> { cake.Key });
            procedure.ProcedureErrorEvent += (messID, parms) => errors.Add(messID);
            procedure.ProcedureCompeleteEvent += (messID, parms) => completed.Set();
            procedure.StartProcedure();

            Assert.True(completed.WaitOne(20000));
            Assert.Empty(errors);
            Assert.False(File.Exists(cake.FilePath));
            PhotoManager reloaded = LoadPhotos();
            Assert.Equal(new List<string> { "candles.jpg" }, Names(reloaded, reloaded.PhotoAlbumList.Single(a => a.Title == "Party")));
        }

        [Fact]
        public void PhotoImportedIntoANewAlbum_IsListedThereUntilDeleted()
        {
            IPod pod = _device.Pod;
            string picture = Path.Combine(_device.Root, "sunset.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3, 4 });
            // As PhotoAlbumViewModel imports into an album just added (AddPhotoAlbumCommand: key -1000).
            PhotoOperateInfo operateInfo = PhotoOperateInfo.getInstence();
            operateInfo.AlbumKey = -1000;
            operateInfo.AlbumName = "Holiday";
            ImportPhotos(picture);

            PhotoManager photoManager = LoadPhotos();
            NewPhotoAlbum holiday = photoManager.PhotoAlbumList.Single(a => a.Title == "Holiday");
            NewPhoto sunset = photoManager.GetPhotoInfoByAlbum(holiday).Single();
            Assert.Equal("sunset.jpg", sunset.FileName);

            ManualResetEvent deleted = new ManualResetEvent(false);
            AbstractProcedure procedure = new DeletePhotos(pod, photoManager, holiday.Key, new List<int> { sunset.Key });
            procedure.ProcedureCompeleteEvent += (messID, parms) => deleted.Set();
            procedure.StartProcedure();
            Assert.True(deleted.WaitOne(20000));
            PhotoManager reloaded = LoadPhotos();
            Assert.Empty(reloaded.PhotoAlbumList.Where(a => a.Title == "Holiday").SelectMany(a => reloaded.GetPhotoInfoByAlbum(a)));
        }

        /// <summary>
        /// The Photo Library page (PhotoViewModel.AddCommandMethod) adds into a new album named after the page
        /// when the device has no photo-library album, and lists the photo-library albums only.
        /// </summary>
        [Fact]
        public void PhotosAddedOnThePhotoLibraryPage_AreListedThere()
        {
            string folder = Path.Combine(_device.Root, "library_pictures");
            Directory.CreateDirectory(folder);
            string first = Path.Combine(folder, "lake.jpg");
            string second = Path.Combine(folder, "hills.jpg");
            File.WriteAllBytes(first, new byte[] { 5, 6, 7 });
            File.WriteAllBytes(second, new byte[] { 8, 9 });
            Assert.Empty(LoadPhotos().PhotoAlbumList.Where(a => a.AlbumType == AlbumTypeEnum.PhotoLibrary));
            PhotoOperateInfo operateInfo = PhotoOperateInfo.getInstence();
            operateInfo.AlbumKey = -1000;
            operateInfo.AlbumName = "Photo Library";
            operateInfo.AlbumType = AlbumTypeEnum.PhotoLibrary;
            ImportPhotos(first, second);

            PhotoManager photoManager = LoadPhotos();
            NewPhotoAlbum library = photoManager.PhotoAlbumList.Single(a => a.AlbumType == AlbumTypeEnum.PhotoLibrary);
            Assert.Equal(new List<string> { "hills.jpg", "lake.jpg" }, Names(photoManager, library));
        }
    }
}
