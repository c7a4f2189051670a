/*
 * Lazily built lookup tables that map each known file extension to its position in a per-type
 * list, for JPEG, PNG, BMP, GIF, TIF and a mixed video and audio list. Each class keeps its
 * extension array public. Its EXT property builds a dictionary from that array on first read and
 * stores it in a field of ExtensionCache, which holds the backing store for all six tables.
 * Assigning EXT replaces the cached table, and assigning null makes the next read rebuild it from
 * the current array.
 */
using System.Collections.Generic;

namespace TransferUI.DataAccess.Photo.PhotoFromXP
{
    /// <summary>
    /// JPEG spellings: EXT maps "jpg" to 0, "jpeg" to 1 and "jpe" to 2.
    /// </summary>
    public class JPGExtensions 
    {
        /// <summary>
        /// The array is read only when the table is built, so changing it after the first EXT read
        /// has no effect until EXT is set to null.
        /// </summary>
        public static string[] EXTENSIONS = {"jpg", "jpeg", "jpe"};
        /// <summary>
        /// Keys use the default case-sensitive string comparer, so "JPG" is not found. Reading a
        /// missing key through the indexer throws KeyNotFoundException, while ContainsKey or
        /// TryGetValue just return false.
        /// </summary>
        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.JpgExt = value;
            }
            get
            {
                if (ExtensionCache.JpgExt == null)
                {
                    // The initializer names each index explicitly, so an array edited to be
                    // shorter throws IndexOutOfRangeException here. A repeated extension makes Add
                    // throw ArgumentException. Either way the cache stays null.
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0},
                                                            {EXTENSIONS[1], 1},
                                                            {EXTENSIONS[2], 2}
                                                        };
                    ExtensionCache.JpgExt = tmpPr;
                }
                return ExtensionCache.JpgExt;
            }
        }
    }

    /// <summary>
    /// Single-entry table: "png" maps to 0.
    /// </summary>
    public class PNGExtensions
    {
        public static string[] EXTENSIONS = { "png" };

        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.PngExt = value;
            }
            get
            {
                if (ExtensionCache.PngExt == null)
                {
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0}
                                                        };
                    ExtensionCache.PngExt = tmpPr;
                }
                return ExtensionCache.PngExt;
            }
        }
    }

    public class BMPExtensions
    {
        /// <summary>
        /// In EXT, "bmp" maps to 0 and "dib" maps to 1.
        /// </summary>
        public static string[] EXTENSIONS = { "bmp", "dib" };

        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.BmpExt = value;
            }
            get
            {
                if (ExtensionCache.BmpExt == null)
                {
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0},
                                                            {EXTENSIONS[1], 1}
                                                        };
                    ExtensionCache.BmpExt = tmpPr;
                }
                return ExtensionCache.BmpExt;
            }
        }
    }

    public class GIFExtensions
    {
        /// <summary>
        /// Single-entry table: "gif" maps to 0.
        /// </summary>
        public static string[] EXTENSIONS = { "gif" };

        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.GifExt = value;
            }
            get
            {
                if (ExtensionCache.GifExt == null)
                {
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0}
                                                        };
                    ExtensionCache.GifExt = tmpPr;
                }
                return ExtensionCache.GifExt;
            }
        }
    }

    public class TIFExtensions
    {
        /// <summary>
        /// Only "tif" is listed, so a lookup of "tiff" misses.
        /// </summary>
        public static string[] EXTENSIONS = { "tif" };

        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.TifExt = value;
            }
            get
            {
                if (ExtensionCache.TifExt == null)
                {
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0}
                                                        };
                    ExtensionCache.TifExt = tmpPr;
                }
                return ExtensionCache.TifExt;
            }
        }
    }

    public class VideoExtensions
    {
        /// <summary>
        /// The list also holds audio extensions such as mp3, wav and midi. Each value in EXT is the
        /// index here; for example, "avi" maps to 4.
        /// </summary>
        public static string[] EXTENSIONS = { "mp4", "mov", "mkv", "rmvb", "avi", "rm", "flv", "m4v", "mpg4", "mpg", "asf", "ts", "mts", "swf", "wmv", "mp3", "m4a", "wav", "aac", "wma", "mid", "midi", "aif", "aiff", "m4r", "m4b", "3gp", "3gpp", "3g2", "3gp2" };

        public static Dictionary<string, int> EXT
        {
            set
            {
                ExtensionCache.VideoExt = value;
            }
            get
            {
                if (ExtensionCache.VideoExt == null)
                {
                    // Indices 0 to 29 are listed by hand, so the array must keep at least 30
                    // entries or building the table throws. Entries beyond index 29 are left out
                    // of the table.
                    Dictionary<string, int> tmpPr = new Dictionary<string, int>
                                                        {
                                                            {EXTENSIONS[0], 0},//mp4
                                                            {EXTENSIONS[1], 1},//mov
                                                            {EXTENSIONS[2], 2},//mkv
                                                            {EXTENSIONS[3], 3},//rmvb
                                                            {EXTENSIONS[4], 4},//avi
                                                            {EXTENSIONS[5], 5},//rm
                                                            {EXTENSIONS[6], 6},//flv
                                                            {EXTENSIONS[7], 7},//m4v
                                                            {EXTENSIONS[8], 8},//mpg4
                                                            {EXTENSIONS[9], 9},//mpg
                                                            {EXTENSIONS[10], 10},//asf
                                                            {EXTENSIONS[11], 11},//ts
                                                            {EXTENSIONS[12], 12},//mts
                                                            {EXTENSIONS[13], 13},//swf
                                                            {EXTENSIONS[14], 14},//wmv
                                                            {EXTENSIONS[15], 15},//mp3
                                                            {EXTENSIONS[16], 16},//m4a
                                                            {EXTENSIONS[17], 17},//wav
                                                            {EXTENSIONS[18], 18},//aac
                                                            {EXTENSIONS[19], 19},//wma
                                                            {EXTENSIONS[20], 20},//mid
                                                            {EXTENSIONS[21], 21},//midi
                                                            {EXTENSIONS[22], 22},//aif
                                                            {EXTENSIONS[23], 23},//aiff
                                                            {EXTENSIONS[24], 24},//m4r
                                                            {EXTENSIONS[25], 25},//m4b
                                                            {EXTENSIONS[26], 26},//3gp
                                                            {EXTENSIONS[27], 27},//3gpp
                                                            {EXTENSIONS[28], 28},//3g2
                                                            {EXTENSIONS[29], 29}//3gp2
                                                        };
                    ExtensionCache.VideoExt = tmpPr;

                }
                return ExtensionCache.VideoExt;
            }
        }
    }

    /// <summary>
    /// Backing fields shared by the extension classes; each stays null until its class's EXT is
    /// first read or assigned.
    /// </summary>
    internal class ExtensionCache
    {
        internal static Dictionary<string, int> JpgExt;
        internal static Dictionary<string, int> PngExt;
        internal static Dictionary<string, int> BmpExt;
        internal static Dictionary<string, int> GifExt;
        internal static Dictionary<string, int> TifExt;
        internal static Dictionary<string, int> VideoExt;
    }
}
