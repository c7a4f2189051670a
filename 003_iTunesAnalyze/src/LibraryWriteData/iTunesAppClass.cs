using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ToolsHelper.SysLog;
using iTunesAnalyze.Util;
using iTunesAnalyze.iTunesLibCom;
using iTunesAnalyze.iTunesLibCom.Model;

namespace iTunesAnalyze.LibraryWriteData
{
    /// <summary>
    /// 通过iTunes自动化接口把文件和歌单导入电脑端音乐库
    /// </summary>
    public class iTunesAppClass
    {
        public delegate void FinshHandler();
        public delegate void ProssgerMessageHandler(string Message, int Totalcount, int Currcount);
        public delegate void CopyFileProssgerHandler(string Message, int Totalcount, int Currcount);

        /// <summary>
        /// 歌单导入完成
        /// </summary>
        public event FinshHandler FinshEvent;
        /// <summary>
        /// 当前导入的文件或歌单
        /// </summary>
        public event ProssgerMessageHandler ProssgerMessageEvent;
        /// <summary>
        /// 文件拷贝进度
        /// </summary>
        public event CopyFileProssgerHandler CopyFilePrssagerEvent;

        private static iTunesAppClass _instence = null;

        private TrackCOM _trackCOM;

        private PlaylistCOM _playlistCOM;

        public static iTunesAppClass getInstence()
        {
            if (_instence == null)
            {
                _instence = new iTunesAppClass();
            }
            return _instence;
        }

        /// <summary>
        /// 电脑端音乐库的音乐文件夹(iTunes Media\Music); 没有音乐库时为空
        /// </summary>
        public static string GetiTunesMusicFolder()
        {
            string itlPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (string.IsNullOrEmpty(itlPath) || !File.Exists(itlPath))
            {
                return "";
            }
            string musicFolder = Path.Combine(Path.GetDirectoryName(itlPath), "iTunes Media", "Music");
            if (!Directory.Exists(musicFolder))
            {
                Directory.CreateDirectory(musicFolder);
            }
            return musicFolder;
        }

        /// <summary>
        /// 添加文件至音乐库
        /// </summary>
        /// <param name="files">file paths</param>
        /// <param name="successcount">raised by one for each file added</param>
        public void ImportFilesToLibrary(List<string> files, ref int successcount)
        {
            if (_trackCOM == null)
            {
                _trackCOM = new TrackCOM();
            }
            int currcount = 0;
            foreach (string file in files)
            {
                currcount++;
                if (ProssgerMessageEvent != null)
                {
                    ProssgerMessageEvent(Path.GetFileName(file), files.Count, currcount);
                }
                if (_trackCOM.AddFileToiTunesLib(file))
                {
                    successcount++;
                }
                else
                {
                    LogMessager.WriteInfo("Add file to iTunes library failed:" + file);
                }
            }
        }

        /// <summary>
        /// 导入歌单: 每个歌单在音乐库中找到或新建(内置歌单不能添加歌曲, 新建同名歌单), 再添加其歌曲的导入文件
        /// </summary>
        /// <param name="ExportPlaylist">PlaylistDiscrible items</param>
        /// <param name="CopyFileList">imported files, found by track id</param>
        /// <param name="playlistcount">raised by one for each playlist imported</param>
        public void ImportPlaylistToLibaray(IList ExportPlaylist, List<ImportFileDiscrible> CopyFileList, ref int playlistcount)
        {
            if (_playlistCOM == null)
            {
                _playlistCOM = new PlaylistCOM();
            }
            int currcount = 0;
            foreach (PlaylistDiscrible item in ExportPlaylist)
            {
                currcount++;
                if (ProssgerMessageEvent != null)
                {
                    ProssgerMessageEvent(item.PlaylistName, ExportPlaylist.Count, currcount);
                }
                PlaylistModel playlistModel = null;
                if (_playlistCOM.CheckPlayListIsExist(item.PlaylistName))
                {
                    playlistModel = _playlistCOM.FindPlaylist(item.PlaylistName);
                }
                if (playlistModel == null || !(playlistModel.ItPlayList is iTunesLib.IITUserPlaylist))
                {
                    playlistModel = _playlistCOM.CreatePlayList(item.PlaylistName);
                }
                if (playlistModel == null)
                {
                    LogMessager.WriteInfo("Create iTunes playlist failed:" + item.PlaylistName);
                    continue;
                }
                if (item.Items != null)
                {
                    foreach (int trackID in item.Items)
                    {
                        ImportFileDiscrible file = CopyFileList.Find(f => f.TrackID == trackID);
                        if (file != null && File.Exists(file.DestFilePath))
                        {
                            _playlistCOM.AddTrackToPlaylist(file.DestFilePath, playlistModel);
                        }
                    }
                }
                playlistcount++;
            }
            if (FinshEvent != null)
            {
                FinshEvent();
            }
        }

        /// <summary>
        /// 释放iTunes COM接口; 下次导入时重新取得
        /// </summary>
        public void ReleaseCom()
        {
            if (_trackCOM != null)
            {
                ReleaseComObject(_trackCOM.itApp);
                _trackCOM = null;
            }
            if (_playlistCOM != null)
            {
                ReleaseComObject(_playlistCOM.itApp);
                _playlistCOM = null;
            }
            GC.Collect();
        }

        private static void ReleaseComObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }
    }
}
