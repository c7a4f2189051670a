using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using ToolsHelper.Plist;
using ToolsHelper.Tool;
using Xunit;

namespace Tests.ToolsHelper
{
    [Collection("SoftwareInfo")]
    public class CommonToolsTests
    {
        [Fact]
        public void FileFilterOfACategoryFollowsTheEdition()
        {
            SoftwareInfoTests.StartAs("PhoneTrans", false);
            Assert.Equal("*.mp3;*.m4a;*.m4b;*.m4r;*.m4p;", CommonTools.GetSupportFilterFile("Category_Music", true));

            SoftwareInfoTests.StartAs("PhoneTransPro", true);
            Assert.Contains("*.wav;", CommonTools.GetSupportFilterFile("Category_Music", true));
        }

        [Fact]
        public void PodcastFilterTakesVideoOnlyWhenTheDevicePlaysIt()
        {
            bool video;
            bool audio;
            Assert.Equal("*.mp3;", CommonTools.GetSupportFile("Category_PodCasts", out video, out audio, false));
            Assert.False(video);
            Assert.True(audio);

            Assert.Equal("*.mp3;*.m4a;*.m4v;", CommonTools.GetSupportFile("Category_PodCasts", out video, out audio, true));
            Assert.True(video);
        }

        [Fact]
        public void AvailablePathNumbersPastTakenNames()
        {
            string dir = Path.Combine(ToolsHelperTestEnv.Root, "available");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "song.mp3"), "");
            File.WriteAllText(Path.Combine(dir, "song(1).mp3"), "");

            Assert.Equal(Path.Combine(dir, "song(2).mp3"), CommonTools.GetAvailablePath(Path.Combine(dir, "song.mp3")));
            Assert.Equal(Path.Combine(dir, "new.mp3"), CommonTools.GetAvailablePath(Path.Combine(dir, "new.mp3")));
        }

        [Fact]
        public void FileSizeIsShownInTheLargestFittingUnit()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal("512B", CommonTools.GetFileSizeString(512, 2));
                Assert.Equal("1.5 KB", CommonTools.GetFileSizeString(1536, 2));
                Assert.Equal("2.25 MB", CommonTools.GetFileSizeString(2359296, 2));
                Assert.Equal("3 GB", CommonTools.GetFileSizeString(3221225472L, 2));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ExportSettingsComeBackWithTheirTypes()
        {
            string path = Path.Combine(ToolsHelperTestEnv.Root, "Settings.plist");
            Dictionary<string, object> settings = new Dictionary<string, object>();
            settings["IsExportAppOnlyToPC"] = true;
            settings["ExportCount"] = 12;
            settings["ExportPath"] = "C:\\Export";
            settings["Formats"] = new List<object> { "csv", "vcf" };
            PListReadWrite.writeBinary(settings, path);

            Dictionary<string, object> read = CommonTools.ReadExportSettingConfig(path);

            Assert.True((bool)read["IsExportAppOnlyToPC"]);
            Assert.Equal(12, (int)read["ExportCount"]);
            Assert.Equal("C:\\Export", read["ExportPath"]);
            Assert.Equal(new List<object> { "csv", "vcf" }, (List<object>)read["Formats"]);
        }
    }
}
