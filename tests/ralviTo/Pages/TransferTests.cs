using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using IPhoneConnector;
using ralviTo.Classes.BooksPlist;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.ProgressMessage;
using SymeVex.TreeModel;
using Tests.ToolsHelper;
using ToolsHelper.RegisterInfo;
using Xunit;
using Nodes = ralviTo.Classes.NodeType.Nodes;

namespace Tests.ralviTo.Pages
{
    /// <summary>
    /// Two stand-in devices on iOS 4, so the media pages take FileImporter (one for the transfers,
    /// one whose unregistered import quota is nearly used up), and one on iOS 9, which syncs
    /// through the sync service.
    /// </summary>
    public class RalviToDeviceFixture : IDisposable
    {
        private readonly string _oldRoot;

        public RalviToDeviceFixture()
        {
            string run = Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            Serial = "RALVITO-" + run;
            QuotaSerial = "RALQUOTA-" + run;
            Ios9Serial = "RALIOS9-" + run;
            Root = Path.Combine(Path.GetTempPath(), "ralvito_devices_" + run);
            foreach (string serial in new[] { Serial, QuotaSerial, Ios9Serial })
            {
                string deviceFolder = Path.Combine(Root, serial);
                Directory.CreateDirectory(deviceFolder);
                File.WriteAllText(Path.Combine(deviceFolder, "device.xml"),
                    "<device><name>" + serial + "</name><serial>" + serial + "</serial><model>iPhone</model><version>" +
                    (serial == Ios9Serial ? "9.3.2" : "4.3.5") + "</version>" +
                    "<capacity>17179869184</capacity><free>8589934592</free><jailbroken>false</jailbroken></device>");
            }
            _oldRoot = Environment.GetEnvironmentVariable("DEVICE_STANDIN_ROOT");
            Environment.SetEnvironmentVariable("DEVICE_STANDIN_ROOT", Root);
            CIPodConnect.GetInstance().ConnectedAllIPod(IPodLoadAction.SerialNumber);
            DateTime end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end && (Pod(Serial) == null || Pod(QuotaSerial) == null || Pod(Ios9Serial) == null))
            {
                Thread.Sleep(50);
            }
        }

        public string Root { get; private set; }
        public string Serial { get; private set; }
        public string QuotaSerial { get; private set; }
        public string Ios9Serial { get; private set; }

        public CIPod Pod(string serial)
        {
            return CIPodManager.getInstence().GetCIPodByKey(serial);
        }

