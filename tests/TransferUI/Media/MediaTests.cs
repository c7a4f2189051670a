using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Transfer.MediaOperate;
using CalrivioPodLib.Transfer.MediaTrans;
using ToolsHelper.Plist;
using ToolsHelper.Tool;
using TransferUI.DataAccess;
using TransferUI.Transfer.PrepareData;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI.Media
{
    /// <summary>An empty stand-in device folder, connected through the device library stand-in.</summary>
    public class MediaDeviceFixture : IDisposable
    {
        public const string Serial = "MEDIA-1";

        private readonly string _oldRoot;

        public MediaDeviceFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "media_devices_" + Guid.NewGuid().ToString("N"));
            string deviceFolder = Path.Combine(Root, Serial);
            Directory.CreateDirectory(deviceFolder);
            File.WriteAllText(Path.Combine(deviceFolder, "device.xml"),
                "<device><name>" + Serial + "</name><serial>" + Serial + "</serial><model>iPhone</model><version>9.3.2</version>" +
                "<capacity>17179869184</capacity><free>8589934592</free><jailbroken>false</jailbroken></device>");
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

        public IPod Pod
        {
            get { return CIPodManager.getInstence().GetCIPodByKey(Serial); }
        }

        public string NewFolder(string name)
        {
            string folder = Path.Combine(Root, name);
            Directory.CreateDirectory(folder);
            return folder;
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
    /// The jobs of the media and playlist pages through what their view models call: PrepareImport and the
    /// importer (ImportViewModel), the export copy with its file names (MediaViewModel), the playlist changes
    /// and the playlist list (PlaylistViewModel, PlaylistRepository).
    /// </summary>
    [Collection("DeviceStandIn")]
    public class MediaTests : IClassFixture<MediaDeviceFixture>
    {
        private readonly MediaDeviceFixture _device;

        public MediaTests(MediaDeviceFixture device)
        {
            _device = device;
        }

        /// <summary>A playable PCM WAV file of the given number of samples.</summary>
        internal static string WriteWav(string folder, string name, int samples)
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

        /// <summary>A two-second MP4 holding only its file type and movie header boxes.</summary>
        private static string WriteMp4(string folder, string name)
        {
            Func<string, byte[], byte[]> box = (type, body) =>
            {
                int length = body.Length + 8;
                return new[] { (byte)(length >> 24), (byte)(length >> 16), (byte)(length >> 8), (byte)length }
                    .Concat(Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
            };
            byte[] movieHeader = new byte[100];
            movieHeader[14] = 0x03; movieHeader[15] = 0xE8; // time scale 1000
            movieHeader[18] = 0x07; movieHeader[19] = 0xD0; // duration 2000
            byte[] fileType = Encoding.ASCII.GetBytes("isom").Concat(new byte[] { 0, 0, 2, 0 }).Concat(Encoding.ASCII.GetBytes("isommp41")).ToArray();
            string file = Path.Combine(folder, name);
            File.WriteAllBytes(file, box("ftyp", fileType).Concat(box("moov", box("mvhd", movieHeader))).ToArray());
            return file;
        }

        private static Dictionary<string, StateType> Prepare(IPod pod, string[] files, Nodes node = Nodes.MediaMusic)
        {
            Dictionary<string, StateType> states = new Dictionary<string, StateType>();
            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            prepare.InitPrepareData(pod, node);
            prepare.TrackPrepareCompleteEvent += (prepareObject, state) => states[((NewTrack)prepareObject).FilePath] = state;
            prepare.PrepareImportTracks(files);
            return states;
        }

        private static void Import(IPod pod, List<NewTrack> tracks)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            FileImporter importer = new FileImporter(pod, SyncCtrType.Add, Nodes.MediaMusic, tracks, 0);
            importer.FileProgressCompleteEvent += (messID, parms) => done.Set();
            importer.startProgress();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
        }

        private static void RunProcedure(AbstractProcedure procedure)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            procedure.ProcedureCompeleteEvent += (messID, parms) => done.Set();
            procedure.StartProcedure();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void ImportTwoFiles_ThenExportToPC_NamesAreMadeUnique()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string first = WriteWav(_device.NewFolder("pc_a"), "song.wav", 400);
            string second = WriteWav(_device.NewFolder("pc_b"), "song.wav", 800);

            Prepare(pod, new[] { first, second });
            PrepareImport prepare = PrepareImport.getInstence();
            Assert.Equal(2, prepare.PrepareTracks.Count);
            Assert.All(prepare.PrepareTracks, t => Assert.Equal(MediaType.Audio, t.DBMediaType));
            Import(pod, new List<NewTrack>(prepare.PrepareTracks));

            List<Track> songs = pod.Tracks.FindAll(t => t.Title == "song");
            Assert.Equal(2, songs.Count);

            // The copy MediaViewModel.DoTransfer makes of each selected track.
            string exportPath = _device.NewFolder("export_pc");
            foreach (Track track in songs.OrderBy(t => t.Size))
            {
                string devicePath = Path.Combine(pod.DriveLetter, track.FilePath.Replace("\\", "/"));
                string ext = Path.GetExtension(track.FilePath);
                string safeName = DirectoryNameValidater.CorrectFileName(track.Title);
                string destFullPath = Path.Combine(exportPath, safeName + ext);
                if (File.Exists(destFullPath))
                {
                    destFullPath = ToolsHelperView.GetNewFileName(exportPath, safeName, ext);
                }
                Assert.True(pod.FileSystem.FileExists(devicePath));
                pod.FileSystem.CopyFileFromDevice(devicePath, destFullPath);
            }

            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(exportPath, "song.wav")));
            Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(Path.Combine(exportPath, "song(1).wav")));
        }

        [Fact]
        public void UnreadableFile_IsReportedFailed_AndNotImported()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string folder = _device.NewFolder("pc_broken");
            string broken = Path.Combine(folder, "broken.mp3");
            File.WriteAllBytes(broken, new byte[] { 1, 2, 3 });
            string good = WriteWav(folder, "fine.wav", 300);
            string other = Path.Combine(folder, "notes.txt");
            File.WriteAllText(other, "not media");

            Dictionary<string, StateType> states = Prepare(pod, new[] { broken, good, other });

            Assert.Equal(StateType.Failed, states[broken]);
            Assert.Equal(StateType.Success, states[good]);
            Assert.Equal(StateType.NotSupport, states[other]);
            Assert.Equal(new[] { good }, PrepareImport.getInstence().PrepareTracks.Select(t => t.FilePath).ToArray());
        }

        [Fact]
        public void Books_GoInOnlyThroughTheBooksPage_AsBookKinds()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string folder = _device.NewFolder("pc_books");
            string epub = Path.Combine(folder, "novel.epub");
            string pdf = Path.Combine(folder, "manual.pdf");
            File.WriteAllText(epub, "epub content");
            File.WriteAllText(pdf, "pdf content");

            Assert.All(Prepare(pod, new[] { epub, pdf }).Values, state => Assert.Equal(StateType.NotSupport, state));

            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            prepare.InitPrepareData(pod, Nodes.MediaBooks);
            prepare.PrepareImportTracks(new[] { epub, pdf });
            Assert.Equal(2, prepare.PrepareTracks.Count);
            Import(pod, new List<NewTrack>(prepare.PrepareTracks));

            Assert.Equal(MediaType.Book, pod.Tracks.Find(t => t.Title == "novel").MediaType);
            Assert.Equal(MediaType.PdfBook, pod.Tracks.Find(t => t.Title == "manual").MediaType);
        }

        /// <summary>
        /// TrackRepository.GetTrackListByMediaType lists the TV-show page by kind 1024 and the lecture pages by
        /// 0x200000-0x200002 (and DeviceManageViewModel counts them so).
        /// </summary>
        [Fact]
        public void TvShowAndLectureFiles_GetTheKindsTheirPagesList()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string folder = _device.NewFolder("pc_tv");
            string episode = WriteMp4(folder, "episode.mp4");
            string lecture = WriteWav(folder, "lecture.wav", 500);

            Assert.Equal(StateType.Success, Prepare(pod, new[] { episode }, Nodes.MediaVideoPodcast)[episode]);
            Import(pod, new List<NewTrack>(PrepareImport.getInstence().PrepareTracks));
            Assert.Equal(StateType.Success, Prepare(pod, new[] { lecture }, Nodes.MediaiTunesU)[lecture]);
            Import(pod, new List<NewTrack>(PrepareImport.getInstence().PrepareTracks));

            Assert.Equal(1024, (int)pod.Tracks.Find(t => t.Title == "episode").MediaType);
            Assert.Equal(0x200001, (int)pod.Tracks.Find(t => t.Title == "lecture").MediaType);
        }

        /// <summary>The ringtone page lists what the device's Ringtones.plist names (MediaViewModel.ReadRingtonePlist).</summary>
        [Fact]
        public void AddedRingtone_IsListedInTheDevicesRingtonePlist()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string tone = WriteWav(_device.NewFolder("pc_tones"), "chime.wav", 300);
            Prepare(pod, new[] { tone }, Nodes.MediaMovies);
            Import(pod, new List<NewTrack>(PrepareImport.getInstence().PrepareTracks));

            Assert.True(pod.FileSystem.FileExists("/iTunes_Control/iTunes/Ringtones.plist"));
            string pcCopy = Path.Combine(_device.NewFolder("ringtone_temp"), "Ringtones.plist");
            pod.FileSystem.CopyFileFromDevice("/iTunes_Control/iTunes/Ringtones.plist", pcCopy);
            Dictionary<string, object> plist = (Dictionary<string, object>)PListReadWrite.readPlist(pcCopy);
            Dictionary<string, object> ringtones = (Dictionary<string, object>)plist["Ringtones"];
            string fileName = Assert.Single(ringtones.Keys);
            Assert.Equal("chime", ((Dictionary<string, object>)ringtones[fileName])["Name"]);
            Assert.True(pod.FileSystem.FileExists(pod.DriveLetter + "/iTunes_Control/Ringtones/" + fileName));
        }

        [Fact]
        public void Playlist_CreateRenameDelete()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            PlaylistRepository repository = PlaylistRepository.CreateInstence();

            RunProcedure(new PlaylistOperate(pod, "Road trip"));
            repository.InitPlaylistRepository(pod);
            Playlist created = repository.GetUserAddPlaylist().Single(p => p.Name == "Road trip");

            RunProcedure(new PlaylistOperate(pod, created.Id, "Night drive"));
            repository.InitPlaylistRepository(pod);
            Assert.Equal(new[] { "Night drive" }, repository.GetUserAddPlaylist().Where(p => p.Id == created.Id).Select(p => p.Name).ToArray());

            RunProcedure(new PlaylistOperate(pod, new List<long> { created.Id }, false));
            repository.InitPlaylistRepository(pod);
            Assert.DoesNotContain(repository.GetUserAddPlaylist(), p => p.Id == created.Id);
        }
    }
}
