/*
 * Deletes the chosen device files and folders as one procedure. A jailbroken device's items are
 * deleted through its full file system, the others through the media file system. When the run
 * ends the page gets back the items to take off its view: the tile panels or the grid rows,
 * chosen by the view that was shown, with the deleted folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using IPhoneConnector;
using ralviTo.Classes.ProcedureCtrl;
using ralviTo.Classes.ResManager;
using ToolsHelper.SysLog;

namespace ralviTo.Classes.FileSystemModel
{
    public class DeleteFileSystem : AbstractProcedure
    {
        private CIPod _pod;
        private List<DeleteFiles> _deletePath;
        private bool _isJailbreaked;
        private DeleteObject _deleteObject;
        /// <summary>
        /// Tile panels of the deleted items (ListBox view).
        /// </summary>
        private IList _deletePanel;
        /// <summary>
        /// Grid rows of the deleted items (DataGrid view).
        /// </summary>
        private List<FileInfoModel> _deleteModel;
        private List<IPhoneFileInfo> _deleteFolder;

        public DeleteFileSystem(CIPod pod, List<DeleteFiles> DeletePath, bool IsJailbreaked, DeleteObject deleteobj, IList DeletePanel, List<FileInfoModel> DeleteModel, List<IPhoneFileInfo> DeleteFolder)
        {
            _pod = pod;
            _deletePath = DeletePath;
            _isJailbreaked = IsJailbreaked;
            _deleteObject = deleteobj;
            _deletePanel = DeletePanel;
            _deleteModel = DeleteModel;
            _deleteFolder = DeleteFolder;
        }

        protected override void InitProcedure()
        {
            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM001"));
        }

        protected override void DoProcedure()
        {
            int count = _deletePath == null ? 0 : _deletePath.Count;
            if (_pod != null && count > 0)
            {
                DeviceFileSystem fileSystem = _isJailbreaked ? _pod.iPod.JailbreakFileSystem : _pod.FileSystem;
                for (int i = 0; i < count; i++)
                {
                    DeleteFiles item = _deletePath[i];
                    try
                    {
                        fileSystem.DeleteItem(item.Filespath);
                        this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("IDEL001", new string[] { (i + 1).ToString(), count.ToString(), System.IO.Path.GetFileName(item.Filespath.TrimEnd('/')) }));
                        Thread.Sleep(0);
                    }
                    catch (Exception e)
                    {
                        // A failure on one item is only logged, so the rest are still deleted.
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Exception);
                    }
                }
            }
            object updateDate = _deleteObject == DeleteObject.ListBox ? (object)_deletePanel : _deleteModel;
            this.CompeleteFileSystemProcedure(updateDate, _deleteObject, _deleteFolder);
        }
    }
}