        public string NewFolder(string name)
        {
            string folder = Path.Combine(Root, "pc_" + name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void Dispose()
        {
            CIPodManager.getInstence().DestoryCIPodByKey(Serial);
            CIPodManager.getInstence().DestoryCIPodByKey(QuotaSerial);
            CIPodManager.getInstence().DestoryCIPodByKey(Ios9Serial);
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
    /// The transfers of ralviTo's pages, driven as the pages drive them (the progress window
    /// subscribes, calls startProgress and waits; delete runs as a procedure), on an unregistered
    /// paid edition.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class TransferTests : IClassFixture<RalviToDeviceFixture>
    {
        private readonly RalviToDeviceFixture _device;

        public TransferTests(RalviToDeviceFixture device)
        {
            _device = device;
            SoftwareInfoTests.StartAs("PodTransPro", true);
        }

        /// <summary>A playable PCM WAV file of the given number of samples.</summary>
        private static string WriteWav(string folder, string name, int samples)
        {
            string file = Path.Combine(folder, name);
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + samples * 2);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(samples * 2);
                for (int i = 0; i < samples; i++)
                {
                    writer.Write((short)(i * 37));
                }
            }
            return file;
        }

        private class Run
        {
            public bool Completed;
            public bool CloseFlag;
            public readonly List<string> Dialogs = new List<string>();
        }

        /// <summary>Subscribes as ProgressInfoFrm does, starts the job and waits for its thread.</summary>
        private static Run Start(AbstractProgress job)
        {
            Run run = new Run();
            job.Completed += (closeFlag, message) => { run.Completed = true; run.CloseFlag = closeFlag; };
            job.ProductLimitShowEvent += (pod, window) => run.Dialogs.Add(window);
            job.startProgress();
            if (job.th != null)
            {
                Assert.True(job.th.Join(TimeSpan.FromSeconds(60)));
            }
            return run;
        }

        private static List<TrackImportEntity> Entities(params string[] files)
        {
            return files.Select(f => new TrackImportEntity { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();
        }

        [Fact]
        public void TwoFilesImportedOntoTheDeviceAreExportedBackAndOneIsDeleted()
        {
            string pc = _device.NewFolder("media");
            string one = WriteWav(pc, "First Song.wav", 4000);
            string two = WriteWav(pc, "Second Song.wav", 6000);
            CIPod pod = _device.Pod(_device.Serial);

            // Other tests import onto the same device too.
            int imported = DeviceRegInfo.getInstence().CheckUsedTime(_device.Serial, RegKeyEnum.ImportNum);

            Run import = Start(new FileImporter(_device.Serial, Entities(one, two), Nodes.Category_Music, null));

            Assert.True(import.Completed);
            List<Track> tracks = pod.Tracks.FindAll(t => t.Title == "First Song" || t.Title == "Second Song");
            Assert.Equal(2, tracks.Count);
            foreach (Track track in tracks)
            {
                Assert.Equal(MediaType.Audio, track.MediaType);
                Assert.True(pod.FileSystem.FileExists(Path.Combine(pod.FileSystem.DriveLetter, track.FilePath)));
            }
            // The unregistered copy counts the two imports against this device.
            Assert.Equal(imported + 2, DeviceRegInfo.getInstence().CheckUsedTime(_device.Serial, RegKeyEnum.ImportNum));

            string back = _device.NewFolder("export");
            Run export = Start(new StandardExporter(_device.Serial, back, (IList)tracks, null));

            Assert.True(export.Completed);
            Assert.Equal(File.ReadAllBytes(one), File.ReadAllBytes(Path.Combine(back, "First Song.wav")));
            Assert.Equal(File.ReadAllBytes(two), File.ReadAllBytes(Path.Combine(back, "Second Song.wav")));
            Assert.Equal(2, DeviceRegInfo.getInstence().CheckUsedTime(_device.Serial, RegKeyEnum.ExportNum));

            // Delete from the media page: a DeleteTrack procedure run as MessageFrm runs it.
            Track gone = tracks.First(t => t.Title == "First Song");
            string goneFile = Path.Combine(_device.Root, _device.Serial, gone.FilePath);
            ManualResetEvent done = new ManualResetEvent(false);
            DeleteTrack delete = new DeleteTrack(new List<Track> { gone }, Nodes.Category_Music.ToString(), pod);
            delete.CompeleteProcedureEvent += message => done.Set();
            delete.StartProcedure();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Empty(pod.Tracks.FindAll(t => t.Title == "First Song"));
            Assert.Single(pod.Tracks.FindAll(t => t.Title == "Second Song"));
            Assert.False(File.Exists(goneFile));
        }

        [Fact]
        public void AFileImportedOnTheAudiobookPageIsListedThere()
        {
            string pc = _device.NewFolder("audiobook");
            string story = WriteWav(pc, "Long Story.wav", 4000);
            CIPod pod = _device.Pod(_device.Serial);

            // The media page hands its files on without a media type, so the page's node decides.
            Run import = Start(new FileImporter(_device.Serial, Entities(story), Nodes.Category_Audiobook, null));

            Assert.True(import.Completed);
            Assert.Equal(MediaType.Audiobook, pod.Tracks.FindAll(t => t.Title == "Long Story").Single().MediaType);
        }

        [Fact]
        public void ADeleteOnAnIos9DeviceCompletesAfterItsSync()
        {
            string pc = _device.NewFolder("ios9");
            string song = WriteWav(pc, "Nine Song.wav", 3000);
            CIPod pod = _device.Pod(_device.Ios9Serial);
            ManualResetEvent imported = new ManualResetEvent(false);
            AirSyncFileImporter import = new AirSyncFileImporter(_device.Ios9Serial, Entities(song), Nodes.Category_Music, null);
            import.Completed += (closeFlag, message) => imported.Set();
            import.startProgress();
            Assert.True(imported.WaitOne(TimeSpan.FromSeconds(30)));
            Track track = pod.Tracks.FindAll(t => t.Title == "Nine Song").Single();

            ManualResetEvent done = new ManualResetEvent(false);
            DeleteTrack delete = new DeleteTrack(new List<Track> { track }, Nodes.Category_Music.ToString(), pod);
            delete.CompeleteProcedureEvent += message => done.Set();
            delete.StartProcedure();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            Assert.Empty(pod.Tracks.FindAll(t => t.Title == "Nine Song"));
        }

        [Fact]
        public void AFolderOfTheFileSystemExportsAsAFolder()
        {
            string docs = Path.Combine(_device.Root, _device.Serial, "Docs");
            Directory.CreateDirectory(Path.Combine(docs, "Notes"));
            File.WriteAllText(Path.Combine(docs, "readme.txt"), "top");
            File.WriteAllText(Path.Combine(docs, "Notes", "day.txt"), "inner");
            IPhone phone = (IPhone)_device.Pod(_device.Serial).FileSystem.GetProvider();
            // The file system page exports a listed item as a folder when its type is Directory.
            IPhoneFileInfo listed = phone.GetItemsInDirectory("/", DirectoryItems.All).Single(i => i.Name == "Docs");
            PropertyNodeItem item = new PropertyNodeItem { Path = listed.Path, Name = listed.Name, IsFolder = listed.Type == FileType.Directory };
            string back = _device.NewFolder("folders");

            Run export = Start(new FileSystemExporter(_device.Serial, back, new List<PropertyNodeItem> { item }, false));

            Assert.True(export.Completed);
            Assert.Equal("top", File.ReadAllText(Path.Combine(back, "Docs", "readme.txt")));
            Assert.Equal("inner", File.ReadAllText(Path.Combine(back, "Docs", "Notes", "day.txt")));
        }

        [Fact]
        public void FilesWhoseNamesAreTakenInTheExportFolderAreExportedUnderNumberedNames()
        {
            string dots = Path.Combine(_device.Root, _device.Serial, "Dots");
            Directory.CreateDirectory(dots);
            File.WriteAllText(Path.Combine(dots, ".profile"), "new profile");
            File.WriteAllText(Path.Combine(dots, "Live [Tour].txt"), "new live");
            string back = _device.NewFolder("collisions");
            File.WriteAllText(Path.Combine(back, ".profile"), "old profile");
            File.WriteAllText(Path.Combine(back, "Live [Tour].txt"), "old live");
            List<PropertyNodeItem> items = new List<PropertyNodeItem>
            {
                new PropertyNodeItem { Path = "/Dots/.profile", Name = ".profile", IsFolder = false },
                new PropertyNodeItem { Path = "/Dots/Live [Tour].txt", Name = "Live [Tour].txt", IsFolder = false },
            };

            Run export = Start(new FileSystemExporter(_device.Serial, back, items, false));

            Assert.True(export.Completed);
            Assert.Equal("old profile", File.ReadAllText(Path.Combine(back, ".profile")));
            Assert.Equal("new profile", File.ReadAllText(Path.Combine(back, ".profile[1]")));
            Assert.Equal("old live", File.ReadAllText(Path.Combine(back, "Live [Tour].txt")));
            Assert.Equal("new live", File.ReadAllText(Path.Combine(back, "Live [Tour][1].txt")));
        }

        [Fact]
        public void ABookIsImportedWithItsEntryInTheDeviceBookList()
        {
            string pc = _device.NewFolder("books");
            string pdf = Path.Combine(pc, "Field Guide.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
            CIPod pod = _device.Pod(_device.Serial);

            Run import = Start(new BookFileImporter(new[] { pdf }, _device.Serial, null));

            Assert.True(import.Completed);
            Track book = pod.Tracks.FindAll(t => t.MediaType == MediaType.Pdf && t.Title == "Field Guide").Single();
            string plistCopy = Path.Combine(pc, "Books.plist");
            Assert.True(BookPlistReadWrite.getInstence().CopyPlistFromDevice(pod, plistCopy, Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist")));
            List<object> entries = (List<object>)BookPlistReadWrite.getInstence().ReadPlist(plistCopy)["Books"];
            Dictionary<string, object> entry = entries.Cast<Dictionary<string, object>>().Single(e => (string)e["Name"] == "Field Guide");
            Assert.Equal(book.DBId.ToString("X"), entry["Persistent ID"]);
            Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Path.Combine(_device.Root, _device.Serial, "Books", (string)entry["Path"])));
        }

        [Fact]
        public void ABookImportForADeviceNoLongerConnectedEndsAtOnce()
        {
            string pdf = Path.Combine(_device.NewFolder("unplugged"), "Field Notes.pdf");
            File.WriteAllText(pdf, "%PDF-1.4\n%%EOF\n");

            Run import = Start(new BookFileImporter(new[] { pdf }, "UNPLUGGED-" + _device.Serial, null));

            Assert.True(import.Completed && import.CloseFlag);
        }

        [Fact]
        public void ADeletedBookLeavesTheDeviceBookList()
        {
            string pc = _device.NewFolder("bookdelete");
            string[] pdfs = { Path.Combine(pc, "Old Manual.pdf"), Path.Combine(pc, "Trail Map.pdf") };
            foreach (string pdf in pdfs)
                File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj << /Type /Catalog >> endobj\ntrailer << /Root 1 0 R >>\n%%EOF\n");
            CIPod pod = _device.Pod(_device.Serial);
            Assert.True(Start(new BookFileImporter(pdfs, _device.Serial, null)).Completed);
            Track book = pod.Tracks.FindAll(t => t.Title == "Trail Map").Single();

            // Delete from the books page: a DeleteTrack procedure of the books category.
            ManualResetEvent done = new ManualResetEvent(false);
            DeleteTrack delete = new DeleteTrack(new List<Track> { book }, Nodes.Category_iBooks.ToString(), pod);
            delete.CompeleteProcedureEvent += message => done.Set();
            delete.StartProcedure();

            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
            string plistCopy = Path.Combine(pc, "Books.plist");
            Assert.True(BookPlistReadWrite.getInstence().CopyPlistFromDevice(pod, plistCopy, Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist")));
            List<object> entries = (List<object>)BookPlistReadWrite.getInstence().ReadPlist(plistCopy)["Books"];
            // The shortened list still reads, and of the two books it names the one left.
            Assert.Equal(new[] { "Old Manual" }, entries.Cast<Dictionary<string, object>>().Select(e => (string)e["Name"]).Where(n => n == "Old Manual" || n == "Trail Map"));
        }

        [Fact]
        public void AnUnregisteredImportStopsAtTheDeviceQuota()
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            DeviceRegInfo reg = DeviceRegInfo.getInstence();
            reg.GetDeviceRegInfoByKey(_device.QuotaSerial, true);
            reg.WriteImportNumByKey(_device.QuotaSerial, info.ImportNum - 1 - reg.CheckUsedTime(_device.QuotaSerial, RegKeyEnum.ImportNum));
            string pc = _device.NewFolder("quota");
            string one = WriteWav(pc, "Quota One.wav", 3000);
            string two = WriteWav(pc, "Quota Two.wav", 5000);
            CIPod pod = _device.Pod(_device.QuotaSerial);

            Run last = Start(new FileImporter(_device.QuotaSerial, Entities(one, two), Nodes.Category_Music, null));

            // One import was left: the first file goes on, the run stops before the second.
            Assert.Contains("InformationDuplicate", last.Dialogs);
            Assert.Equal(1, pod.Tracks.FindAll(t => t.Title.StartsWith("Quota")).Count);
            Assert.Equal(info.ImportNum, reg.CheckUsedTime(_device.QuotaSerial, RegKeyEnum.ImportNum));

            Run refused = Start(new FileImporter(_device.QuotaSerial, Entities(two), Nodes.Category_Music, null));

            Assert.Contains("Information", refused.Dialogs);
            Assert.True(refused.Completed && refused.CloseFlag);
            Assert.Equal(1, pod.Tracks.FindAll(t => t.Title.StartsWith("Quota")).Count);
        }
    }
}
