/*
 * Track holds one library item's metadata as settable properties, plus a few read-only properties
 * computed from them on every read. FileSize formats Size, MediaTime formats Totaltime, MediaType
 * casts the stored integer to ItlMediaType, and VideoImg and IsBooks test that media type. Setting
 * Location has a side effect: when the path names an existing .ipa file, the setter extracts
 * iTunesMetadata.plist into a fresh temp folder, copies the app key, name and version into AppKey,
 * AppName and AppVersion, and then deletes the temp folder. IsMediaFile, IsExist and ToolTip check
 * Location against the file system at each read. Podcast extends Track with its own podcast url,
 * title and author list.
 */
using System;
using System.Collections.Generic;
using iTunesLib;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using ToolsHelper.Plist;
using System.Net.Cache;

namespace iTunesAnalyze.Entity
{
    /// <summary>
    /// iTunes track entity &The attribute name fits that in the library file( any person can add or sub attributes.)
    /// </summary>
    public class Track
    {
        /// <summary>
        /// Track id
        /// </summary>
        private int _trackid;
        /// <summary>
        /// track 's name
        /// </summary>
        private string _name = "";
        /// <summary>
        /// track 's artist
        /// </summary>
        private string _artist = "";
        /// <summary>
        /// track 's album
        /// </summary>
        private string _album = "";
        /// <summary>
        /// track 's genre
        /// </summary>
        private string _genre = "";
        /// <summary>
        /// track 's kind
        /// </summary>
        private string _kind = "";
        /// <summary>
        /// track 's locurl
        /// </summary>
        private string _localurl = "";
        /// <summary>
        /// track's url
        /// </summary>
        private string _url = "";
        /// <summary>
        /// track's podcasturl
        /// </summary>
        private string _podcasturl = "";
        /// <summary>
        /// track's size
        /// </summary>
        private int _size;
        /// <summary>
        /// track's file size
        /// </summary>
        private string _fileSize = "";
        /// <summary>
        /// track's total time
        /// </summary>
        private long _totaltime;
        /// <summary>
        /// track'a date modified
        /// </summary>
        private string _datemodified = "";
        /// <summary>
        /// track's date added
        /// </summary>
        private string _dateadded = "";
        /// <summary>
        /// track's year
        /// </summary>
        private short _year;
        /// <summary>
        /// track's iTunes key words
        /// </summary>
        private string _ituneskeywords = "";
        /// <summary>
        /// track's iTunes subtitle
        /// </summary>
        private string _itunessubtitle = "";
        /// <summary>
        /// track's summary
        /// </summary>
        private string _summary = "";
        /// <summary>
        /// track's bitrate
        /// </summary>
        private int _bitrate;
        /// <summary>
        /// track's sample rate
        /// </summary>
        private int _samplerate;
        /// <summary>
        /// track's persistentid
        /// </summary>
        private string _persistentid = "";
        /// <summary>
        /// track's tracktype
        /// </summary>
        private string _tracktype = "";
        /// <summary>
        /// track's location
        /// </summary>
        private string _location = "";
        /// <summary>
        /// track's file folder count
        /// </summary>
        private int _filefoldercount;
        /// <summary>
        /// track's library folder count
        /// </summary>
        private int _libraryfoldercount;
        /// <summary>
        /// track's playlist list
        /// </summary>
        private List<Playlist> playlistlist;
        /// <summary>
        /// track's play count
        /// </summary>
        private int _playcount;
        /// <summary>
        /// track''s play date
        /// </summary>
        private int _lastplaydate;
        /// <summary>
        /// track's rating
        /// </summary>
        private int _rating;

        /// <summary>
        /// track'sAlbum PersistentID
        /// </summary>
        private byte[] _albumPersistentid;

        /// <summary>
        /// track is Vedio
        /// </summary>
        private bool _isVideo;
        /// <summary>
        /// Vedio file info
        /// </summary>
        private string _isVideoName;

        /// <summary>
        /// video has img
        /// </summary>
        private bool _videoImg;

        /// <summary>
        /// Books
        /// </summary>
        private bool _isBooks;

        /// <summary>
        /// Media type int
        /// </summary>
        public int _mediaTypeInt;

