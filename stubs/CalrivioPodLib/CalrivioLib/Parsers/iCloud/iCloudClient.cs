// Stand-in for the maker's device library: the cloud-backup sign-in service. It is not rebuilt: every
// sign-in is refused, so no cloud backup is ever listed or downloaded and the callers run their error paths.
using System;
using System.Collections.Generic;

namespace CalrivioLib.Parsers.iCloud
{
    public class iCloudClient
    {
        public delegate void DownloadStartHandler(long totalSize);

        public delegate void DownloadProgressHandler(long completedSize, long totalSize);

        public delegate void DownloadCompleteHandler(long completedSize);

        public delegate void DownloadErrorHandler(string message);

        public delegate void DownloadMessageHandler(string message);

        public event DownloadStartHandler DownloadStartEvent;

        public event DownloadProgressHandler DownloadProgressEvent;

        public event DownloadCompleteHandler DownloadCompleteEvent;

        public event DownloadErrorHandler DownloadErrorEvent;

        public event DownloadMessageHandler DownloadMessageEvent;

        public iCloudClient()
        {
            LoginInfo = new iCloudLoginInfo();
        }

        /// <summary>The signed-in account; its AppleID stays empty, as no sign-in succeeds.</summary>
        public iCloudLoginInfo LoginInfo { get; private set; }

        /// <summary>Refuses the sign-in: false, and LoginInfo stays empty.</summary>
        public bool Login(string appleID, string password)
        {
            return false;
        }

        /// <summary>Not signed in: throws, as the service answers a request without a session.</summary>
        public List<iCloudFileInfo> GetBackupFiles(iCloudBackup backup)
        {
            throw new InvalidOperationException("Not signed in to the cloud backup service.");
        }

        /// <summary>Not signed in: reports the error and throws.</summary>
        public void DownloadBackup(iCloudBackup backup, Dictionary<string, object> files, string folder)
        {
            if (DownloadErrorEvent != null)
                DownloadErrorEvent("Not signed in to the cloud backup service.");
            throw new InvalidOperationException("Not signed in to the cloud backup service.");
        }
    }
}
