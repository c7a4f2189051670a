/*
 * Zip helpers on DotNetZip: pack a list of files (entries named from their common folder), unpack
 * a whole archive, or take one file such as an app's iTunesMetadata.plist out of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using ToolsHelper.SysLog;

namespace ToolsHelper
{
    public static class ZipClass
    {
        /// <summary>
        /// Every file under folder, its own files first, then those of each subfolder.
        /// </summary>
        public static string[] GetFiles(string folder)
        {
            List<string> files = new List<string>();
            if (Directory.Exists(folder))
            {
                files.AddRange(Directory.GetFiles(folder));
                foreach (string subFolder in Directory.GetDirectories(folder))
                {
                    files.AddRange(GetFiles(subFolder));
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Packs files into zipFile at compression level 0-9; each entry keeps its path below the
        /// folder the files have in common. password and comment may be null or empty.
        /// </summary>
        public static void MakeZipFile(string[] files, string zipFile, int level, string password, string comment)
        {
            if (files == null || files.Length == 0)
            {
                return;
            }
            string baseFolder = Path.GetDirectoryName(Path.GetFullPath(files[0]));
            foreach (string file in files)
            {
                string folder = Path.GetDirectoryName(Path.GetFullPath(file));
                while (!(folder + Path.DirectorySeparatorChar).StartsWith(baseFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    baseFolder = Path.GetDirectoryName(baseFolder);
                }
            }
            using (ZipFile zip = new ZipFile())
            {
                zip.CompressionLevel = (CompressionLevel)Math.Max(0, Math.Min(9, level));
                if (!string.IsNullOrEmpty(password))
                {
                    zip.Password = password;
                }
                if (!string.IsNullOrEmpty(comment))
                {
                    zip.Comment = comment;
                }
                foreach (string file in files)
                {
                    string entryFolder = Path.GetDirectoryName(Path.GetFullPath(file)).Substring(baseFolder.Length).Trim(Path.DirectorySeparatorChar);
                    zip.AddFile(file, entryFolder);
                }
                zip.Save(zipFile);
            }
        }

        /// <summary>
        /// Unpacks all of zipFile into unPath, overwriting; 0 on success, -1 on failure.
        /// </summary>
        public static int UnMakeZipFile(string zipFile, string unPath, string password)
        {
            try
            {
                using (ZipFile zip = ZipFile.Read(zipFile))
                {
                    if (!string.IsNullOrEmpty(password))
                    {
                        zip.Password = password;
                    }
                    zip.ExtractAll(unPath, ExtractExistingFileAction.OverwriteSilently);
                }
                return 0;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return -1;
            }
        }

        /// <summary>
        /// Extracts the first entry named fileName (in any folder of the archive) into destFolder
        /// and returns its path there; empty when the archive holds no such entry.
        /// </summary>
        public static string UnZipExtractMetadata(string zipFile, string fileName, string destFolder, string password)
        {
            using (ZipFile zip = ZipFile.Read(zipFile))
            {
                foreach (ZipEntry entry in zip)
                {
                    if (!entry.IsDirectory && string.Equals(Path.GetFileName(entry.FileName), fileName, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(password))
                        {
                            entry.ExtractWithPassword(destFolder, ExtractExistingFileAction.OverwriteSilently, password);
                        }
                        else
                        {
                            entry.Extract(destFolder, ExtractExistingFileAction.OverwriteSilently);
                        }
                        return Path.Combine(destFolder, entry.FileName.Replace('/', Path.DirectorySeparatorChar));
                    }
                }
            }
            return "";
        }
    }
}
