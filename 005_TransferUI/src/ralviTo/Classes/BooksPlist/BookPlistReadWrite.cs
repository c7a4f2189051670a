/*
 * Moves the device's book list between the device and the PC. A copy step pulls the device file to
 * a PC path, a read step loads that file into a dictionary, and a write step saves a dictionary as
 * a binary plist, pushes it to the device and deletes the local file. Callers are expected to
 * copy, read and then write back. A lazily created shared instance is offered, but the public
 * constructor still allows separate instances.
 */
using System.Collections.Generic;
using System.IO;
using CalrivioPodLib.CPod;
using ToolsHelper.Plist;

namespace ralviTo.Classes.BooksPlist
{
    public class BookPlistReadWrite
    {

        private static BookPlistReadWrite _instence;
        public BookPlistReadWrite() { }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static BookPlistReadWrite getInstence()
        {
            if (_instence == null)
            {
                _instence = new BookPlistReadWrite();
                return _instence; 
            }
            else
                return _instence;

        }
        /// <summary>
        /// Returns true only when the device file exists and the PC copy is present afterwards; any
        /// exception gives false.
        /// </summary>
        public bool CopyPlistFromDevice(CIPod _pod, string PcBooksplistPath, string DevicebookPath)
        {
            bool copied = false;

            try
            {
                // Removing an old PC copy first means a stale file cannot make the later existence
                // check report success.
                if (File.Exists(PcBooksplistPath))
                {
                    File.Delete(PcBooksplistPath);
                }
                if (!Directory.Exists(_pod.iPod.Session.TempFilesPath))
                {
                    Directory.CreateDirectory(_pod.iPod.Session.TempFilesPath);
                }
                if (_pod.FileSystem.FileExists(DevicebookPath))
                {
                    _pod.FileSystem.CopyFileFromDevice(DevicebookPath, PcBooksplistPath);
                    if (File.Exists(PcBooksplistPath))
                    {
                        copied = true;
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return copied;

        }


        /// <summary>
        /// Returns null when the file is missing; the cast throws if the plist root is not a
        /// dictionary.
        /// </summary>
        public Dictionary<string, object> ReadPlist(string PcBooksplistPath)
        {
            Dictionary<string, object> dicBookInfo = null;
            if (File.Exists(PcBooksplistPath))
            {
                dicBookInfo = (Dictionary<string, object>)PListReadWrite.readPlist(PcBooksplistPath);
            }
            return dicBookInfo;
        }

        public void CopyPlistToDevice(CIPod _pod, string bpcopy, Dictionary<string, object> plistDic)
        {
            PListReadWrite.writeBinary(plistDic, bpcopy);
            // The target is always Books/Books.plist on the device drive, whatever path was used
            // to read it.
            string toFilepath = System.IO.Path.Combine(_pod.FileSystem.DriveLetter, @"Books/Books.plist");
            _pod.FileSystem.CopyFileToDevice(bpcopy, toFilepath);

            // Exceptions are not caught here, so if writing or copying throws, the local file is
            // not deleted.
            if (File.Exists(bpcopy))
            {
                File.Delete(bpcopy);
            }
        }

    }
}
