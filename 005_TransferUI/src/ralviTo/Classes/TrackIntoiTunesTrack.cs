/*
 * Finds the files that tracks were exported to and reads their tags into library track records.
 * Both public methods rebuild each export path the same way: the export folder, then a cleaned and
 * shortened title, then the source file's extension. Only files that exist on disk go on.
 * GetExportFilePath returns those paths, and TrackIntoAnalyzeTrack opens each one with TagLib# and
 * maps its tags through ExtractMusicInfo into iTunesAnalyze.Entity.Track records. Those records
 * carry sizes in bytes and times in milliseconds, the units StatisticsiTunesTrackInfo expects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.Parsers.iTunesDB;
using System.IO;
using ToolsHelper;
using System.Collections;

namespace ralviTo.Classes
{
    /// <summary>
    /// Track转换成iTunesTrack类
    /// </summary>
    public static class TrackIntoiTunesTrack
    {
        /// <summary>
        /// 获取导出的文件路径
        /// </summary>
        public static List<string> GetExportFilePath(IList TrackList, string ExportPath)
        {
            List<string> OutFilePath = new List<string>();
            foreach (object objItem in TrackList)
            {
                // Every element must be a Track; anything else throws InvalidCastException.
                Track item = (Track)objItem;
                string FilePath = item.FilePath;
                // The extension runs from the last dot in the file name to the end, e.g. "song.mp3"
                // gives ".mp3". A file name with no dot gives an empty extension.
                string FileNames = Path.GetExtension(FilePath);
                // Dots and colons are removed from the title, and at most its first 16 characters
                // are kept, e.g. title "Ch.1: Intro" with ExportPath "D:\Out" gives "D:\Out\Ch1
                // Intro.mp3".
                string BookName = item.Title.Replace(".", "").Replace(":", "");
                StringBuilder OutPath = new StringBuilder();
                OutPath.Append(ExportPath);
                OutPath.Append("\\");
                string OutValue = "";
                if (BookName.Length > 16)
                {
                    OutPath.Append(BookName.Substring(0, 16));
                }
                else
                {
                    OutPath.Append(BookName);
                }
                OutPath.Append(FileNames);
                OutValue = OutPath.ToString();
                // A path whose file is missing is dropped, so the result can be shorter than
                // TrackList and need not line up with it by position. Two tracks whose cleaned
                // titles match in their first 16 characters and share an extension both add the
                // same path.
                if (System.IO.File.Exists(OutValue))
                {
                    OutFilePath.Add(OutValue);
                }
            }
            return OutFilePath;
        }

        /// <summary>
        /// 将导出的文件转换成iTunes曲目
        /// </summary>
        public static List<iTunesAnalyze.Entity.Track> TrackIntoAnalyzeTrack(IList TrackList, string ExportPath)
        {
            List<iTunesAnalyze.Entity.Track> OutFilePath = new List<iTunesAnalyze.Entity.Track>();
            foreach (object objItem in TrackList)
            {
                Track item = (Track)objItem;
                string FilePath = item.FilePath;
                // The path is rebuilt exactly as in GetExportFilePath; the two copies must stay
                // identical so that both methods find the same files.
                string FileNames = Path.GetExtension(FilePath);
                string BookName = item.Title.Replace(".", "").Replace(":", "");
                StringBuilder OutPath = new StringBuilder();
                OutPath.Append(ExportPath);
                OutPath.Append("\\");
                string OutValue = "";
                if (BookName.Length > 16)
                {
                    OutPath.Append(BookName.Substring(0, 16));
                }
                else
                {
                    OutPath.Append(BookName);
                }
                OutPath.Append(FileNames);
                OutValue = OutPath.ToString();
                if (System.IO.File.Exists(OutValue))
                {
                    // TagLib# reads the file's tags and audio properties; a file it cannot parse
                    // throws out of this method and ends processing of the rest of the list.
                    TagLib.File mediaFile = TagLib.File.Create(OutValue);
                    iTunesAnalyze.Entity.Track OutTrack = ExtractMusicInfo(mediaFile, OutValue);
                    OutFilePath.Add(OutTrack);
                }
            }
            return OutFilePath;
        }

        /// <summary>
        /// 音乐文件属性提取
        /// </summary>
        /// <param name="mediaFile">音乐文件对对象</param>
        /// <param name="FilePath">路径</param>
        private static iTunesAnalyze.Entity.Track ExtractMusicInfo(TagLib.File mediaFile,string FilePath)
        {
            iTunesAnalyze.Entity.Track OutTrack = new iTunesAnalyze.Entity.Track();
            // Text tags pass through Helpers.CheckEncode before being stored, and Artist, Genre
            // and Summary take only the first performer, genre and composer.
            OutTrack.Location = FilePath;
            OutTrack.Album = Helpers.CheckEncode(mediaFile.Tag.Album);
            OutTrack.Artist = Helpers.CheckEncode(mediaFile.Tag.FirstPerformer);
            OutTrack.Bitrate = mediaFile.Properties.AudioBitrate;
            OutTrack.Genre = Helpers.CheckEncode(mediaFile.Tag.FirstGenre);
            // Duration is stored in whole milliseconds, e.g. a track of 3 minutes 5.5 seconds
            // gives 185,500, which StatisticsiTunesTrackInfo later divides by 1000.
            OutTrack.Totaltime = (long)mediaFile.Properties.Duration.TotalMilliseconds;
            OutTrack.Year = (short)mediaFile.Tag.Year;
            OutTrack.Name = Helpers.CheckEncode(mediaFile.Tag.Title);
            OutTrack.Kind = mediaFile.MimeType;
            // Fields with no tag source get fixed values: an 8-byte zeroed album id, empty
            // keywords, zero counts, rating and sample rate, the text "0" for both dates, and a
            // fixed Trackid.
            OutTrack.AlbumPersistentid = new byte[8];
            OutTrack.Ituneskeywords = "";
            OutTrack.Itunessubtitle = Helpers.CheckEncode(mediaFile.Tag.Title);
            OutTrack.Libraryfoldercount = 0;
            OutTrack.Playcount = 0;
            OutTrack.Rating = 0;
            OutTrack.Lastplaydate = 0;
            OutTrack.Samplerate = 0;
            // Size is the file length in bytes cast to int, the unit StatisticsiTunesTrackInfo
            // divides by 1024 twice to get megabytes.
            OutTrack.Size = (int)(mediaFile.Length);
            OutTrack.Summary = Helpers.CheckEncode(mediaFile.Tag.FirstComposer);
            FileInfo fi = new FileInfo(FilePath);
            OutTrack.Dateadded = "0";
            OutTrack.Datemodified = "0";
            OutTrack.Trackid = 2012;
            OutTrack.Url = "http://localhost/" + FilePath;
            return OutTrack;
        }


        /// <summary>
        /// Returns the whole seconds between the fixed origin below and date, cast to uint, e.g. a
        /// date exactly one day after the origin gives 86,400.
        /// </summary>
        private static UInt32 GetTimeStampFromDate(DateTime date)
        {
            DateTime origin = new DateTime(1904, 1, 1);

            TimeSpan diff = new TimeSpan(date.Ticks - origin.Ticks);
            return (uint)diff.TotalSeconds;
        }
    }
}
