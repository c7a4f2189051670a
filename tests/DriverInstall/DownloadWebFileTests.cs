using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DriverInstall.Utilities;
using Xunit;

namespace Tests.DriverInstall
{
    /// <summary>
    /// The download job's transfer: DownloadWebFile against a one-shot HTTP server on 127.0.0.1.
    /// </summary>
    public class DownloadWebFileTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "DriverInstallTests_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir))
            {
                Directory.Delete(_dir, true);
            }
        }

        /// <summary>Serves one request: headers announcing announcedLength, then body.</summary>
        private static int ServeOnce(byte[] body, long announcedLength, out Thread serverThread)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            serverThread = new Thread(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        StringBuilder request = new StringBuilder();
                        while (!request.ToString().Contains("\r\n\r\n"))
                        {
                            int b = stream.ReadByte();
                            if (b < 0)
                            {
                                break;
                            }
                            request.Append((char)b);
                        }
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream\r\nContent-Length: "
                            + announcedLength + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
                finally
                {
                    listener.Stop();
                }
            });
            serverThread.IsBackground = true;
            serverThread.Start();
            return port;
        }

        [Fact]
        public void DownloadsFileAndProgressReachesTheEnd()
        {
            byte[] body = new byte[300 * 1024];
            new Random(5).NextBytes(body);
            Thread server;
            int port = ServeOnce(body, body.Length, out server);
            string localPath = Path.Combine(_dir, "pack.exe");

            DownloadWebFile download = new DownloadWebFile();
            double lastValue = -1;
            string lastMessage = null;
            bool? checkedFile = null, completed = null;
            download.progressValue += v => lastValue = v;
            download.progressMessage += m => lastMessage = m;
            download.progressCompleted += (c, s, p) => { checkedFile = c; completed = s; };

            bool result = download.DownlodToPC(localPath, "http://127.0.0.1:" + port + "/pack.exe");
            server.Join(5000);

            Assert.True(result);
            Assert.Equal(body, File.ReadAllBytes(localPath));
            Assert.Equal(100.0, lastValue, 6);
            Assert.False(string.IsNullOrEmpty(lastMessage));
            Assert.True(checkedFile);
            Assert.True(completed);
        }

        [Fact]
        public void CutOffDownloadFailsAndLeavesNoFile()
        {
            // The server announces more bytes than it sends: the file is valid but the download is not complete.
            byte[] body = new byte[20 * 1024];
            Thread server;
            int port = ServeOnce(body, body.Length * 2, out server);
            string localPath = Path.Combine(_dir, "pack.exe");

            DownloadWebFile download = new DownloadWebFile();
            bool? checkedFile = null, completed = null;
            download.progressCompleted += (c, s, p) => { checkedFile = c; completed = s; };

            bool result = download.DownlodToPC(localPath, "http://127.0.0.1:" + port + "/pack.exe");
            server.Join(5000);

            Assert.False(result);
            Assert.True(checkedFile);
            Assert.False(completed);
            Assert.False(File.Exists(localPath));
        }

        [Fact]
        public void UnreachableAddressFailsCleanly()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string localPath = Path.Combine(_dir, "DownLoadXML.xml");

            DownloadWebFile download = new DownloadWebFile();
            bool? checkedFile = null, completed = null;
            string completedPath = null;
            download.progressCompleted += (c, s, p) => { checkedFile = c; completed = s; completedPath = p; };

            bool result = download.DownlodToPC(localPath, "http://127.0.0.1:" + closedPort + "/DownLoadXML.xml");

            Assert.False(result);
            Assert.False(checkedFile);
            Assert.False(completed);
            Assert.Equal(localPath, completedPath);
            Assert.False(File.Exists(localPath));
        }
    }
}
