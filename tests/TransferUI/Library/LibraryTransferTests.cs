using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CalrivioPodLib;
using CalrivioPodLib.CommonEnum;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Transfer.MediaTrans;
using Tests.TransferUI.Media;
using TransferUI.Model;
using TransferUI.Transfer.PrepareData;
using TransferUI.Utilities;
using Xunit;
using CommoniTunes = TransferUI.Utilities.CommoniTunes;

namespace Tests.TransferUI.Library
{
    /// <summary>
    /// Library tracks going to the device as the media-library tab sends them: the tracks read by CommoniTunes
    /// become ImportAppleFileModel records (iTunesLibraryViewModel), which ImportViewModel hands to
    /// PrepareImport and then to the importer.
    /// </summary>
    [Collection("iTunesAnalyze.Environment")]
    public class LibraryTransferTests : IClassFixture<MediaDeviceFixture>
    {
        private readonly MediaDeviceFixture _device;

        public LibraryTransferTests(MediaDeviceFixture device)
        {
            _device = device;
        }

        /// <summary>Loads a library listing the given files and returns its tracks as the tab's import records.</summary>
        private List<ImportAppleFileModel> LoadLibrary(params string[] files)
        {
            string music = _device.NewFolder("music_" + Guid.NewGuid().ToString("N"));
            string oldMusic = Environment.GetEnvironmentVariable("XDG_MUSIC_DIR");
            string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                LibraryTabTests.WriteLibrary(music,
                    string.Concat(files.Select((f, i) => LibraryTabTests.Track(i + 1, Path.GetFileNameWithoutExtension(f), f))), "");
                CommoniTunes common = CommoniTunes.getInstence();
                common.LoadiTunesLib(true);
                return common.Library.Tracks.OrderBy(t => t.Trackid).Select(t => new ImportAppleFileModel
                {
                    FilePath = t.Location, PlayCount = t.Playcount, Rating = t.Rating, LastPlayedInt = (uint)t.Lastplaydate
                }).ToList();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_MUSIC_DIR", oldMusic);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
            }
        }

        private static Dictionary<string, StateType> Prepare(IPod pod, List<ImportAppleFileModel> files)
        {
            Dictionary<string, StateType> states = new Dictionary<string, StateType>();
            PrepareImport prepare = PrepareImport.getInstence();
            prepare.OnDispose();
            prepare.InitPrepareData(pod, Nodes.MediaMusic);
            prepare.TrackPrepareCompleteEvent += (prepareObject, state) => states[((NewTrack)prepareObject).FilePath] = state;
            prepare.PrepareImportTracks(files);
            return states;
        }

        [Fact]
        public void TwoLibraryTracks_AreCopiedToTheDevice()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string media = _device.NewFolder("library_media");
            string first = MediaTests.WriteWav(media, "Morning.wav", 500);
            string second = MediaTests.WriteWav(media, "Evening.wav", 900);
            List<ImportAppleFileModel> files = LoadLibrary(first, second);
            Assert.Equal(new[] { first, second }, files.Select(f => f.FilePath).ToArray());

            Prepare(pod, files);
            List<NewTrack> tracks = new List<NewTrack>(PrepareImport.getInstence().PrepareTracks);
            Assert.Equal(2, tracks.Count);
            ManualResetEvent done = new ManualResetEvent(false);
            FileImporter importer = new FileImporter(pod, SyncCtrType.Add, Nodes.MediaMusic, tracks, 0);
            importer.FileProgressCompleteEvent += (messID, parms) => done.Set();
            importer.startProgress();
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(30)));

            string copies = _device.NewFolder("library_copies");
            foreach (string source in new[] { first, second })
            {
                string title = Path.GetFileNameWithoutExtension(source);
                CalrivioPodLib.Parsers.iTunesDB.Track onDevice = pod.Tracks.Single(t => t.Title == title);
                string copy = Path.Combine(copies, title + ".wav");
                pod.FileSystem.CopyFileFromDevice(Path.Combine(pod.DriveLetter, onDevice.FilePath.Replace("\\", "/")), copy);
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
            }
        }

        [Fact]
        public void LibraryTrackWithMissingFile_IsReportedFailed()
        {
            IPod pod = _device.Pod;
            Assert.NotNull(pod);
            string media = _device.NewFolder("library_missing");
            string kept = MediaTests.WriteWav(media, "Kept.wav", 300);
            string gone = Path.Combine(media, "Gone.wav");
            List<ImportAppleFileModel> files = LoadLibrary(kept, gone);

            Dictionary<string, StateType> states = Prepare(pod, files);

            Assert.Equal(StateType.Failed, states[gone]);
            Assert.Equal(StateType.Success, states[kept]);
            Assert.Equal(new[] { kept }, PrepareImport.getInstence().PrepareTracks.Select(t => t.FilePath).ToArray());
        }
    }
}
