using System;
using System.IO;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI
{
    public class ToolsHelperViewTests : IDisposable
    {
        private readonly string _folder;

        public ToolsHelperViewTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "thv_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string Touch(string name)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, "x");
            return path;
        }

        [Fact]
        public void GetNewFileName_NeverNamesAnExistingFile()
        {
            Assert.Equal(Path.Combine(_folder, "song.mp3"), ToolsHelperView.GetNewFileName(_folder, "song", ".mp3"));

            Touch("song.mp3");
            Touch("song(1).mp3");
            Assert.Equal(Path.Combine(_folder, "song(2).mp3"), ToolsHelperView.GetNewFileName(_folder, "song", "mp3"));
        }

        [Fact]
        public void FilterLegalImportFiles_KeepsExistingFilesOfTheFilterKinds()
        {
            string mp3 = Touch("a.MP3");
            string m4a = Touch("b.m4a");
            string txt = Touch("c.txt");
            string missing = Path.Combine(_folder, "gone.mp3");

            string[] dialogFilter = ToolsHelperView.FilterLegalImportFiles(new[] { mp3, m4a, txt, missing }, "Supported files(*.mp3;*.m4a)|*.mp3;*.m4a");
            string[] dropRule = ToolsHelperView.FilterLegalImportFiles(new[] { mp3, txt, Touch("d.epub") }, "*.epub|*.pdf");

            Assert.Equal(new[] { mp3, m4a }, dialogFilter);
            Assert.Equal(new[] { Path.Combine(_folder, "d.epub") }, dropRule);
            Assert.Empty(ToolsHelperView.FilterLegalImportFiles(null, "*.mp3"));
        }

        [Fact]
        public void GetDateTimeFromTimeStamp1970_WithOffset_GivesTheDeviceClock()
        {
            DateTime time = ToolsHelperView.GetDateTimeFromTimeStamp1970(1000000000, 3600);

            Assert.Equal(new DateTime(2001, 9, 9, 2, 46, 40), new DateTime(time.Ticks));
        }

        [Fact]
        public void GetFileSizeString_PicksTheUnitAndRounds()
        {
            Assert.Equal("512 B", ToolsHelperView.GetFileSizeString(512, 2, true));
            Assert.Equal((1.5).ToString() + " KB", ToolsHelperView.GetFileSizeString(1536, 2, true));
            Assert.Equal((2.25).ToString() + " GB", ToolsHelperView.GetFileSizeString(2415919104L, 2, true));
            Assert.Equal("3", ToolsHelperView.GetFileSizeString(3L * 1024 * 1024, 0, false));
        }

        [Fact]
        public void GetTimeLength_ShowsHoursOnlyWhenThereAreAny()
        {
            Assert.Equal("3:05", ToolsHelperView.GetTimeLength(185u));
            Assert.Equal("1:01:01", ToolsHelperView.GetTimeLength(3661));
            Assert.Equal("0:02", ToolsHelperView.GetTimeLength(2500, "ms"));
        }
    }
}
