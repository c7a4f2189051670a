/*
 * Abstract base that holds the shared iTunes COM application and three save folders. The folders
 * are Music, Mobile Applications and Books, all under "iTunes Media" next to the library file.
 * InitiTunesInstence creates the COM object once. If the media or app path is empty, it also works
 * out the folders from the library's XML path, with a fallback lookup, and creates any that are
 * missing. Subclasses must call InitiTunesInstence before they use itApp or
 * ControliTunesBrowserWindow.
 */
using System;
using System.IO;
using ToolsHelper.SysLog;
using iTunesAnalyze;
using iTunesAnalyze.Util;
using iTunesLib;
using iTunesAnalyze.iTunesLibCom.Model;

namespace iTunesAnalyze.iTunesLibCom
{
    public abstract class iTunesLibCOM
    {
        /// <summary>
        /// These paths are filled by GetiTunesFileSavePath. They stay null if no library folder is
        /// found.
        /// </summary>
        private string _saveMediaPath;
        private string _saveAppPath;
        public string SaveMediaPath
        {
            get { return _saveMediaPath; }
            set { _saveMediaPath = value; }
        }
        public string SaveAppPath
        {
            get { return _saveAppPath; }
            set { _saveAppPath = value; }
        }

        private string _saveBookPath = "";
        public string SaveBookPath
        {
            get { return _saveBookPath; }
            set { _saveBookPath = value; }
        }


        /// <summary>
        /// A public field shared with subclasses. It is null until InitiTunesInstence runs and
        /// again after a subclass clears it.
        /// </summary>
        public iTunesApp itApp;

        /// <summary>
        /// 初始化iTunes COM 实例
        /// </summary>
        public void InitiTunesInstence()
        {
            LogMessager.WriteInfo("Init iTunes COM Interface");
            // An existing instance is reused, so repeated calls create no second COM object.
            if (itApp == null)
            {
                Guid iTunesAppGuid = new Guid("DC0C2640-1415-4644-875C-6F4D769839BA");
                // The COM class is found by its CLSID and created through Activator; the result is
                // cast to iTunesApp.
                itApp = (iTunesLib.iTunesApp)Activator.CreateInstance(Type.GetTypeFromCLSID(iTunesAppGuid));
            }

            LogMessager.WriteInfo("-------------------------------------GetiTunesFileSavePath Method");
            // Only the media and app paths are checked here. An empty book path alone does not
            // trigger the lookup.
            if ((String.IsNullOrEmpty(SaveMediaPath) || String.IsNullOrEmpty(SaveAppPath)))
            {
                GetiTunesFileSavePath();
            }
            LogMessager.WriteInfo("Init iTunes COM Interface Complete");
        }

        /// <summary>
        /// 控制iTunes浏览器窗口
        /// </summary>
        /// <param name="windowType"></param>
        /// <param name="SetVal"></param>
        public bool ControliTunesBrowserWindow(WindowType windowType, bool SetVal)
        {
            // Returns false when there is no browser window, when windowType matches no case, or
            // when the COM setter throws. itApp itself must be non-null.
            bool optstatus = false;
            if (itApp.BrowserWindow != null)
            {
                try
                {
                    switch (windowType)
                    {
                        case WindowType.Maximized: itApp.BrowserWindow.Maximized = SetVal; optstatus = true; break;
                        case WindowType.Minimized: itApp.BrowserWindow.Minimized = SetVal; optstatus = true; break;
                        case WindowType.Visible: itApp.BrowserWindow.Visible = SetVal; optstatus = true; break;
                        case WindowType.Zoomed: itApp.BrowserWindow.Zoomed = SetVal; optstatus = true; break;
                    }
                }
                catch (Exception e)
                {
                    optstatus = false;
                }
            }
            return optstatus;
        }

        /// <summary>
        /// 虚类方法:子类派生
        /// </summary>
        public abstract bool SetiTunesWindowMinmized();

        private void GetiTunesFileSavePath()
        {
            string xmlpath = "";
            try
            {
                xmlpath = itApp.LibraryXMLPath;
            }
            catch (Exception ex)
            {
                xmlpath = "";
                LogMessager.WriteInfo("Get iTunesLibrary Xml file exception:" + ex.Message);
            }

            if (String.IsNullOrEmpty(xmlpath))
            {
                // When the COM property fails or returns empty, the path comes from
                // UtilTool.GetiTunesLibraryItlFilePath instead.
                xmlpath = UtilTool.GetiTunesLibraryItlFilePath();
            }
            if (!String.IsNullOrEmpty(xmlpath))
            {
                // Only the containing folder is used, so the XML or the fallback path works the
                // same way: D:\Lib\iTunes Library.xml gives D:\Lib\iTunes Media\Music.
                String itlFileFolder = Path.GetDirectoryName(xmlpath);
                if (!string.IsNullOrEmpty(itlFileFolder) && Directory.Exists(itlFileFolder))
                {
                    String tranferFolderDir = Path.Combine(itlFileFolder, "iTunes Media");
                    if (!Directory.Exists(tranferFolderDir))
                    {
                        Directory.CreateDirectory(tranferFolderDir);
                    }
                    SaveMediaPath = Path.Combine(tranferFolderDir, "Music");
                    if (!Directory.Exists(SaveMediaPath))
                    {
                        Directory.CreateDirectory(SaveMediaPath);
                    }
                    SaveAppPath = Path.Combine(tranferFolderDir, "Mobile Applications");
                    if (!Directory.Exists(SaveAppPath))
                    {
                        Directory.CreateDirectory(SaveAppPath);
                    }

                    SaveBookPath = Path.Combine(tranferFolderDir, "Books");
                    if (!Directory.Exists(SaveBookPath))
                    {
                        Directory.CreateDirectory(SaveBookPath);
                    }
                }
                else
                {
                    // If the folder is missing, the save paths keep their old values and only a
                    // log entry is written.
                    LogMessager.WriteInfo("iTunesLirary iTunes Directory Not Exist.");
                }
            }
        }
    }
}