        /// <summary>
        /// 为了解决location目录不一致问题引入的应用程序信息
        /// </summary>
        private string _appKey = "";
        /// <summary>
        /// 为了解决location目录不一致问题引入的应用程序信息
        /// </summary>
        private string _appName = "";
        /// <summary>
        /// 为了解决location目录不一致问题引入的应用程序信息
        /// </summary>
        private string _appVersion = "";

        /// <summary>
        /// trsack's tooltip
        /// </summary>
        private string _toolTip;

        /// <summary>
        /// trackid
        /// </summary>
        public int Trackid
        {
            get { return _trackid; }
            set { _trackid = value; }
        }
        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// artist
        /// </summary>
        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }
        /// <summary>
        /// album
        /// </summary>
        public string Album
        {
            get { return _album; }
            set { _album = value; }
        }
        /// <summary>
        /// genre
        /// </summary>
        public string Genre
        {
            get { return _genre; }
            set { _genre = value; }
        }
        /// <summary>
        /// kind
        /// </summary>
        public string Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }
        /// <summary>
        /// localurl
        /// </summary>
        public string Localurl
        {
            get { return _localurl; }
            set { _localurl = value; }
        }
        /// <summary>
        /// url
        /// </summary>
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
        /// <summary>
        /// podcasturl
        /// </summary>
        public string Podcasturl
        {
            get { return _podcasturl; }
            set { _podcasturl = value; }
        }
        /// <summary>
        /// size
        /// </summary>
        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }
        /// <summary>
        /// file size
        /// </summary>
        public string FileSize
        {
            get
            {
                // Computed from _size on every read, so the text always follows Size; a string
                // passed to the setter is stored in _fileSize but does not change what this getter
                // returns.
                return ToolsHelper.Tool.CommonTools.GetFileSizeString(_size, 1);
            }
            set
            {
                _fileSize = value;
            }
        }
        /// <summary>
        /// totaltime
        /// </summary>
        public long Totaltime
        {
            get { return _totaltime; }
            set { _totaltime = value; }
        }
        /// <summary>
        /// datemodified
        /// </summary>
        public string Datemodified
        {
            get { return _datemodified; }
            set { _datemodified = value; }
        }
        /// <summary>
        /// dateadded
        /// </summary>
        public string Dateadded
        {
            get { return _dateadded; }
            set { _dateadded = value; }
        }
        /// <summary>
        /// year
        /// </summary>
        public short Year
        {
            get { return _year; }
            set { _year = value; }
        }
        /// <summary>
        /// ituneskeywords
        /// </summary>
        public string Ituneskeywords
        {
            get { return _ituneskeywords; }
            set { _ituneskeywords = value; }
        }
        /// <summary>
        /// itunessubtitle
        /// </summary>
        public string Itunessubtitle
        {
            get { return _itunessubtitle; }
            set { _itunessubtitle = value; }
        }
        /// <summary>
        /// summary
        /// </summary>
        public string Summary
        {
            get { return _summary; }
            set { _summary = value; }
        }
        /// <summary>
        /// bitrate
        /// </summary>
        public int Bitrate
        {
            get { return _bitrate; }
            set { _bitrate = value; }
        }
        /// <summary>
        /// Samplerate
        /// </summary>
        public int Samplerate
        {
            get { return _samplerate; }
            set { _samplerate = value; }
        }
        /// <summary>
        /// persistentid
        /// </summary>
        public string Persistentid
        {
            get { return _persistentid; }
            set { _persistentid = value; }
        }
        /// <summary>
        /// tracktype
        /// </summary>
        public string Tracktype
        {
            get { return _tracktype; }
            set { _tracktype = value; }
        }
        /// <summary>
        /// location
        /// </summary>
        public string Location
        {
            get { return _location; }
            set
            {
                // The field is assigned first because GetApplicationData reads _location. Every
                // assignment repeats the extraction for an .ipa path, even re-setting the same
                // path, so setting Location can do disk I/O. A path that is not an .ipa leaves
                // AppKey, AppName and AppVersion at their earlier values.
                _location = value;
                GetApplicationData();
            }
        }

        /// <summary>
        /// 从附带文件读取程序的相关信息
        /// </summary>
        private void GetApplicationData()
        {
            // Returns without touching the app properties when the path is empty, not on disk, or
            // does not end in ".ipa". EndsWith here is case-sensitive, so a path ending in ".IPA"
            // is skipped.
            if (string.IsNullOrEmpty(_location)) return;
            if (!File.Exists(_location)) return;
            if (_location.EndsWith(".ipa"))
            {
                // A dashless GUID names a per-call temp folder so repeated extractions do not
                // collide; the same uuid is checked again before that folder is deleted
                // recursively.
                string uuid = Guid.NewGuid().ToString().Replace("-", "");
                string tempPath = CommonTools.GetProgramTempPath(uuid);
                if (!tempPath.EndsWith("\\"))
                {
                    tempPath = tempPath + "\\";
                }
                string appMetadataPath = Path.Combine(tempPath, "AppMetadata");
                string retFileName = "";
                // flags records whether extraction threw. 0 means go on and read the result; -1
                // skips the reading but still reaches the temp-folder cleanup at the end.
                int flags = 0;
                try
                {
                    // Extracts only the entry iTunesMetadata.plist into the AppMetadata subfolder.
                    // The returned path is then tested with File.Exists before it is read, and a
                    // distinct message is logged when it is absent.
                    retFileName = ToolsHelper.ZipClass.UnZipExtractMetadata(_location, "iTunesMetadata.plist", appMetadataPath, "");
                }
                catch (Exception ex)
                {
                    flags = -1;
                    LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist is Error. Exception:" + ex.Message);
                }

                //解压缩成功后，读取相应的文件
                if (flags == 0)
                {
                    if (File.Exists(retFileName))
                    {
                        //任何人修改下面的值的定义 xml属性配置都将不能读取。
                        FileInfo fi = null;
                        long metadataLength = 0;
                        try
                        {
                            // Reading the length can throw, for example if the file is gone. That
                            // is logged and treated as length 0, which skips both the parsing and
                            // the file delete below.
                            fi = new FileInfo(retFileName);
                            metadataLength = fi.Length;
                        }
                        catch (Exception ex)
                        {
                            metadataLength = 0;
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }

                        if (metadataLength > 0)
                        {
                            Dictionary<string, object> metadataDict = null;

                            #region 取得相应的my play list数据
                            try
                            {
                                // The plist root is cast to a string-keyed dictionary. A root of
                                // another type throws here, is logged and leaves metadataDict
                                // null, so no app property is set.
                                metadataDict = (Dictionary<string, object>)PListReadWrite.readPlist(retFileName);
                            }
                            catch (Exception ex)
                            {
                                metadataDict = null;
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }

                            if (metadataDict != null && metadataDict.Count > 0)
                            {
                                //1.	取得AppKey
                                if (metadataDict.ContainsKey("softwareVersionBundleId"))//应用程序bundle  boss_b_appid
                                {
                                    // Each key is read only when present, and a null value becomes
                                    // an empty string. A missing key leaves the property at
                                    // whatever value it had before.
                                    AppKey = metadataDict["softwareVersionBundleId"] != null ? metadataDict["softwareVersionBundleId"].ToString() : ""; ;
                                }
                                //2.	取得应用程序名称
                                if (metadataDict.ContainsKey("playlistName"))//
                                {
                                    // playlistName wins over itemName. itemName is read only when
                                    // playlistName is absent, even if playlistName's value is
                                    // null, which yields an empty name.
                                    AppName = metadataDict["playlistName"] != null ? metadataDict["playlistName"].ToString() : "";
                                }
                                else if (metadataDict.ContainsKey("itemName"))//
                                {
                                    AppName = metadataDict["itemName"] != null ? metadataDict["itemName"].ToString() : "";
                                }

                                //3.	取得app版本： 默认取得bundleShortVersionString， 如果bundleShortVersionString无法序列化成Version，则取bundleVersion
                                if (metadataDict.ContainsKey("bundleShortVersionString"))//短版本
                                {
                                    // System.Version serves only as a format check. "2.1.3" parses
                                    // and is kept. "2.1 beta", an empty string and a single number
                                    // such as "5" all throw, because Version needs at least two
                                    // numeric parts. The catch then switches to bundleVersion when
                                    // that key exists, and otherwise keeps the unparsable short
                                    // string.
                                    AppVersion = metadataDict["bundleShortVersionString"] != null ? metadataDict["bundleShortVersionString"].ToString() : "";
                                    try
                                    {
                                        Version vs = new Version(AppVersion);
                                    }
                                    catch
                                    {
                                        if (metadataDict.ContainsKey("bundleVersion"))//长版本
                                        {
                                            AppVersion = metadataDict["bundleVersion"] != null ? metadataDict["bundleVersion"].ToString() : ""; ;
                                        }
                                    }
                                }
                                else if (metadataDict.ContainsKey("bundleVersion"))//长版本
                                {
                                    AppVersion = metadataDict["bundleVersion"] != null ? metadataDict["bundleVersion"].ToString() : "";
                                }

                            }
                            #endregion
                            try
                            {
                                // The extracted plist is removed here only when its length was
                                // positive; the whole temp folder is removed afterwards in every
                                // case.
                                File.Delete(retFileName);//unzip后删除生成的临时APPMetadataFile文件
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                            }
                        }
                    }
                    else
                    {
                        LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Not Exist");
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Un Make Zip Single File iTunesMetadata.plist Is Error.");
                }
                try
                {
                    // The uuid check keeps the recursive delete to the folder built for this call;
                    // a failure to delete is logged and not thrown.
                    if (tempPath.Contains(uuid) && Directory.Exists(tempPath))
                    {
                        Directory.Delete(tempPath, true);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }

        /// <summary>
        /// app key
        /// </summary>
        public string AppKey
        {
            get { return _appKey; }
            set { _appKey = value; }
        }
        /// <summary>
        /// app name
        /// </summary>
        public string AppName
        {
            get { return _appName; }
            set { _appName = value; }
        }
        /// <summary>
        /// app version
        /// </summary>
        public string AppVersion
        {
            get { return _appVersion; }
            set { _appVersion = value; }
        }
        /// <summary>
        /// file folder count
        /// </summary>
        public int Filefoldercount
        {
            get { return _filefoldercount; }
            set { _filefoldercount = value; }
        }
        /// <summary>
        /// library folder count
        /// </summary>
        public int Libraryfoldercount
        {
            get { return _libraryfoldercount; }
            set { _libraryfoldercount = value; }
        }
        /// <summary>
        /// playlist list
        /// </summary>
        public List<Playlist> Playlistlist
        {
            // Null until a caller assigns a list; nothing in Track creates one.
            get { return playlistlist; }
            set { playlistlist = value; }
        }
        /// <summary>
        /// play count
        /// </summary>
        public int Playcount
        {
            get { return _playcount; }
            set { _playcount = value; }
        }
        /// <summary>
        /// last play date
        /// </summary>
        public int Lastplaydate
        {
            get { return _lastplaydate; }
            set { _lastplaydate = value; }
        }
        /// <summary>
        /// rating
        /// </summary>
        public int Rating
        {
            get { return _rating; }
            set { _rating = value; }
        }

        /// <summary>
        /// AlbumPersistentid
        /// </summary>
        public byte[] AlbumPersistentid
        {
            get { return _albumPersistentid; }
            set { _albumPersistentid = value; }
        }

        /// <summary>
        /// IsVideoName, VideoImg and ToolTip all read this flag.
        /// </summary>
        public bool IsVideo { get => _isVideo; set => _isVideo = value; }

        /// <summary>
        /// The file of the information
        /// </summary>
        public string IsVideoName
        {
            get
            {
                // Reads only IsVideo, and the returned text is fixed; the _isVideoName field plays
                // no part.
                if (IsVideo)
                {
                    return "It's a vedio file";
                }
                else
                {
                    return "";
                }

            }
        }

        /// <summary>
        /// track has img
        /// </summary>
        public bool VideoImg
        {
            get
            {

                // True only when MediaType is one of the five listed kinds and IsVideo is also
                // set. Any other media type returns false whatever IsVideo says. The _videoImg
                // field is not read.
                if (MediaType == ItlMediaType.iTunesUGroup || MediaType == ItlMediaType.iTunesU || MediaType == ItlMediaType.iTunesUVideo || MediaType == ItlMediaType.VideoPodcast || MediaType == ItlMediaType.MusicVideo)
                {
                    if (IsVideo)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }
        }
        /// <summary>
        /// Books
        /// </summary>
        public bool IsBooks {
            get
            {
                // Decided by MediaType alone; the _isBooks field is not read and there is no
                // setter.
                if (MediaType == ItlMediaType.PDFBooks || MediaType == ItlMediaType.Books)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }

        /// <summary>
        /// The value lives in the public _mediaTypeInt field, so code that writes that field
        /// directly and code that uses this property see the same value. An integer with no
        /// matching enum member casts without error and matches none of the tests in VideoImg or
        /// IsBooks.
        /// </summary>
        public ItlMediaType MediaType { get => (ItlMediaType)_mediaTypeInt; set => _mediaTypeInt = (int)value; }
        /// <summary>
        /// Set media track time showed on th app
        /// </summary>
        public string MediaTime
        {
            get
            {
                // Totaltime is treated as milliseconds, because GetTimeString divides by 1000
                // first. For example, 215000 gives 215 s, 3 min and 35 s, which displays as
                // "03:35".
                return iTunesAnalyze.Util.UtilTool.GetTimeString(Totaltime);
            }
        }
        /// <summary>
        /// Is media file of the track
        /// </summary>
        public bool IsMediaFile
        {
            get
            {
                // The test is case-insensitive and matches ".ipa" anywhere after the first
                // character, so "Game.IPA" and "a.ipa.bak" both count as non-media. An empty
                // Location, or one that starts with ".ipa" at index 0, counts as media.
                // GetApplicationData uses a stricter, case-sensitive EndsWith.
                if (!string.IsNullOrEmpty(Location) && Location.IndexOf(".ipa", StringComparison.InvariantCultureIgnoreCase) > 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }

            }
        }
        /// <summary>
        ///  track's whether files exits
        /// </summary>
        public bool IsExist
        {
            get
            {
                // Hits the disk on every read. File.Exists returns false rather than throwing for
                // a null, empty or invalid path, so a track with no Location reports false.
                if (File.Exists(Location))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
        }
        /// <summary>
        /// track's tooltip
        /// </summary>
        public string ToolTip
        {
            get
            {
                string tipStr = "";
                // Built fresh on each read, so it reflects the current Name and Size; the _toolTip
                // field is not used. Each line after the first starts with a newline and a space.
                // A missing video file gives four lines: title, size, the video note and the
                // missing-file note.
                tipStr += string.Format(" Title: {0}\n Size:{1}", this.Name, this.FileSize);
                if (IsVideo)
                {
                    tipStr += "\n " + IsVideoName;
                }
                if (!File.Exists(Location))
                {
                    tipStr += "\n file doesn't exist!";
                }
                return tipStr;
            }
        }

    }
    /// <summary>
    /// podcast is type of track
    /// </summary>
    public class Podcast : Track
    {
        /// <summary>
        /// Podcast url
        /// </summary>
        private string _podcasturl = "";

        /// <summary>
        /// Podcast title
        /// </summary>
        private string _podcasttitle = "";

        /// <summary>
        /// Podcast author
        /// </summary>
        private List<string> podcastAuthors = new List<string>();

        /// <summary>
        /// Declared without override, this hides Track.Podcasturl. A Podcast reached through a
        /// Track reference reads and writes the base _podcasturl, while a Podcast-typed reference
        /// uses this separate field, so the two values can differ.
        /// </summary>
        public string Podcasturl { get => _podcasturl; set => _podcasturl = value; }
        public string Podcasttitle { get => _podcasttitle; set => _podcasttitle = value; }
        /// <summary>
        /// The author list starts empty rather than null, so addPodcastAuthor works on a new
        /// object. Assigning null here makes the next addPodcastAuthor throw.
        /// </summary>
        public List<string> PodcastAuthors { get => podcastAuthors; set => podcastAuthors = value; }

        /// <summary>
        /// Add a Podcast author
        /// </summary>
        /// <param name="author"></param>
        public void addPodcastAuthor(string author)
        {
            // Appends with no duplicate or null check, so adding the same name twice stores it
            // twice.
            podcastAuthors.Add(author);
        }

    }
}
