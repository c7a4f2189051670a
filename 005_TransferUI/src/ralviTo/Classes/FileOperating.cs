/*
 * Static helpers for file and icon work. They delete files, copy files with overwrite, create one
 * folder under a parent, parse size text such as "10MB" into megabytes, bump a bracketed number in
 * a duplicate name, and supply WPF image sources for file icons. Icon lookups by file name use the
 * extension as the key. Each converted image is cached in one of two static dictionaries, one for
 * large icons and one for small, so each extension is converted from a System.Drawing Icon only
 * once. Nothing else is shared, and no call order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using System.Drawing;
using System.Windows.Media;
using IPhoneConnector;
using ralviTo.Classes.GetSystemIcon;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
namespace ralviTo.Classes
{
    public static class FileOperating
    {
           /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FilePath"></param>
        public static void DeleteFile(string FilePath)
        {
            // A missing path does nothing. Errors from File.Delete, such as a locked file, reach
            // the caller.
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }
        /// <summary>
        /// 计算文件大小(输入的格式为：数值+单位，如10MB,返回以MB为单位的数值,保留两位小数)
        /// </summary>
        /// <param name="FileSize"></param>
        /// <returns></returns>
        public static double CalculateSize(string FileSize)
        {
            double Len=0;
            // The last two characters pick the unit, and input shorter than two characters makes
            // Substring throw. "500B" gives "0B", which falls to the bytes branch: 500/1024/1024
            // is about 0.000477.
            string suffix =FileSize.Substring(FileSize.Length-2,2);
            if (suffix == "GB")
            {
                Len = Convert.ToDouble(FileSize.Replace("GB", "")) * 1024;
            }
            else if (suffix == "MB")
            {
                Len = Convert.ToDouble(FileSize.Replace("MB", ""));
            }
            else if (suffix == "KB")
            {
                Len = Convert.ToDouble(FileSize.Replace("KB", "")) / 1024;
            }
            else
            {
                Len = Convert.ToDouble(FileSize.Replace("B", "")) / 1024 /1024;
            }
            // Rounding to two places turns small values into zero, for example "1KB" gives
            // 0.0009765625, which becomes 0.
            Len = Math.Round(Len, 2);
            return Len;
        }

        /// <summary>
        /// 创建文件夹(这里只创建单级目录)
        /// </summary>
        /// <param name="FolderPath">上一级目录路径</param>
        /// <param name="FolderName">本次需创建的文件夹名</param>
        public static string CreateFolder(string FolderPath, string FolderName)
        {
            StringBuilder Builder = new StringBuilder();
            // A null or empty FolderPath creates nothing and returns an empty string.
            if (!string.IsNullOrEmpty(FolderPath))
            {
                Builder.Append(FolderPath);
                Builder.Append("\\");
                Builder.Append(FolderName);
                // 判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(Builder.ToString()))
                {
                    // Directory.CreateDirectory also creates any missing parents of FolderPath.
                    Directory.CreateDirectory(Builder.ToString());
                }
            }
            return Builder.ToString();
        }

        /// <summary>
        /// 复制文件
        /// </summary>
        /// <param name="SourcePath">源文件路径名</param>
        /// <param name="DestinationPath">目标文件路径名</param>
        /// <returns></returns>
        public static string CopyFile(string SourcePath, string DestinationPath)
        {
            // 目标文件是否已存在
            if (File.Exists(DestinationPath))
            {
                // If an existing destination cannot be removed, the method returns an empty string
                // instead of throwing, and callers treat that as failure.
                try
                {
                    File.Delete(DestinationPath);
                }
                catch (Exception)
                {
                    return "";
                }
            }
            // The destination was cleared above, so File.Copy without overwrite can proceed. A
            // missing source still throws to the caller.
            File.Copy(SourcePath, DestinationPath);
            return DestinationPath;
        }

        /// <summary>
        /// 重命名文件：如果文件名重了则在文件名加[数字]标志
        /// </summary>
        /// <param name="FileName">原始文件名</param>
        /// <returns></returns>
        public static string NewFileName( string FileName)
        {
            if (!string.IsNullOrEmpty(FileName))
            {
                // 正则表达式
                Regex re = new Regex(@"\[([^\]]*)\]");
                // Every bracketed group in the name is rewritten, not only the last one.
                // "photo[3].jpg" becomes "photo[4].jpg", and "photo.jpg" becomes "photo.jpg[1]"
                // because the mark is appended after the extension.
                MatchCollection ms = re.Matches(FileName);
                if (ms != null && ms.Count > 0)
                {
                    FileName = Regex.Replace(FileName, @"\[([^\]]*)\]", myEvaluator);
                }
                else
                {
                    FileName = FileName + "[1]";
                }

            }
            return FileName;
        }

        /// <summary>
            /// 回调方法，用来完成具体替换过程的实现 
            /// </summary>
        private static string myEvaluator(Match m)
        {
            int retult=0;
            // Group 1 is the text inside the brackets. "[]" becomes "[0]", and non-numeric text
            // such as "[x]" makes Convert.ToInt32 throw FormatException.
            string maxNumStr= m.Groups[1].Value;
            if (!string.IsNullOrEmpty(maxNumStr))
            {
                retult = Convert.ToInt32(maxNumStr) + 1;
            }
            return "[" + retult + "]";
		}

        /// <summary>
        /// 获取某类型的文件的图标（VS中的设定值为Resource）
        /// </summary>
        /// <param name="filetype"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static BitmapImage GetIconImage(IPhoneConnector.FileType filetype, string filename, bool Isstorage)
        {
            BitmapImage ret = null;
            
            // A null filename throws here.
            filename = filename.ToLower();
            // Only folders get a choice: the storage image when Isstorage is set, otherwise the
            // folder icon. Every other file type gets the same default icon.
            if (filetype == IPhoneConnector.FileType.Folder)
            {
                if (Isstorage)
                {
                    ret = new BitmapImage(new Uri("../Resource/Image/Tree/general_storage.png", UriKind.RelativeOrAbsolute));
                  
                }
                else
                {
                    ret = new BitmapImage(new Uri("../Resource/SystemIcon/folder.ico", UriKind.RelativeOrAbsolute));
                }
            }
            else
            {
                ret = new BitmapImage(new Uri("../Resource/SystemIcon/DefaultIcon.ico", UriKind.Relative));
            }
            return ret;
        }
        /// <summary>
        /// 获取文件的图标
        /// </summary>
        static Dictionary<string, ImageSource> DictionLargeIcon = new Dictionary<string, ImageSource>();
        /// <summary>
        /// Returns null for a null or empty name, or when icon creation fails.
        /// </summary>
        public static ImageSource GetIconImage(string filename)
        {
            ImageSource ret = null;
            try
            {
                string suffix ="";
                if (!string.IsNullOrEmpty(filename))
                {
                    // The key keeps the dot and the original case, so "Report.PDF" gives ".PDF",
                    // which is cached separately from ".pdf". Names without a dot share the fixed
                    // key ".lock_s".
                    int index = filename.LastIndexOf(".");
                    if (index == -1)
                    {
                        suffix = ".lock_s";
                    }
                    else
                    {
                        suffix = filename.Substring(index, filename.Length - index);
                    }
                    if (DictionLargeIcon.ContainsKey(suffix))
                    {
                        ret = DictionLargeIcon[suffix];
                    }
                    else
                    {
                        // The null ret passed in is overwritten. The image is added to the cache
                        // only after it is created successfully, so a failure leaves no entry.
                        ret = CreateLargeIcon(ret, suffix);
                        DictionLargeIcon.Add(suffix, ret);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, and the caller receives null.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
            return ret;
        }
        /// <summary>
        /// 创建大图标
        /// </summary>
        /// <returns></returns>
        private static ImageSource CreateLargeIcon(ImageSource ImgSource,string suffix)
        {
            // The Icon is disposed only after it is converted, because conversion needs the live
            // handle.
            Icon icon = ApiFunction.GetLargeIcon(suffix);
            ImgSource = IconUtilities.ToImageSource(icon);
            icon.Dispose();
            return ImgSource;
        }
        /// <summary>
        /// 获取小图标
        /// </summary>
        static Dictionary<string, ImageSource> DictionSmallIcon = new Dictionary<string, ImageSource>();
        public static ImageSource GetSmallIconImage(string filename)
        {
            ImageSource ret = null;
            try
            {
                string suffix="";
                if (!string.IsNullOrEmpty(filename))
                {
                    int index = filename.LastIndexOf(".");
                    if (index == -1)
                    { 
                        suffix = ".lock_s";
                    }
                    else
                    {
                        suffix = filename.Substring(index, filename.Length - index);
                    }
                    if (DictionSmallIcon.ContainsKey(suffix))
                    {
                        ret = DictionSmallIcon[suffix];
                    }
                    else
                    {
                        // This follows the same steps as the large-icon path. The image is cached
                        // before the Icon is disposed, and if conversion throws, nothing is
                        // cached.
                        Icon icon = ApiFunction.GetSmallIcon(suffix);
                        ret = IconUtilities.ToImageSource(icon);
                        DictionSmallIcon.Add(suffix, ret);
                        icon.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with its stack trace, and the method returns null.
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
            return ret;
        }
    }
}
