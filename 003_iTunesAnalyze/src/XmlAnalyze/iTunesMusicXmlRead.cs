/*
 * Reads an iTunes library XML property list and returns one Track per entry in the tracks
 * dictionary. Each key/value pair of a track or playlist dict is flattened into an element named
 * after the key text, with spaces removed. Fields are then copied onto the entity by looking up
 * those names. Playlists are parsed into Playlist objects: smart data is turned into bytes, and
 * each TrackID in the items is added in order. The full playlist list is rebuilt inside the track
 * loop, so every Track gets its own list that holds every playlist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using iTunesAnalyze.Entity;
using System.IO;
using iTunesAnalyze.Util;

namespace iTunesAnalyze.XmlAnalyze
{
    public class iTunesMusicXmlRead
    {
        /// <summary>
        /// Set once by the constructor. The file is only checked when AnalyzeData runs.
        /// </summary>
        private string _xmlpath = "";



        public iTunesMusicXmlRead(string xmlpath)
        {
            this._xmlpath = xmlpath;
        }

        /// <summary>
        /// Throws FileNotFoundException when the file is missing. Errors from loading and
        /// converting, such as a non-numeric TrackID, propagate to the caller.
        /// </summary>
        public List<Track> AnalyzeData()
        {
            List<Track> trackList = new List<Track>();
            if (!File.Exists(_xmlpath))
            {
                throw new FileNotFoundException("Cannot find the iTunes library.", _xmlpath);
            }
            // The path root/dict/dict/dict reaches each track dict inside the tracks dictionary.
            // Each key is paired with key.NextNode, so the plist's key-then-value order matters:
            // <key>Track ID</key><integer>42</integer> becomes <TrackID>42</TrackID>. Values with
            // no text, such as <true/>, become empty strings here.
            XDocument xdoc = XDocument.Load(_xmlpath);
            //获取library歌曲信息节点
            IEnumerable<XElement> tracktitle = from track in xdoc.Root.Elements("dict").Elements("dict").Elements("dict")
                                               select new XElement("track",
                                                   from key in track.Descendants("key")
                                                   select new XElement(((string)key).Replace(" ", ""), (string)(XElement)key.NextNode));

            Track currentTrack = null;

            foreach (XElement trackNode in tracktitle)
            {
                currentTrack = new Track();
                // Each field is copied only when its element exists. Missing fields keep the
                // Track's defaults.
                if (trackNode.Elements("TrackID").Count()>0)
                {
                    currentTrack.Trackid = Convert.ToInt32(trackNode.Element("TrackID").Value);
                }
                if (trackNode.Elements("Name").Count() > 0)
                {
                    currentTrack.Name = trackNode.Element("Name").Value;
                }
                if (trackNode.Elements("Artist").Count() > 0)
                {
                    currentTrack.Artist = trackNode.Element("Artist").Value;
                }
                if (trackNode.Elements("Album").Count() > 0)
                {
                    currentTrack.Album = trackNode.Element("Album").Value;
                }
                if (trackNode.Elements("Genre").Count() > 0)
                {
                    currentTrack.Genre = trackNode.Element("Genre").Value;
                }
                if (trackNode.Elements("Kind").Count() > 0)
                {
                    currentTrack.Kind = trackNode.Element("Kind").Value;
                }
                if (trackNode.Elements("Size").Count() > 0)
                {
                    // Size is parsed as a long and clamped, so 3000000000 is stored as 2147483647.
                    currentTrack.Size = (int)Math.Min(Convert.ToInt64(trackNode.Element("Size").Value), int.MaxValue);
                }
                if (trackNode.Elements("TotalTime").Count() > 0)
                {
                    // Unlike Size, these values are not clamped. Anything outside the int range
                    // makes Convert.ToInt32 throw OverflowException out of AnalyzeData.
                    currentTrack.Totaltime = Convert.ToInt32(trackNode.Element("TotalTime").Value);
                }
                if (trackNode.Elements("DateModified").Count() > 0)
                {
                    // Dates are kept as the raw text from the XML, without parsing.
                    currentTrack.Datemodified = trackNode.Element("DateModified").Value;
                }
                if (trackNode.Elements("DateAdded").Count() > 0)
                {
                    currentTrack.Dateadded = trackNode.Element("DateAdded").Value;
                }
                if (trackNode.Elements("BitRate").Count() > 0)
                {
                    currentTrack.Bitrate = Convert.ToInt32(trackNode.Element("BitRate").Value);
                }
                if (trackNode.Elements("SampleRate").Count() > 0)
                {
                    currentTrack.Samplerate = Convert.ToInt32(trackNode.Element("SampleRate").Value);
                }
                if (trackNode.Elements("PersistentID").Count() > 0)
                {
                    currentTrack.Persistentid = trackNode.Element("PersistentID").Value;
                }
                if (trackNode.Elements("TrackType").Count() > 0)
                {
                    currentTrack.Tracktype = trackNode.Element("TrackType").Value;
                }
                if (trackNode.Elements("Location").Count() > 0)
                {
                    currentTrack.Location = trackNode.Element("Location").Value;
                }
                if (trackNode.Elements("FileFolderCount").Count() > 0)
                {
                    currentTrack.Filefoldercount = Convert.ToInt32(trackNode.Element("FileFolderCount").Value);
                }
                if (trackNode.Elements("LibraryFolderCount").Count() > 0)
                {
                    currentTrack.Libraryfoldercount = Convert.ToInt32(trackNode.Element("LibraryFolderCount").Value);
                }

                //获取所有的playlist信息
                IEnumerable<XElement> plistnode = from pl in xdoc.Root.Elements("dict").Elements("array").Elements("dict")
                                                  select pl;


                // This list and the playlist parse below run once per track, so the work grows
                // with tracks times playlists.
                List<Playlist> playlists = new List<Playlist>();
                Playlist playlist = null;
                //遍历每个playlist的信息
                foreach (XElement playlistNode in plistnode)
                {
                    // Each playlist dict is serialized and parsed again as a separate document, so
                    // Descendants only sees that playlist's keys.
                    string playlistXml = playlistNode.ToString();
                    if (!string.IsNullOrEmpty(playlistXml))
                    {
                        XDocument eachdoc = XDocument.Parse(playlistXml);

                        // Each key becomes its own "playlist" wrapper with one child. When the
                        // value has no text, the value element's name is used instead, so
                        // <key>Master</key><true/> gives <Master>true</Master>, which bool.Parse
                        // accepts. Descendants also reaches the dicts inside the items array,
                        // which yields one TrackID wrapper per listed track.
                        IEnumerable<XElement> playlistEntries = eachdoc.Root.Descendants("key").
                                                            Select(key => new { key = key, valueNode = (XElement)key.NextNode }).
                                                            Select(a => new XElement("playlist",
                                                                new XElement(((string)a.key).Replace(" ", ""),
                                                                    string.IsNullOrEmpty((string)a.valueNode) ? a.valueNode.Name.ToString() : (string)a.valueNode)));

                        playlist = new Playlist();

                        //1、获取Playlist基本信息
                        foreach (XElement item in playlistEntries)
                        {
                            // Each wrapper holds exactly one child, so at most one branch of this
                            // chain matches. int.Parse and bool.Parse throw on text they cannot
                            // read.
                            if (item.Elements("Name").Count() > 0)
                            {
                                playlist.Name = item.Element("Name").Value;
                            }
                            else if (item.Elements("Master").Count() > 0)
                            {
                                playlist.Master = bool.Parse(item.Element("Master").Value);
                            }
                            else if (item.Elements("PlaylistID").Count() > 0)
                            {
                                playlist.Playlistid = int.Parse(item.Element("PlaylistID").Value);
                            }
                            else if (item.Elements("DistinguishedKind").Count() > 0)
                            {
                                playlist.Distinguishedkind = int.Parse(item.Element("DistinguishedKind").Value);
                            }
                            else if (item.Elements("Music").Count() > 0)
                            {
                                playlist.Music = item.Element("Music").Value;
                            }
                            else if (item.Elements("PlaylistPersistentID").Count() > 0)
                            {
                                playlist.Playlistpersistentid = item.Element("PlaylistPersistentID").Value;
                            }
                            else if (item.Elements("TVShows").Count() > 0)
                            {
                                playlist.Tvshows = bool.Parse(item.Element("TVShows").Value);
                            }
                            else if (item.Elements("Visible").Count() > 0)
                            {
                                playlist.Visible = bool.Parse(item.Element("Visible").Value);
                            }
                            else if (item.Elements("AllItems").Count() > 0)
                            {
                                playlist.Allitems = bool.Parse(item.Element("AllItems").Value);
                            }

                            //处理智能播放列表信息
                            if (item.Elements("SmartInfo").Count() > 0)
                            {
                                // Newlines and tabs from the plist's data layout are removed
                                // before the text goes to Base64Decode.decode.
                                string smartinfo = item.Element("SmartInfo").Value.Replace("\n", "").Replace("\t", "");
                                byte[] smartinfoBytes = Base64Decode.decode(smartinfo);
                                playlist.Smartinfo = smartinfoBytes;
                            }

                            if (item.Elements("SmartCriteria").Count() > 0)
                            {
                                string smartcriteria = item.Element("SmartCriteria").Value.Replace("\n", "").Replace("\t", "");
                                byte[] smartcriteriaBytes = Base64Decode.decode(smartcriteria);
                                playlist.Smartcriteria = smartcriteriaBytes;
                            }

                            //2、获取playlist包含的歌曲
                            if (item.Elements("TrackID").Count() > 0)
                            {
                                // Item IDs are added in document order, so the playlist keeps the
                                // order of the XML.
                                playlist.AddItem(Convert.ToInt32(item.Element("TrackID").Value));
                            }
                        }
                        // A playlist is added even when none of its keys matched any field.
                        playlists.Add(playlist);
                    }
                }
                //处理playlistlist
                currentTrack.Playlistlist = playlists;
                trackList.Add(currentTrack);
            }
            return trackList;
        }



    }
}
