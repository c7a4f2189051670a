using System;
using System.IO;
using Tests.ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using Xunit;

namespace Tests.ralviTo
{
    /// <summary>
    /// The checks ralviTo's Register window and its transfers rest on: a licence code sent as the
    /// Register window sends it is refused, and the per-device quota of an unregistered copy is
    /// counted and written back as the importers and exporters do it.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class RegistrationAndQuotaTests
    {
        [Fact]
        public void LicenceCodeFromTheRegisterWindowIsRefusedAndTheCopyStaysUnregistered()
        {
            SoftwareInfo info = SoftwareInfoTests.StartAs("PodTransPro", true);

            bool registered = RegisterClass.getInstence().WriteRegisterByLicence("  ABCD-EFGH-IJKL-MNOP  ".Trim());
            // The Register window reloads the registration state after a success; it must still
            // say "not registered".
            info.GetRegisterInfo();

            Assert.False(registered);
            Assert.False(SoftwareInfo.IsRegister);
            Assert.NotEqual(ProgramType.Free, info.ProgramBaseInfo.AppType);
        }

        [Fact]
        public void ImportsAreCountedPerDeviceAndRefusedAtTheEditionLimit()
        {
            SoftwareInfo info = SoftwareInfoTests.StartAs("PodTransPro", true);
            DeviceRegInfo reg = DeviceRegInfo.getInstence();
            string serial = "QUOTA" + Guid.NewGuid().ToString("N");
            string other = "OTHER" + Guid.NewGuid().ToString("N");

            // MainWindow makes the device's record when it connects.
            reg.GetDeviceRegInfoByKey(serial, true);
            // A finished import writes back its success count; the next one reads the sum.
            reg.WriteImportNumByKey(serial, info.ImportNum - 2);
            int used = reg.CheckUsedTime(serial, RegKeyEnum.ImportNum);
            Assert.Equal(info.ImportNum - 2, used);
            Assert.False(IsRefused(info, 1, used, reg.CheckUsedTime(serial, RegKeyEnum.ExportNum)));
            Assert.True(IsRefused(info, 2, used, reg.CheckUsedTime(serial, RegKeyEnum.ExportNum)));

            reg.WriteImportNumByKey(serial, 2);
            Assert.Equal(info.ImportNum, reg.CheckUsedTime(serial, RegKeyEnum.ImportNum));
            // The Information window shows what is left for the device.
            Assert.Equal(0, info.ImportNum - reg.GetDeviceRegInfoByKey(serial, true).ImportNum);
            // Exports and other devices keep their own counts.
            Assert.Equal(0, reg.CheckUsedTime(serial, RegKeyEnum.ExportNum));
            Assert.Equal(0, reg.CheckUsedTime(other, RegKeyEnum.ImportNum));
        }

        [Fact]
        public void AnUnreadableCountRefusesTheTransfer()
        {
            SoftwareInfo info = SoftwareInfoTests.StartAs("PodTransPro", true);
            DeviceRegInfo reg = DeviceRegInfo.getInstence();
            string serial = "BROKEN" + Guid.NewGuid().ToString("N");
            reg.GetDeviceRegInfoByKey(serial, true);
            Win32API.WritePrivateProfileString(serial, RegKeyEnum.ExportNum.ToString(), "x1", Path.Combine(CommonTools.GetRegisterFolderPath(), "DeviceReg.ini"));

            int exported = reg.CheckUsedTime(serial, RegKeyEnum.ExportNum);
            reg.WriteExportNumByKey(serial, 5);

            Assert.Equal(-1, exported);
            Assert.True(IsRefused(info, 0, reg.CheckUsedTime(serial, RegKeyEnum.ImportNum), exported));
            // Writing back does not turn a broken count into a fresh quota.
            Assert.Equal(-1, reg.CheckUsedTime(serial, RegKeyEnum.ExportNum));
        }

        /// <summary>
        /// The refusal rule of ralviTo's importers (FileImporter, BookFileImporter) for an
        /// unregistered copy, with the counts they read through CheckUsedTime.
        /// </summary>
        private static bool IsRefused(SoftwareInfo software, int successcount, int deviceImportNum, int deviceExportNum)
        {
            return !SoftwareInfo.IsRegister && (successcount + deviceImportNum >= software.ImportNum || deviceExportNum == -1 || deviceImportNum == -1);
        }
    }
}
