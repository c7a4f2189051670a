/*
 * The shared log of every part: each line goes, with its time and type, to one log file a day in
 * the ErrorLog folder under the app data path, the folder that the log window zips and sends.
 */
using System;
using System.IO;
using System.Text;
using ToolsHelper.Tool;

namespace ToolsHelper.SysLog
{
    public static class LogMessager
    {
        /// <summary>
        /// The parts spell the error type in several ways; all of them are written as given.
        /// </summary>
        public enum LogMessageType
        {
            Info,
            Debug,
            Warning,
            Error,
            ERROR,
            eError,
            Exception
        }

        private static readonly object _lockObj = new object();
        private static string _logFolder = null;
        private static bool _isIniting = false;

        /// <summary>
        /// Finds (and creates) the ErrorLog folder under the app data path; calling it again looks
        /// the folder up anew.
        /// </summary>
        public static void Init()
        {
            lock (_lockObj)
            {
                if (_isIniting)
                {
                    return;
                }
                _isIniting = true;
                try
                {
                    string appData = CommonTools.GetAPPDATAPath();
                    if (!string.IsNullOrEmpty(appData))
                    {
                        string logFolder = Path.Combine(appData, "ErrorLog");
                        if (!Directory.Exists(logFolder))
                        {
                            Directory.CreateDirectory(logFolder);
                        }
                        _logFolder = logFolder;
                    }
                }
                catch (System.Exception)
                {
                    _logFolder = null;
                }
                finally
                {
                    _isIniting = false;
                }
            }
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }

        public static void Write(string message)
        {
            Write(message, LogMessageType.Error);
        }

        public static void Write(string message, LogMessageType type)
        {
            lock (_lockObj)
            {
                if (_isIniting)
                {
                    // A line logged while the folder is being looked up has nowhere to go yet.
                    return;
                }
                if (string.IsNullOrEmpty(_logFolder) || !Directory.Exists(_logFolder))
                {
                    Init();
                }
                if (string.IsNullOrEmpty(_logFolder))
                {
                    return;
                }
                try
                {
                    string logFile = Path.Combine(_logFolder, string.Format("{0}.log", DateTime.Now.ToString("yyyy-MM-dd")));
                    string line = string.Format("{0} [{1}] {2}{3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), type, message, Environment.NewLine);
                    File.AppendAllText(logFile, line, Encoding.UTF8);
                }
                catch (System.Exception)
                {
                    // A log that cannot be written must not stop the caller.
                }
            }
        }
    }
}
