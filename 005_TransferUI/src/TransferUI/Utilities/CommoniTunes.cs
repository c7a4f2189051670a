/*
 * Loads the computer's iTunes library once per refresh request and keeps it in a single shared
 * instance. LoadiTunesLib finds the library file, waiting up to about ten seconds for it after
 * constructing a TrackCOM if it is missing. It then parses the file into Library, drops the master
 * playlist and records whether the parser marked the file damaged. IsiTunesLibraryAppExist reads
 * that stored Library, so it returns false until a load with refresh set to true has succeeded.
 */
using System;
using System.IO;
using System.Collections.Generic;

using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;
using iTunesAnalyze.iTunesLibCom;

using ToolsHelper.SysLog;

namespace TransferUI.Utilities
{
    /// <summary>
    /// 公共信息类
    /// 
    /// 用于包含app的本地信息，音乐库的信息。
    /// </summary>
    public class CommoniTunes
    {
        /// <summary>
        /// iTunes library是否损坏。
        /// </summary>
        private bool _isDamage;

        /// <summary>
        /// 电脑端的音乐库信息。
        /// </summary>
        private iTunesAnalyze.LibraryAnalyze.Library _library;

        /// <summary>
        /// iTunes library file is damage.
        /// </summary>
        public bool IsDamage
        {
            get { return _isDamage; }
            set { _isDamage = value; }
        }

        /// <summary>
        /// Computer library.
        /// </summary>
        public iTunesAnalyze.LibraryAnalyze.Library Library
        {
            get { return _library; }
        }

        /// <summary>
        /// Created lazily by getInstence on first use and reused for every later call.
        /// </summary>
        private static CommoniTunes _instence = null;

        /// <summary>
        /// 构造实行类函数
        /// </summary>
        /// <returns></returns>
        public static CommoniTunes getInstence()
        {
            if (_instence == null)
            {
                _instence = new CommoniTunes();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// 加载iTunes的音乐信息。
        /// </summary>
        /// <param name="refresh">是否刷新。</param>
        public void LoadiTunesLib(bool refresh)
        {
            // A false refresh leaves the library and IsDamage from any earlier load unchanged.
            if (!refresh)
            {
                return;
            }

            int i = 0;
            LogMessager.WriteInfo("Load iTunes lib.");

            TrackCOM myTrackCOM = null;

            // Keep waiting until library exists.
            string updateFilePath = UtilTool.GetiTunesLibraryItlFilePath();

            // Maybe need to initialize iTunes and wait 10sec.
            
            if (!File.Exists(updateFilePath))
            {
                // A failed TrackCOM construction is only logged; the wait below still runs, and
                // myTrackCOM stays null so nothing is closed afterwards.
                try
                {
                    myTrackCOM = new TrackCOM();
                }
                catch
                {
                    LogMessager.WriteInfo("init iTunes App error");
                }

                // Checks the file up to 10 times with a one-second sleep between checks, leaving
                // as soon as the file appears.
                while (i < 10)
                {
                    i++;

                    if (File.Exists(updateFilePath))
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(1000);
                }

                // The path is read again after the wait, and it is this new value that gets logged
                // and parsed.
                updateFilePath = UtilTool.GetiTunesLibraryItlFilePath();
            }

            LogMessager.WriteInfo("iTunes itl path:" + updateFilePath);

            if (!string.IsNullOrEmpty(updateFilePath))
            {
                FileInfo myFileInfo = null;
                try
                {
                    // If FileInfo cannot be built from the path, the exception is logged as a
                    // missing file and parsing is skipped.
                    myFileInfo = new FileInfo(updateFilePath);
                }
                catch
                {
                    myFileInfo = null;
                    LogMessager.WriteInfo(updateFilePath + " file not exsit.");
                }

                if ((myFileInfo != null) && (myFileInfo.Exists))
                {
                    ParseLibrary myPL = new ParseLibrary();
                    this._library = myPL.parse(myFileInfo);
                    if (this._library != null)
                    {
                        if (this._library.Playlists != null)
                        {
                            Predicate<iTunesAnalyze.Entity.Playlist> isMaster = delegate(iTunesAnalyze.Entity.Playlist p)
                            {
                                return p.Master;
                            };

                            // Removes the first playlist whose Master flag is set, so callers only
                            // see the other playlists; if there is none, Find gives null and
                            // nothing is removed.
                            this._library.Playlists
                                .Remove(_library.Playlists
                                .Find(isMaster));
                        }
                    }

                    // Only updated when the file exists, so a missing file keeps the previous
                    // damage flag.
                    this.IsDamage = myPL.IsItlDamage;
                    LogMessager.WriteInfo("iTunes itl isDamage:" + this.IsDamage.ToString());
                }
                else
                {
                    LogMessager.WriteInfo(updateFilePath + " file not exsit.");
                }

                // Close iTunes after loading library.
                if (myTrackCOM != null)
                {
                    LogMessager.WriteInfo("Close iTunes App!");
                    myTrackCOM.CloseiTunesApp();
                }
            }
        }

        /// <summary>
        /// 判断电脑端app是否存在
        /// </summary>
        /// <param name="appkey">app key</param>
        /// <returns>电脑端是否存在app</returns>
        public bool IsiTunesLibraryAppExist(string appkey, int specificPlaylistID)
        {
            if (this._library != null)
            {
                // Matches the first playlist whose Distinguishedkind equals the caller's ID.
                Predicate<iTunesAnalyze.Entity.Playlist> isSpecificPlaylist = delegate(iTunesAnalyze.Entity.Playlist p)
                {
                    return p.Distinguishedkind == specificPlaylistID;
                };

                var allAppsPlaylist = this._library.Playlists
                .Find(isSpecificPlaylist);
                
                if (allAppsPlaylist != null)
                {
                    // Each playlist item is a track ID looked up in Tracks. For example, if items
                    // 5 and 9 map to tracks with AppKey "a" and "b", asking for "b" returns true
                    // on the second item.
                    foreach (int appid in allAppsPlaylist.Items)
                    {
                        Predicate<iTunesAnalyze.Entity.Track> isAppTrack = delegate(iTunesAnalyze.Entity.Track p)
                        {
                            return p.Trackid == appid;
                        };

                        var appTrack = this._library.Tracks
                            .Find(isAppTrack);

                        if (appTrack != null && appTrack.AppKey == appkey)
                        {
                            return true; 
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            // Also reached when no library is loaded, no playlist matches or no listed track has
            // the key.
            return false;
        }
    }
}
