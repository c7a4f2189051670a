/*
 * Pulls embedded cover art from tracks on a touch-model player. ForArtWork checks the device
 * family, attaches a copy-progress handler, then hands each track to CopyFileForArtWork. That
 * method copies the track into a temp folder under the common app data path, opens the copy with
 * TagLib, builds a Bitmap from the first picture, and deletes the copy. The progress handler
 * closes the device copy once more than a ninth of the file has arrived, so only the first part of
 * each file reaches disk.
 */
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.iTunesDB;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TagLib;

namespace ralviTo.Classes
{
    public class GetArtwork
    {
        #region 成员变量
        private CIPod iPod;
        public GetArtwork(CIPod _iPod)
        {
            this.iPod = _iPod;
            string appDataPath = Application.CommonAppDataPath;     
            // Field initializers run before the constructor body, so this is always empty here and
            // the folder is always created.
            if (string.IsNullOrEmpty(TempArtworkPath))
            {
                TempArtworkPath = FileOperating.CreateFolder(appDataPath, "TempArtwork");
            }
        }
        private string GetArtworkPath = "";

        private string TempArtworkPath="";
        #endregion

        public bool IsiTouch()
        {
            object family = iPod.DeviceInfo.Family;
            if (family!=null)
            {
                // Lower-casing makes the match case-insensitive, so "iTouch" and "ITOUCH" both
                // count.
                string familyName = family.ToString().ToLower();
                if (familyName.Contains("itouch"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else{ return false;}
        }
        
        public void CopyFileForArtWork(Track Trackitem)
        { 
            string TrackPath= Trackitem.FilePath;
            if (!string.IsNullOrEmpty(TrackPath))
            {
                // The extension runs from the last dot in the file name, e.g. "F00\\ABCD.mp3"
                // gives ".mp3"; a file name with no dot gives an empty extension.
                string extendName = System.IO.Path.GetExtension(TrackPath);
                // Removing dots and colons, e.g. "Vol. 2: Live" to "Vol 2 Live", keeps one
                // extension and no drive separator in the name.
                string Filename = (Trackitem.Title ?? "").Replace(".", "").Replace(":", "");
                foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                {
                    Filename = Filename.Replace(c.ToString(), "");
                }
                if (!string.IsNullOrEmpty(TempArtworkPath))
                {
                    StringBuilder PathSB = new StringBuilder();
                    PathSB.Append(TempArtworkPath);
                    PathSB.Append("\\");
                    PathSB.Append(Filename);
                    PathSB.Append(extendName);
                    GetArtworkPath = PathSB.ToString();
                    // The handler can cut this copy short, so the temp file may hold only the
                    // start of the track.
                    iPod.FileSystem.CopyFileFromDevice(TrackPath, GetArtworkPath);
                    // Errors are swallowed; the finally block removes the temp copy either way.
                    try
                    {
                        if (System.IO.File.Exists(GetArtworkPath))
                        {
                            TagLib.File fileType = TagLib.File.Create(GetArtworkPath);
                            if (fileType.Tag.Pictures != null && fileType.Tag.Pictures.Count() > 0)
                            {
                                byte[] imgByteSrc = fileType.Tag.Pictures[0].Data.Data;
                                new Bitmap(new MemoryStream(imgByteSrc));
                            }
                            if (System.IO.File.Exists(GetArtworkPath))
                            {
                                System.IO.File.Delete(GetArtworkPath);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (System.IO.File.Exists(GetArtworkPath))
                        {
                            System.IO.File.Delete(GetArtworkPath);
                        }
                    }
                

                }
            } 
        }

        public void ForArtWork(IEnumerable<Track> TrackList)
        {
            if (IsiTouch())
            {
                // Attaching before the loop lets the handler cut short every copy that follows.
                iPod.FileSystem.FileCopyProgress += 
                    new FileCopyProgressHandler(_phone_FileCopyProgress);
                try
                {
                    foreach (var Trackitem in TrackList)
                    {
                        CopyFileForArtWork(Trackitem);

                    }
                }
                finally
                {
                    iPod.FileSystem.FileCopyProgress -=
                        new FileCopyProgressHandler(_phone_FileCopyProgress);
                }
            }
            
        }

        public void ForSingleArtWork(Track Tracks)
        { 
            
        }

        public void _phone_FileCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
                       if (fileLength != 0)
                       {
                           // For a 9,000,000-byte file this is 1,000,000, so the copy closes once
                           // more than 1,000,000 bytes are in; a zero length never triggers a
                           // close.
                           long onelength = fileLength / 9;
                           if (bytesCopied > onelength)
                           {
                               iPod.FileSystem.CloseCopyFile();
                           }
                       }
        }
    }
}
