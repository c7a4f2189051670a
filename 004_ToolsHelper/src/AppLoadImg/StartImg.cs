/*
 * Hands the windows the files of the program images. An image is the file LoadImg\<name>.png
 * beside the program; one the program does not ship is a blank placeholder written once to the
 * LoadImg folder under the app data path. Paths are absolute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ToolsHelper.AppLoadImg
{
    public class StartImg
    {
        private static StartImg _instence = null;
        private static readonly object _lockObj = new object();
        // A 1x1 transparent PNG.
        private const string BlankPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=";
        private Dictionary<LoadImg, string> _imgPaths = new Dictionary<LoadImg, string>();

        private StartImg()
        {
            foreach (LoadImg img in Enum.GetValues(typeof(LoadImg)))
            {
                _imgPaths[img] = FindImage(img);
            }
        }

        /// <summary>
        /// The first call finds every image.
        /// </summary>
        public static StartImg getInstence()
        {
            lock (_lockObj)
            {
                if (_instence == null)
                {
                    _instence = new StartImg();
                }
                return _instence;
            }
        }

        public string GetLoadImg(LoadImg img)
        {
            return _imgPaths[img];
        }

        private static string FindImage(LoadImg img)
        {
            string fileName = img.ToString() + ".png";
            string shipped = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LoadImg"), fileName);
            if (File.Exists(shipped))
            {
                return shipped;
            }
            string placeholder = Path.Combine(Path.Combine(CommonTools.GetAPPDATAPath(), "LoadImg"), fileName);
            try
            {
                if (!File.Exists(placeholder))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(placeholder));
                    File.WriteAllBytes(placeholder, Convert.FromBase64String(BlankPng));
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("Write image {0} error:{1}", placeholder, ex.Message));
            }
            return placeholder;
        }
    }
}
