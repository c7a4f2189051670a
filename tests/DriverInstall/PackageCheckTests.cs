using System;
using System.IO;
using System.Text;
using ToolsHelper.Tool;
using Xunit;

namespace Tests.DriverInstall
{
    /// <summary>
    /// The MD5 check of a downloaded package, made as the view model makes it.
    /// </summary>
    public class PackageCheckTests
    {
        private static bool Md5Matches(string filepath, string md5)
        {
            return CommonTools.GetFileMd5(filepath).Trim().ToLower().Equals(md5.Trim().ToLower());
        }

        [Fact]
        public void Md5CheckPassesForTheListedFileAndFailsForAnother()
        {
            string filepath = Path.Combine(Path.GetTempPath(), "DriverInstallTests_" + Guid.NewGuid().ToString("N") + ".exe");
            try
            {
                File.WriteAllBytes(filepath, Encoding.ASCII.GetBytes("abc"));
                Assert.True(Md5Matches(filepath, " 900150983CD24FB0D6963F7D28E17F72 "));

                File.WriteAllBytes(filepath, Encoding.ASCII.GetBytes("abd"));
                Assert.False(Md5Matches(filepath, "900150983cd24fb0d6963f7d28e17f72"));
            }
            finally
            {
                File.Delete(filepath);
            }
        }
    }
}
