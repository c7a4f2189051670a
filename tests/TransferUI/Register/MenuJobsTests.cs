using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Tests.ToolsHelper;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using TransferUI.ViewModel.WindowViewModel;
using Xunit;

namespace Tests.TransferUI.Register
{
    /// <summary>
    /// The shell menu's registration, update check and send-log jobs, through the code the
    /// windows call.
    /// </summary>
    [Collection("SoftwareInfo")]
    public class MenuJobsTests
    {
        [Fact]
        public void LicenceCodeOfTheRegisterWindowIsRefused()
        {
            SoftwareInfo info = SoftwareInfoTests.StartAs("PodTransPro", true);

            // RegisterWindowViewModel.RegisterProduct trims and upper-cases the code, then asks.
            bool registered = ActivateTools.RegisterProgramData(" abcd-efgh-ijkl-mnop ".Trim().ToUpper());
            info.GetRegisterInfo();

            Assert.False(registered);
            Assert.False(SoftwareInfo.IsRegister);
            // Not free and not registered: the main window shows its register button.
            Assert.False(SoftwareInfo.IsFreeProgram());
        }

        [Fact]
        public void UpdateCheckOffersOnlyANewerVersion()
        {
            using (UpdateServer server = new UpdateServer())
            {
                UpdateViewModel newer = Check(server.Address + "new.xml");
                UpdateViewModel older = Check(server.Address + "old.xml");
                UpdateViewModel missing = Check(server.Address + "missing.xml");

                Assert.True(newer.IsNewVersion);
                Assert.Equal(new Version(2, 1, 0), newer.UpdateData.AppVersion);
                // The automatic check also hands the trial limits on to ProgramValidTools.
                Assert.True(newer.UpdateData.IsTimeLimit);
                Assert.Equal(5, newer.UpdateData.LimitDays);
                Assert.Equal(20, newer.UpdateData.LimitItems);
                Assert.Equal(new[] { "Faster transfers", "New device models" }, newer.UpdateData.ReleaseLogList.Single(l => l.Language == "en-US").Details);

                Assert.NotNull(older.UpdateData);
                Assert.False(older.IsNewVersion);

                Assert.Null(missing.UpdateData);
                Assert.False(missing.IsNewVersion);
            }
        }

        private static UpdateViewModel Check(string url)
        {
            UpdateViewModel updateVm = new UpdateViewModel();
            updateVm.UpdateUrl = url;
            updateVm.CurrentVersion = "1.0.0";
            bool? state = null;
            updateVm.UpdateCompleteEvent += s => state = s;
            updateVm.AutoGetSoftwareUpdateInfo();
            Assert.Equal(updateVm.UpdateData != null, state);
            return updateVm;
        }

        [Fact]
        public void LogPackageHoldsTheLogFiles()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sendlog_" + Guid.NewGuid().ToString("N"));
            try
            {
                // SendLogWinViewModel gathers the error logs and SoftwareData.txt in LogFile, then
                // packs that folder the way ZipFileOutPut does.
                string logFolder = Path.Combine(folder, "ErrorLog", "LogFile");
                Directory.CreateDirectory(Path.Combine(logFolder, "Device"));
                File.WriteAllText(Path.Combine(logFolder, "Log20261218.txt"), "error line");
                File.WriteAllText(Path.Combine(logFolder, "SoftwareData.txt"), "version 1.0.0");
                File.WriteAllText(Path.Combine(logFolder, "Device", "DeviceInfo.txt"), "serial");
                string zipPath = Path.Combine(folder, "logfile.zip");

                ZipClass.MakeZipFile(ZipClass.GetFiles(logFolder), zipPath, 6, null, null);

                using (ZipFile zip = ZipFile.Read(zipPath))
                {
                    Assert.Equal(new[] { "Device/DeviceInfo.txt", "Log20261218.txt", "SoftwareData.txt" },
                        zip.Entries.Select(e => e.FileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
                    using (MemoryStream stream = new MemoryStream())
                    {
                        zip["Log20261218.txt"].Extract(stream);
                        Assert.Equal("error line", Encoding.UTF8.GetString(stream.ToArray()));
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// The update address on this machine: new.xml offers 2.1.0, old.xml 0.9.0, anything else
        /// is not found.
        /// </summary>
        private sealed class UpdateServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly Thread _thread;

            public string Address { get; private set; }

            public UpdateServer()
            {
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Address = "http://127.0.0.1:" + port + "/";
                _listener.Prefixes.Add(Address);
                _listener.Start();
                _thread = new Thread(Serve) { IsBackground = true };
                _thread.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = _listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string name = context.Request.Url.AbsolutePath.TrimStart('/');
                    string body = name == "new.xml" ? Info("2.1.0") : name == "old.xml" ? Info("0.9.0") : null;
                    context.Response.StatusCode = body == null ? 404 : 200;
                    byte[] data = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.OutputStream.Write(data, 0, data.Length);
                    context.Response.Close();
                }
            }

            private static string Info(string version)
            {
                return "<UpdateInfo><ProductName>PodTrans Pro</ProductName><AppVersion>" + version + "</AppVersion>"
                    + "<ReleaseTime>2026-12-01</ReleaseTime><MustUpdate>false</MustUpdate>"
                    + "<IsTimeLimit>true</IsTimeLimit><LimitDays>5</LimitDays><LimitItems>20</LimitItems>"
                    + "<ReleaseLogList><ReleaseLog Language=\"en-US\" Url=\"http://127.0.0.1/download\">"
                    + "<Detail>Faster transfers</Detail><Detail>New device models</Detail></ReleaseLog></ReleaseLogList></UpdateInfo>";
            }

            public void Dispose()
            {
                _listener.Stop();
                _listener.Close();
            }
        }
    }
}
