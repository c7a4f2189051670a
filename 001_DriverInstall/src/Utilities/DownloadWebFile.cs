using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using ToolsHelper.Tool;

namespace DriverInstall.Utilities
{
    /// <summary>
    /// 通过 HTTP 把网络文件下载到本地，报告速度、进度与已下载大小，可取消
    /// </summary>
    public class DownloadWebFile
    {
        /// <param name="checkedWebFileSuccess">服务器是否返回了有效文件</param>
        /// <param name="downloadSuccess">文件是否完整下载</param>
        /// <param name="filepath">本地文件路径</param>
        public delegate void ProgressCompleted(bool checkedWebFileSuccess, bool downloadSuccess, string filepath);
        /// <param name="rate">每秒字节数</param>
        public delegate void ProgressRate(long rate);
        /// <param name="value">已下载的百分比（0-100）</param>
        public delegate void ProgressValue(double value);
        /// <param name="value">已下载大小/总大小</param>
        public delegate void ProgressMessage(string value);

        public event ProgressCompleted progressCompleted;
        public event ProgressRate progressRate;
        public event ProgressValue progressValue;
        public event ProgressMessage progressMessage;

        private const int TimeoutMilliseconds = 30000;
        private volatile bool _isCancel;
        private volatile HttpWebRequest _request;

        /// <summary>
        /// 下载 url 到 localPath；下载完整才返回 true，否则删除不完整的文件
        /// </summary>
        public bool DownlodToPC(string localPath, string url)
        {
            _isCancel = false;
            bool checkedWebFileSuccess = false;
            bool downloadSuccess = false;
            try
            {
                string directory = Path.GetDirectoryName(localPath);
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = TimeoutMilliseconds;
                request.ReadWriteTimeout = TimeoutMilliseconds;
                _request = request;
                if (_isCancel)
                {
                    request.Abort();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    checkedWebFileSuccess = response.StatusCode == HttpStatusCode.OK;
                    if (checkedWebFileSuccess)
                    {
                        long totalBytes = response.ContentLength;
                        long receivedBytes = 0;
                        using (Stream webStream = response.GetResponseStream())
                        using (FileStream fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write))
                        {
                            byte[] buffer = new byte[8192];
                            long rateBytes = 0;
                            int lastPercent = -1;
                            Stopwatch rateWatch = Stopwatch.StartNew();
                            int count;
                            while (!_isCancel && (count = webStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                fileStream.Write(buffer, 0, count);
                                receivedBytes += count;
                                rateBytes += count;

                                if (rateWatch.ElapsedMilliseconds >= 1000)
                                {
                                    OnProgressRate(rateBytes * 1000 / rateWatch.ElapsedMilliseconds);
                                    rateBytes = 0;
                                    rateWatch.Restart();
                                }

                                if (totalBytes > 0)
                                {
                                    int percent = (int)(receivedBytes * 100 / totalBytes);
                                    if (percent != lastPercent)
                                    {
                                        lastPercent = percent;
                                        OnProgressValue(receivedBytes * 100.0 / totalBytes);
                                        OnProgressMessage(SizeMessage(receivedBytes, totalBytes));
                                    }
                                }
                            }
                        }

                        downloadSuccess = !_isCancel && (totalBytes < 0 || receivedBytes == totalBytes);
                        if (downloadSuccess && totalBytes < 0)
                        {
                            OnProgressValue(100);
                            OnProgressMessage(SizeMessage(receivedBytes, receivedBytes));
                        }
                    }
                }
            }
            catch (Exception)
            {
                downloadSuccess = false;
            }
            finally
            {
                _request = null;
            }

            if (!downloadSuccess)
            {
                try
                {
                    if (File.Exists(localPath))
                    {
                        File.Delete(localPath);
                    }
                }
                catch (Exception)
                {
                }
            }

            ProgressCompleted completed = progressCompleted;
            if (completed != null)
            {
                completed(checkedWebFileSuccess, downloadSuccess, localPath);
            }
            return downloadSuccess;
        }

        /// <summary>
        /// 取消正在进行的下载
        /// </summary>
        public void Cancel()
        {
            _isCancel = true;
            HttpWebRequest request = _request;
            if (request != null)
            {
                request.Abort();
            }
        }

        private static string SizeMessage(long receivedBytes, long totalBytes)
        {
            return string.Format("{0}/{1}", CommonTools.GetFileSizeString(receivedBytes, 2), CommonTools.GetFileSizeString(totalBytes, 2));
        }

        private void OnProgressRate(long rate)
        {
            ProgressRate handler = progressRate;
            if (handler != null)
            {
                handler(rate);
            }
        }

        private void OnProgressValue(double value)
        {
            ProgressValue handler = progressValue;
            if (handler != null)
            {
                handler(value);
            }
        }

        private void OnProgressMessage(string value)
        {
            ProgressMessage handler = progressMessage;
            if (handler != null)
            {
                handler(value);
            }
        }
    }
}
