/*
 * Manages the folders around a device backup: paths under the roaming MobileSync backup root and
 * under a temporary work folder, with parent folders created as needed. Before a new backup, an
 * existing backup folder is moved aside to a name ending in its last backup time, which comes from
 * the folder's Info.plist or else from its creation time. Failures are logged through LogMessager
 * rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;

namespace BackupLibrary
{
    public class BackupAndRestoreTool
    {
        /// <summary>
        /// Returns the backup root joined with FolderName, or the root alone when FolderName is
        /// empty; only the root is created, never the subfolder, and an empty string comes back if
        /// the application data path cannot be read.
        /// </summary>
        public static string CreateInfoPlistOutPutPath(string FolderName)
        {
            string result = "";
            string appdataPath = "";

            try
            {
                appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("SHGetSpecialFolderPath Error," + ex.Message);
                appdataPath = "";
            }

            if (!string.IsNullOrEmpty(appdataPath))
            {
                result = Path.Combine(appdataPath, @"Apple Computer\MobileSync\Backup");
                if (!Directory.Exists(result))
                {
                    Directory.CreateDirectory(result);
                }
                if (!string.IsNullOrEmpty(FolderName))
                {
                    result = Path.Combine(result, FolderName);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the calriVio folder and its Backup child under the system temp path if they are
        /// missing, and returns the Backup path.
        /// </summary>
        public static string GetTempBackupPath()
        {
            string tempRoot = Path.GetTempPath();
            string calriVioRoot = Path.Combine(tempRoot, "calriVio");
            if (!Directory.Exists(calriVioRoot))
            {
                Directory.CreateDirectory(calriVioRoot);
            }
            string tempBackupPath = Path.Combine(calriVioRoot, "Backup");
            if (!Directory.Exists(tempBackupPath))
            {
                Directory.CreateDirectory(tempBackupPath);
            }
            return tempBackupPath;
        }

        public static void RenameOldBackupFolder(string currentBackupDir)
        {
            if (Directory.Exists(currentBackupDir))
            {
                DirectoryInfo oldDir = new DirectoryInfo(currentBackupDir);
                string addSufix;
                // The suffix has the form -yyyyMMdd-HHmmss on a 24-hour clock, so a last backup at
                // 14:07:09 ends the new name with -140709 after the date digits.
                DateTime backupDate = GetLastBackupDate(currentBackupDir);
                addSufix = backupDate.ToString("-yyyyMMdd-HHmmss");
                if (!string.IsNullOrEmpty(addSufix))
                {
                    try
                    {
                        string newBackupPath = currentBackupDir + addSufix;
                        // If a folder with that name already exists, the folder's creation time is
                        // used instead; if that name is also taken, Move throws and the error is
                        // only logged, leaving the folder where it was.
                        if (Directory.Exists(newBackupPath))
                        {
                            addSufix = oldDir.CreationTime.ToString("-yyyyMMdd-HHmmss");
                            newBackupPath = currentBackupDir + addSufix;
                        }
                        Directory.Move(currentBackupDir, newBackupPath);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("move device backup folder error before backup!---StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
            }
            else
            {
                LogMessager.WriteInfo("RenameOldBackupFolder - Not find Backup.");
            }
        }

        /// <summary>
        /// Reads the Last Backup Date entry from Info.plist in backupPath; a missing file, a plist
        /// that is not a dictionary, a missing or null key, or a value Convert.ToDateTime rejects
        /// all fall through to the folder's creation time.
        /// </summary>
        public static DateTime GetLastBackupDate(string backupPath)
        {
            string infoPlistPath = Path.Combine(backupPath, "Info.plist");
            if (File.Exists(infoPlistPath))
            {
                object infoPlist = PListReadWrite.readPlist(infoPlistPath);
                if (infoPlist != null && infoPlist is Dictionary<string, object>)
                {
                    Dictionary<string, object> infoDict = (Dictionary<string, object>)infoPlist;
                    if (infoDict.ContainsKey("Last Backup Date"))
                    {
                        try
                        {
                            object lastDate = infoDict["Last Backup Date"];
                            if (lastDate != null)
                            {
                                return Convert.ToDateTime(lastDate);
                            }
                        }
                        catch (Exception)
                        {
                            LogMessager.WriteInfo("Convert Last Backup Date Error.");
                            //ignore.
                        }
                    }
                }
            }

            DirectoryInfo dir = new DirectoryInfo(backupPath);
            return dir.CreationTime;
        }
	}
}
