using System;
using System.IO;
using System.Reflection;
using System.Text;
using Tests.ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;
using TransferUI.Utilities;
using Xunit;

namespace Tests.TransferUI.Register
{
    /// <summary>
    /// The trial of an unregistered copy as ProgramValidTools keeps it: encrypted counters in the
    /// edition's section of the register ini, counted down after transfers until a transfer is
    /// refused.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class TrialTests
    {
        private static ProgramValidTools Start()
        {
            SoftwareInfo info = SoftwareInfoTests.StartAs("PodTransPro", true);
            ProgramValidTools tools = new ProgramValidTools();
            tools.ConfigIniPath = ToolsHelperView.GetSoftwareConfigFile();
            tools.SectionName = info.ProgramBaseInfo.AppName.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(tools.ConfigIniPath));
            // A fresh trial: the section of earlier tests is dropped.
            foreach (string key in new[] { "RunTime", "IsTimeLimit", "LimitDays", "LimitItems", "FreeDays", "FreeItems", "IsExpiredForever" })
            {
                Win32API.WritePrivateProfileString(tools.SectionName, key, "", tools.ConfigIniPath);
            }
            return tools;
        }

        private static string Read(ProgramValidTools tools, string key)
        {
            StringBuilder value = new StringBuilder(2000);
            Win32API.GetPrivateProfileString(tools.SectionName, key, null, value, 2000, tools.ConfigIniPath);
            return value.ToString();
        }

        /// <summary>
        /// What the end of the start-up update check does on a first run: the limits it fetched
        /// become the full counters and are written.
        /// </summary>
        private static void WriteFirstRunLimits(ProgramValidTools tools)
        {
            foreach (string step in new[] { "SetProgramUseLimit", "WriteInitialUseLimitInfo" })
            {
                MethodInfo method = typeof(ProgramValidTools).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance);
                method.Invoke(tools, step == "SetProgramUseLimit" ? new object[] { false } : null);
            }
        }

        [Fact]
        public void FreeItemsAreKeptEncryptedAndCountedDownToTheRefusal()
        {
            ProgramValidTools tools = Start();
            tools.IsTimeLimit = false;
            tools.LimitItems = 3;
            WriteFirstRunLimits(tools);

            ProgramValidTools reread = new ProgramValidTools();
            reread.ConfigIniPath = tools.ConfigIniPath;
            reread.SectionName = tools.SectionName;
            reread.ReadConfigFileData();
            Assert.Equal(3, reread.FreeItems);
            Assert.False(reread.IsExpired);
            Assert.NotEqual("3", Read(tools, "FreeItems"));
            Assert.Equal("3", AESManage.AESDecrypt(Read(tools, "FreeItems"), true));

            // An import of 5 files is cut to the items left.
            Assert.Equal(new[] { "a", "b", "c" }, reread.CheckImportDeviceData(new[] { "a", "b", "c", "d", "e" }));
            Assert.True(reread.IsExceedLimit);

            // After each transfer the callers store what is left.
            reread.RecordTransFreeCount(reread.FreeItems - 2);
            Assert.Equal(1, reread.FreeItems);
            Assert.False(reread.IsExpired);
            reread.RecordTransFreeCount(reread.FreeItems - 4);
            Assert.Equal(0, reread.FreeItems);
            Assert.True(reread.IsExpired);
            Assert.Empty(reread.CheckImportDeviceData(new[] { "a" }));
        }

        [Fact]
        public void TrialDaysRunOutForGood()
        {
            ProgramValidTools tools = Start();
            tools.IsTimeLimit = true;
            tools.LimitDays = 7;
            tools.LimitItems = 50;
            tools.FreeDays = 7;
            WriteFirstRunLimits(tools);
            Win32API.WritePrivateProfileString(tools.SectionName, "RunTime", AESManage.AESEncrypt(DateTime.Now.AddDays(-10).ToString(), true), tools.ConfigIniPath);

            // Started again ten days after the first use.
            ProgramValidTools later = new ProgramValidTools();
            later.VerifyProgramValid();
            Assert.False(later.InitialUse);
            Assert.Equal(0, later.FreeDays);
            Assert.True(later.IsExpired);
            Assert.Equal("true", AESManage.AESDecrypt(Read(tools, "IsExpiredForever"), true));

            // Setting the clock back does not bring the trial back.
            Win32API.WritePrivateProfileString(tools.SectionName, "RunTime", AESManage.AESEncrypt(DateTime.Now.ToString(), true), tools.ConfigIniPath);
            ProgramValidTools reset = new ProgramValidTools();
            reset.VerifyProgramValid();
            Assert.Equal(0, reset.FreeDays);
            Assert.True(reset.IsExpired);
        }
    }
}
