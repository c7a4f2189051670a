/*
 * Unpacks and packs archives by running a bundled 7-Zip executable and reducing its outcome to
 * true or false. Both public operations go through the shared instance and call RunProcess, which
 * fetches 7z.exe and 7z.dll from the resource cache before each run. DeCompress peels nested
 * archives one layer at a time in a temp folder, extracting only the last layer into the target;
 * CompressDirectory builds one archive of a chosen type from a folder.
 */
using DriverInstall;
using ToolsHelper.Tool;
using System;
using System.Diagnostics;
using System.IO;

namespace DriverInstall.Utilities
{
    public class Com7zHelpers
    {
        public const String Format_7Z = "-t7z";
        public const String Format_GZIP = "-tgzip";
        public const String Format_ZIP = "-tzip";
        public const String Format_BZIP2 = "-tbzip2 ";
        public const String Format_TAR = "-ttar";
        public const String Format_ISO = "-tiso";
        public const String Format_UDF = "-tudf";

        private static Com7zHelpers _instence;

        private Com7zHelpers() { }

        public static Com7zHelpers getInstence()
        {
            if (_instence == null)
            {
                _instence = new Com7zHelpers();
                return _instence;
            }
            return _instence;
        }

        /// <summary>
        /// time is the number of archive layers to unpack, for example 2 for a tar inside a gzip;
        /// with zero or less the loop never runs and the result stays false.
        /// </summary>
        public bool DeCompress(String filePath, String tagDirPath, int time)
        {
            bool result = false;
            // The scratch folder is named after the input minus its last extension, so a.tar.gz
            // uses Temp\a.tar; it is wiped and recreated so leftovers from an earlier run are not
            // picked up.
            String temp_path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filePath));

            CommonTools.KillProc("7z");

            if (Directory.Exists(temp_path))
            {
                Directory.Delete(temp_path, true);
            }
            Directory.CreateDirectory(temp_path);

            for (int i = 0; i < time; i++)
            {
                if (i != time - 1)
                {
                    String args = String.Format(" x  \"{0}\" -o\"{1}\" -r", filePath, temp_path);
                    if (!RunProcess(args))
                    {
                        result = false;
                        break;
                    }
                    // Assumes each inner archive is named like the outer one minus its last
                    // extension: a.tar.gz yields temp\a.tar, which the next pass opens.
                    filePath = Path.Combine(temp_path, Path.GetFileNameWithoutExtension(filePath));
                    System.Threading.Thread.Sleep(200);
                }
                else
                {
                    String args = String.Format(" x  \"{0}\" -o\"{1}\" -r", filePath, tagDirPath);
                    if (!RunProcess(args))
                    {
                        result = false;
                        break;
                    }
                    DirectoryInfo FileFolder = new DirectoryInfo(tagDirPath);
                    // Success means only that the target folder holds at least one file or
                    // subfolder after the last extraction, so content already there also counts.
                    if ((FileFolder.GetFiles().Length + FileFolder.GetDirectories().Length) == 0)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }

                    System.Threading.Thread.Sleep(100);
                }
            }
            // The scratch folder is removed on every path, including after an early break.
            Directory.Delete(temp_path, true);
            return result;
        }

        public bool CompressDirectory(String strInDirectoryPath, String strOutFilePath, String format)
        {
            bool result = false;
            CommonTools.KillProc("7z");
            bool outFileExistedBefore = File.Exists(strOutFilePath);

            String args = String.Format(" a {0} \"{1}\" \"{2}\" -r", format, strOutFilePath, strInDirectoryPath);
            if (!RunProcess(args))
            {
                // A failed run still counts as success if this run created a file at the output
                // path; a file left from an earlier run does not count.
                if (!outFileExistedBefore && File.Exists(strOutFilePath))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                result = true;
            }
            return result;
        }

        private bool RunProcess(String arguments)
        {
            bool result = false;

            // Both binaries are fetched on every call; if either is missing, nothing is started
            // and false is returned.
            String file_7z_dll = CommonTools.LoadResource(CommonTools.GetLibResourceCachePath(), String.Format("DriverInstall.LibResource.{0}", "7z.dll"), "7z.dll");
            String file_7z_exe = CommonTools.LoadResource(CommonTools.GetLibResourceCachePath(), String.Format("DriverInstall.LibResource.{0}", "7z.exe"), "7z.exe");

            if (!File.Exists(file_7z_dll) || !File.Exists(file_7z_exe))
            {
                return result;
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.FileName = file_7z_exe;
            info.Arguments = arguments;
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            // Output and error are read asynchronously so the child cannot stall on a full pipe
            // while WaitForExit blocks.
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            try
            {
                Process proc = Process.Start(info);
                proc.BeginOutputReadLine();
                proc.BeginErrorReadLine();
                proc.WaitForExit();
                int exitCode = proc.ExitCode;
                proc.Close();
                // True means the process started and exited with code zero.
                result = (exitCode == 0);
            }
            catch
            {
                result = false;
            }
            return result;
        }
    }
}
