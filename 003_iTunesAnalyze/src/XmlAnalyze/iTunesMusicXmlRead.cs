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
        private string _xmlpath = "";



        public iTunesMusicXmlRead(string xmlpath)
        {
            this._xmlpath = xmlpath;
        }

        public List<Track> AnalyzeData()
        {
            List<Track> trackList = new List<Track>();
            if (!File.Exists(_xmlpath))
            {
                throw new FileNotFoundException("Cannot find the iTunes library.", _xmlpath);
            }
            XDocument xdoc = XDocument.Load(_xmlpath);
            //获取library歌曲信息节点
            IEnumerable<XElement> tracktitle = from track in xdoc.Root.Elements("dict").Elements("dict").Elements("dict")
                                               select new XElement("track",
                                                   from key in track.Descendants("key")
                                                   select new XElement(((string)key).Replace(" ", ""), (string)(XElement)key.NextNode));

            Track track1 = null;

            foreach (XElement xdl in tracktitle)
            {
                track1 = new Track();
                if (xdl.Elements("TrackID").Count()>0)
                {
                    track1.Trackid = Convert.ToInt32(xdl.Element("TrackID").Value);
                }
                if (xdl.Elements("Name").Count() > 0)
                {
                    track1.Name = xdl.Element("Name").Value;
                }
                if (xdl.Elements("Artist").Count() > 0)
                {
                    track1.Artist = xdl.Element("Artist").Value;
                }
                if (xdl.Elements("Album").Count() > 0)
                {
                    track1.Album = xdl.Element("Album").Value;
                }
                if (xdl.Elements("Genre").Count() > 0)
                {
                    track1.Genre = xdl.Element("Genre").Value;
                }
                if (xdl.Elements("Kind").Count() > 0)
                {
                    track1.Kind = xdl.Element("Kind").Value;
                }
                if (xdl.Elements("Size").Count() > 0)
                {
                    track1.Size = Convert.ToInt32(xdl.Element("Size").Value);
                }
                if (xdl.Elements("TotalTime").Count() > 0)
                {
                    track1.Totaltime = Convert.ToInt32(xdl.Element("TotalTime").Value);
                }
                if (xdl.Elements("DateModified").Count() > 0)
                {
                    track1.Datemodified = xdl.Element("DateModified").Value;
                }
                if (xdl.Elements("DateAdded").Count() > 0)
                {
                    track1.Dateadded = xdl.Element("DateAdded").Value;
                }
                if (xdl.Elements("BitRate").Count() > 0)
                {
                    track1.Bitrate = Convert.ToInt32(xdl.Element("BitRate").Value);
                }
                if (xdl.Elements("SampleRate").Count() > 0)
                {
                    track1.Samplerate = Convert.ToInt32(xdl.Element("SampleRate").Value);
                }
                if (xdl.Elements("PersistentID").Count() > 0)
                {
                    track1.Persistentid = xdl.Element("PersistentID").Value;
                }
                if (xdl.Elements("TrackType").Count() > 0)
                {
                    track1.Tracktype = xdl.Element("TrackType").Value;
                }
                if (xdl.Elements("Location").Count() > 0)
                {
                    track1.Location = xdl.Element("Location").Value;
                }
                if (xdl.Elements("FileFolderCount").Count() > 0)
                {
                    track1.Filefoldercount = Convert.ToInt32(xdl.Element("FileFolderCount").Value);
                }
                if (xdl.Elements("LibraryFolderCount").Count() > 0)
                {
                    track1.Libraryfoldercount = Convert.ToInt32(xdl.Element("LibraryFolderCount").Value);
                }

                //获取所有的playlist信息
                IEnumerable<XElement> plistnode = from pl in xdoc.Root.Elements("dict").Elements("array").Elements("dict")
                                                  select pl;


                List<Playlist> playlists = new List<Playlist>();
                Playlist pl1 = null;
                //遍历每个playlist的信息
                foreach (XElement xPln in plistnode)
                {
                    string tres = xPln.ToString();
                    if (!string.IsNullOrEmpty(tres))
                    {
                        XDocument eachdoc = XDocument.Parse(tres);

                        IEnumerable<XElement> xPlitem = eachdoc.Root.Descendants("key").
                                                            Select(key => new { key = key, nnode = (XElement)key.NextNode }).
                                                            Select(a => new XElement("playlist",
                                                                new XElement(((string)a.key).Replace(" ", ""),
                                                                    string.IsNullOrEmpty((string)a.nnode) ? a.nnode.Name.ToString() : (string)a.nnode)));

                        pl1 = new Playlist();

                        //1、获取Playlist基本信息
                        foreach (XElement item in xPlitem)
                        {
                            if (item.Elements("Name").Count() > 0)
                            {
                                pl1.Name = item.Element("Name").Value;
                            }
                            else if (item.Elements("Master").Count() > 0)
                            {
                                pl1.Master = bool.Parse(item.Element("Master").Value);
                            }
                            else if (item.Elements("PlaylistID").Count() > 0)
                            {
                                pl1.Playlistid = int.Parse(item.Element("PlaylistID").Value);
                            }
                            else if (item.Elements("DistinguishedKind").Count() > 0)
                            {
                                pl1.Distinguishedkind = int.Parse(item.Element("DistinguishedKind").Value);
                            }
                            else if (item.Elements("Music").Count() > 0)
                            {
                                pl1.Music = item.Element("Music").Value;
                            }
                            else if (item.Elements("PlaylistPersistentID").Count() > 0)
                            {
                                pl1.Playlistpersistentid = item.Element("PlaylistPersistentID").Value;
                            }
                            else if (item.Elements("TVShows").Count() > 0)
                            {
                                pl1.Tvshows = bool.Parse(item.Element("TVShows").Value);
                            }
                            else if (item.Elements("Visible").Count() > 0)
                            {
                                pl1.Visible = bool.Parse(item.Element("Visible").Value);
                            }
                            else if (item.Elements("AllItems").Count() > 0)
                            {
                                pl1.Allitems = bool.Parse(item.Element("AllItems").Value);
                            }

                            //处理智能播放列表信息
                            if (item.Elements("SmartInfo").Count() > 0)
                            {
                                string smartinfo = item.Element("SmartInfo").Value.Replace("\n", "").Replace("\t", "");
                                byte[] smartinfoBytes = Base64Decode.decode(smartinfo);
                                pl1.Smartinfo = smartinfoBytes;
                            }

                            if (item.Elements("SmartCriteria").Count() > 0)
                            {
                                string smartcriteria = item.Element("SmartCriteria").Value.Replace("\n", "").Replace("\t", "");
                                byte[] smartcriteriaBytes = Base64Decode.decode(smartcriteria);
                                pl1.Smartcriteria = smartcriteriaBytes;
                            }

                            //2、获取playlist包含的歌曲
                            if (item.Elements("TrackID").Count() > 0)
                            {
                                pl1.AddItem(Convert.ToInt32(item.Element("TrackID").Value));
                            }
                        }
                        playlists.Add(pl1);
                    }
                }
                //处理playlistlist
                track1.Playlistlist = playlists;
                trackList.Add(track1);
            }
            return trackList;
        }



    }
}
