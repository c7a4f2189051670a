/*
 * Wraps the iTunes COM application, inherited as itApp, for track work. It can search the library
 * into iTunesTrack objects, check whether a named track exists, add files to the library and
 * minimize the browser window. The constructor calls InitiTunesInstence, so the COM instance and
 * save folders are ready before any method runs. CloseiTunesApp quits iTunes and clears itApp. It
 * should be the last call, because the other methods use itApp without checking it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolsHelper.SysLog;
using iTunesAnalyze;
using iTunesAnalyze.Util;
using iTunesLib;
using iTunesAnalyze.iTunesLibCom.Model;

namespace iTunesAnalyze.iTunesLibCom
{
    /// <summary>
    /// iTunesCOM Api COM包装类
    /// </summary>
    public class TrackCOM : iTunesLibCOM
    {
        public TrackCOM()
        {
            InitiTunesInstence();
        }

        /// <summary>
        /// 搜索Track
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="searchType"></param>
        /// <returns></returns>
        public List<iTunesTrack> SearchTrackInfo(string searchText, SearechEnum searchType)
        {
            // Artists stays the field when searchType matches none of the cases.
            ITPlaylistSearchField searchField = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
            switch (searchType)
            {
                case SearechEnum.SearchFieldAll:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldAll;
                    break;
                case SearechEnum.SearchFieldAlbums:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldAlbums;
                    break;
                case SearechEnum.SearchFieldArtists:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldArtists;
                    break;
                case SearechEnum.SearchFieldComposers:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldComposers;
                    break;
                case SearechEnum.SearchFieldSongNames:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldSongNames;
                    break;
                case SearechEnum.SearchFieldVisible:
                    searchField = ITPlaylistSearchField.ITPlaylistSearchFieldVisible;
                    break;
            }
            List<iTunesTrack> lstTrack = new List<iTunesTrack>();

            IEnumerable<IITTrack> itemsIn = null;
            try
            {
                // Empty or null text lists every library track that has a non-empty artist. Any
                // other text runs the COM search on the chosen field.
                if (String.IsNullOrEmpty(searchText))
                {
                    IITLibraryPlaylist itPlayList = itApp.LibraryPlaylist;
                    IEnumerable<IITTrack> itemsT = itPlayList != null ? itPlayList.Tracks.Cast<IITTrack>() : null;
                    // Where is lazy, so the Artist reads happen later, in Count and foreach. COM
                    // errors during that enumeration therefore surface outside this try block.
                    itemsIn = itemsT != null ? itemsT.Where(t => !string.IsNullOrEmpty(t.Artist)) : null;
                }
                else
                {
                    iTunesLib.IITTrackCollection iTTracks = itApp.LibraryPlaylist.Search(searchText, searchField);
                    itemsIn = iTTracks != null ? iTTracks.Cast<IITTrack>() : null;
                }
            }
            catch (Exception eIn)
            {
                // On error, itemsIn stays null and the method returns an empty list.
                LogMessager.WriteInfo("Search iTunes Track Is Error.");              
            }
           
            // Count() and the foreach each walk the sequence, so the COM collection is enumerated
            // twice.
            if (itemsIn != null && itemsIn.Count() > 0)
            {
                foreach (IITTrack itrack in itemsIn)
                {
                    // Only Artist, Album and Name are copied from each COM track.
                    iTunesTrack iTTrack = new iTunesTrack();
                    
                    iTTrack.Artist = itrack.Artist;
                    iTTrack.Album = itrack.Album;
                    iTTrack.Name = itrack.Name;

                    lstTrack.Add(iTTrack);
                }
                // Dropping the reference and forcing a collection lets the runtime release the COM
                // track wrappers sooner.
                itemsIn = null;
                GC.Collect();
            }
            return lstTrack;
        }



        /// <summary>
        /// 检查Track是否已经存在
        /// </summary>
        /// <param name="itemName">componseName::artist::albumName</param>
        /// <returns></returns>
        public bool CheckTrackIsExistiTunesLib(string itemName)
        {
           
            // Returns false when there is no library playlist. A COM exception from the lookup
            // below is not caught and reaches the caller.
            if (itApp.LibraryPlaylist == null)
            {
                return false;
            }
            IITTrackCollection itTrackCollection = itApp.LibraryPlaylist.Tracks;
            if (itTrackCollection != null)
            {
                // A track is found by name in the library's track collection. Any non-null result
                // counts as present.
                IITTrack itTrackOne = itTrackCollection.get_ItemByName(itemName);
                if (itTrackOne != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 添加歌曲文件至iTunesLib
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="Album"></param>
        /// <param name="Artist"></param>
        /// <param name="playCount"></param>
        /// <returns></returns>
        public bool AddFileToiTunesLib(string filePath, string Album, string Artist, int playCount)
        {
            // Returns true only when AddFile returns a non-null status. Any exception is logged
            // and gives false.
            iTunesLib.IITOperationStatus toStatus = null;           
            try
            {
                if (itApp.LibraryPlaylist == null)
                {
                    LogMessager.WriteInfo("Library Playlist Is Null.");
                    return false;
                }
                if (string.IsNullOrEmpty(filePath))
                {
                    LogMessager.WriteInfo(string.Format("File NotExist.",filePath));
                    return false;
                }
                toStatus = itApp.LibraryPlaylist.AddFile(filePath);
                               
                if (toStatus != null && toStatus.Tracks != null)
                {
                    IITTrackCollection tracks = toStatus.Tracks;
                    if (tracks != null && tracks.Count > 0)
                    {
                        // For each added track, only a missing Album or Artist is filled from the
                        // arguments; values iTunes already read from the file are kept.
                        foreach (iTunesLib.IITTrack itemTrack in tracks)
                        {
                            if (itemTrack != null)
                            {
                                if (string.IsNullOrEmpty(itemTrack.Album))
                                {
                                    itemTrack.Album = Album;
                                }
                                if (string.IsNullOrEmpty(itemTrack.Artist))
                                {
                                    itemTrack.Artist = Artist;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                toStatus = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            if (toStatus == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 添加歌曲文件至iTunesLib
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool AddFileToiTunesLib(string filePath)
        {
            iTunesLib.IITOperationStatus toStatus = null;
            try
            {
                // There is no check on LibraryPlaylist here. If it is null, the
                // NullReferenceException is caught and logged, and the method returns false.
                toStatus = itApp.LibraryPlaylist.AddFile(filePath);
            }
            catch (Exception ex)
            {
                toStatus = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            if (toStatus == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 添加歌曲文件至iTunesLib
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="fileEnum"></param>
        /// <returns></returns>
        public bool AddFileToiTunesLib(string filePath, AddFileEnum fileEnum)
        {
            bool optstatus = false;
            iTunesLib.IITOperationStatus toStatus = null;
            try
            {
                toStatus = itApp.LibraryPlaylist.AddFile(filePath);
            }
            catch (Exception ex)
            {
                toStatus = null;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
            // Returns true as soon as AddFile yields a status. On failure it reads the library
            // track collection and still returns false.
            if (toStatus != null)
            {
                optstatus = true;
                return optstatus;
            }
            IITTrackCollection tracks = itApp.LibraryPlaylist.Tracks;
            if (tracks != null && tracks.Count > 0)
            {
                IITTrack track = tracks[tracks.Count - 1];
            }
            return optstatus;
        }

        public override bool SetiTunesWindowMinmized()
        {
            // Delegates to the base window helper, setting Minimized to true.
            return ControliTunesBrowserWindow(WindowType.Minimized, true);
        }

        /// <summary>
        /// 关闭iTunes程序接口
        /// </summary>
        public void CloseiTunesApp()
        {
            if (itApp != null)
            {
                // Quit runs only when an instance exists. Clearing itApp lets a later
                // InitiTunesInstence create a new one.
                itApp.Quit();
                itApp = null;
            }
            GC.Collect();
        }
    }
}
