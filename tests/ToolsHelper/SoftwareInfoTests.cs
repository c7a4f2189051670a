using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using Xunit;

namespace Tests.ToolsHelper
{
    /// <summary>
    /// The edition decision and version checks of SoftwareInfo. Its state is static, so every
    /// class that starts it shares one collection.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class SoftwareInfoTests : IDisposable
    {
        private const string MediaAppCommandKey = @"applications\iTunes.exe";

        public void Dispose()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(MediaAppCommandKey, false);
        }

        internal static SoftwareInfo StartAs(string programName, bool isPro)
        {
            Directory.CreateDirectory(ToolsHelperTestEnv.Root);
            SoftwareInfo.ProgramAppName = programName;
            SoftwareInfo.IsProProduct = isPro;
            SoftwareInfo info = SoftwareInfo.getInstence();
            // The first start may have been made for another edition by an earlier test.
            info.GetRegisterInfo();
            return info;
        }

        /// <summary>
        /// Installs a media app whose iTunes.dll carries the given file version where the program
        /// looks for it, then lets SoftwareInfo read the installed version again.
        /// </summary>
        private static void InstallMediaApp(string fileVersion)
        {
            string dir = Path.Combine(ToolsHelperTestEnv.Root, "MediaApp" + fileVersion, "iTunes");
            Directory.CreateDirectory(dir);
            AssemblyBuilder dll = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("iTunes"), AssemblyBuilderAccess.Save, dir);
            dll.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyFileVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { fileVersion }));
            dll.DefineVersionInfoResource();
            dll.DefineDynamicModule("iTunes.dll", "iTunes.dll");
            dll.Save("iTunes.dll");
            using (RegistryKey command = Registry.ClassesRoot.CreateSubKey(MediaAppCommandKey + @"\shell\open\command"))
            {
                command.SetValue("", "\"" + dir + "\\iTunes.exe\"");
            }
            typeof(SoftwareInfo).GetMethod("GetSystemiTunesVersion", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void FreeEditionIsFreeUnregisteredAndWithoutPaidFeatures()
        {
            // A first start: the registration ini is written anew for this edition.
            Directory.CreateDirectory(ToolsHelperTestEnv.Root);
            File.Delete(Path.Combine(CommonTools.GetRegisterIniFolderPath(), "ConfigReg.ini"));
            SoftwareInfo info = StartAs("Phone Trans", false);

            Assert.True(SoftwareInfo.IsFreeProgram());
            Assert.False(SoftwareInfo.IsConvertMedia());
            Assert.False(SoftwareInfo.IsRegister);
            Assert.False(info.IsSupportConverter);
            Assert.False(info.IsSupportiTunesLib);
            Assert.Equal(1, SoftwareInfo.GetProductType());
            string ini = info.GetRegIniFilePath();
            Assert.Equal("PhoneTrans", CommonTools.GetIniValue(ini, "PhoneTrans", "AppName"));
            Assert.Equal("False", CommonTools.GetIniValue(ini, "PhoneTrans", "IsProProduct"));
        }

        [Fact]
        public void PaidEditionStaysUnregisteredWhateverSerialNumberTheIniHolds()
        {
            SoftwareInfo info = StartAs("PodTransPro", true);
            Assert.False(SoftwareInfo.IsFreeProgram());
            Assert.True(SoftwareInfo.IsConvertMedia());
            Assert.True(info.IsSupportiTunesLib);
            Assert.Equal(2, SoftwareInfo.GetProductType());
            Assert.False(SoftwareInfo.IsRegister);

            Win32API.WritePrivateProfileString("PodTrans_Pro", "SerialNumber", "ABCD-EFGH-IJKL-MNOP", info.GetRegIniFilePath());
            info.GetRegisterInfo();

            Assert.False(SoftwareInfo.IsRegister);
            Assert.Equal("", SoftwareInfo.SearchAndReplaceLicense(AppNameEnum.PodTrans_Pro, "ABCD-EFGH-IJKL-MNOP"));
        }

        [Fact]
        public void SectionOfAnotherEditionIsResetWithItsUseCount()
        {
            SoftwareInfo info = StartAs("AnyTrans", true);
            string ini = info.GetRegIniFilePath();
            Win32API.WritePrivateProfileString("AnyTrans", "AppName", "PodTrans", ini);
            Win32API.WritePrivateProfileString("AnyTrans", "UsingTimesCount", "7", ini);

            info.GetRegisterInfo();

            Assert.False(SoftwareInfo.IsRegister);
            Assert.Equal("AnyTrans", CommonTools.GetIniValue(ini, "AnyTrans", "AppName"));
            Assert.Equal("0", CommonTools.GetIniValue(ini, "AnyTrans", "UsingTimesCount"));
            Assert.NotEqual("", CommonTools.GetIniValue(ini, "AnyTrans", "SoftData"));
        }

        [Fact]
        public void MediaAppVersionIsCheckedAgainstTheEditionRange()
        {
            SoftwareInfo info = StartAs("AnyTrans", false);

            InstallMediaApp("8.2.1.6");
            Assert.Equal("8.2.1.6", info.SystemiTunesVersion);
            Assert.False(info.CheckiTunesIsSupportedBySoftware());

            InstallMediaApp("12.5.1.21");
            Assert.True(info.CheckiTunesIsSupportedBySoftware());
            Assert.False(info.CheckSoftwareIsNotSupportiTunesNew());

            // Above the edition's maximum only a registered copy may go on with its own copy of
            // the library, so an unregistered one is refused even with that file in place.
            File.WriteAllText(Path.Combine(CommonTools.GetAppDataTempPath(), "iTunes.dll"), "");
            InstallMediaApp("12.10.0.3");
            Assert.True(info.CheckSoftwareIsNotSupportiTunesNew());
        }

        [Fact]
        public void IosVersionIsSupportedUpToTheEditionMaximum()
        {
            SoftwareInfo info = StartAs("PhoneTrans", false);

            Assert.True(info.CheckSoftwareSupportIOS("9.3.5"));
            Assert.False(info.CheckSoftwareSupportIOS("10.0"));
        }
    }
}
