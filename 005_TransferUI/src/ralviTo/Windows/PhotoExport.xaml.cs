/*
 * Copies a list of photos from a connected device into a folder, one file at a time. Window_Loaded
 * finds the device and listens for disconnects, and InitData shows the totals and starts Export at
 * index 0. Export takes the photo at that index, updates the labels and passes it through
 * ExportFile to ThreadStart. ThreadStart copies the file on a new thread, then calls Export again
 * from that thread with the next index. Reaching the end of the list closes the window, while
 * cancelling or unplugging goes through CheckThreadStop. NewExportPath is the shared record of
 * which file is partly written.
 */
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.Photo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ralviTo.Windows
{
    /// <summary>
    /// PhotoExport.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoExport : Window
    {
        //创建threading
        private CIPod Pod;
        private Thread CopyFileThread;
       
        private string ExportPath = "";
        private string PhotoPath = "";
        /// <summary>
        /// Destination of the file now being copied; CheckThreadStop deletes this path, so it is
        /// cleared once every file is done.
        /// </summary>
        private string NewExportPath = "";
       
       
        private CIPodConnect conn = CIPodConnect.GetInstance();

        //导出PhotoSession判断导出后的开关
        bool ExportResult;

        public string Infinity { get; set; }

        public List<Photo> FileList { get; set; }

        private double TotalSize { get; set; }
        public int FileNum { get; set; }
        public string FileSize { get; set; }
        public string FileName { get; set; }

        public PhotoExport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// indentfy is the key that Window_Loaded uses to look up the device.
        /// </summary>
        public PhotoExport(string indentfy,List<Photo> filelist,string exportpath)
        {
            Infinity = indentfy;
            FileList = filelist;
            ExportPath = exportpath;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no key, Pod stays null, so ExportFile does nothing and the chain stops after
            // the first label update.
            if (Infinity != null)
            {
                Pod = CIPodManager.getInstence().GetCIPodByKey(Infinity.ToString());
                conn.OnIPodDisconnected += OnMonitorCloseConnected;
            }

            InitData();
        }

		public void InitData()
		{
			if (FileList != null && FileList.Count > 0)
			{
				string num = "0";
				num = ToolsHelper.Tool.CommonTools.GetFileSizeString(FileList.Sum((Photo p) => p.FileSize), 2);
				LabExportInfo.Content = string.Format("A total of {0} music,Total Capacity {1}MB", FileList.Count, num);
				// Starts the copy chain at zero-based index 0; each finished copy calls Export
				// with the next index.
				Export(ExportPath, 0);
			}
		}

        /// <summary>
        /// count is the zero-based index of the next photo. For example, with count 0 it exports
        /// FileList[0], sets FileNum to 1, and the copy thread later calls Export with 1. When
        /// count equals FileList.Count, it finishes.
        /// </summary>
        public void Export(string ExportPath, int count)
        {
            if (!string.IsNullOrEmpty(ExportPath))
            {

                if (count < FileList.Count)
                {
                    Photo photo = FileList[count];
                    PhotoPath = photo.Directory;

                    FileName = photo.Title;

                    NewExportPath = System.IO.Path.Combine(ExportPath, FileName);

                    FileSize = String.Format("{0}MB", (ToolsHelper.Tool.CommonTools.GetFileSizeString(photo.FileSize, 2)));
                    count++;
                    this.FileNum = count;
                  
                    // Goes through the Dispatcher because, after the first file, Export runs on
                    // the copy thread.
                    LabProgressInfo.Dispatcher.Invoke(new Action(()=> {
                        LabProgressInfo.Content = String.Format("Exporting the first {0} music，music Size {1},music Name:{2}!", this.FileNum, this.FileSize, this.FileName);
                    }));
                    ExportFile(PhotoPath, NewExportPath, FileNum);
                }
                else
                {
                    // Clearing the path stops a later disconnect or close from deleting the last
                    // completed file. Setting ExportResult makes Window_Closing skip its prompt.
                    NewExportPath = null;
                    ExportResult = true;
                    this.Dispatcher.Invoke(new Action(()=> {
                        Close();
                    }));
                }
              
            }
            else
            {
               MessageBox.Show("Please select the export file path！");
            }
         
        }

        private void ThreadStart(string FileOriginalPath, string ExportDestinationPath, int MusicNum)
        {
            try
            {
                // Both branches call Export with MusicNum, which is already the next index. When
                // it equals FileList.Count, Export closes the window, so the progress bar is only
                // reset while more files remain.
                CopyFileThread = new Thread((() =>
                {
                    try
                    {
                        Pod.FileSystem.CopyFileFromDevice(FileOriginalPath, ExportDestinationPath);
                        Pod.FileSystem.FileCopyProgress -= _phone_FileCopyProgress;
                        if (MusicNum < FileList.Count)
                        {
                            this.Dispatcher.Invoke(new Action(() => {
                                progressBar1.Value = 0;
                            }));
                            Export(ExportPath, MusicNum);
                        }
                        else
                        {
                            Export(ExportPath, MusicNum);
                        }
                    }
                    catch (Exception)
                    {
                        // A failed copy ends only this thread; the window stays open and closing
                        // it removes the partial file.
                        Pod.FileSystem.FileCopyProgress -= _phone_FileCopyProgress;
                    }

                }));

                CopyFileThread.Name = MusicNum.ToString();
                // Subscribed before Start so progress from the start of the copy reaches the bar,
                // and removed by the thread once its copy ends or fails.
                Pod.FileSystem.FileCopyProgress += _phone_FileCopyProgress;
                CopyFileThread.Start();
            }
            catch (Exception)
            {
                ExportResult = true;
                MessageBox.Show("线程未能正常启动,请勿随便拔插!");
            }
        }

       
        private void ExportFile(string FileOriginalPath, string ExportPath,int FileNum)
        {
            //判断pod是否为空
            if (Pod != null)
            {
                if (!String.IsNullOrEmpty(ExportPath))
                {
                    ThreadStart(FileOriginalPath, ExportPath,FileNum);
                }
                else
                {
                    MessageBox.Show("Please select the export path!");
                }
            }
        }
      

        /// <summary>
        /// Rounds the ratio to two decimals through a string, then scales it to percent. For
        /// example, 512 of 2048 bytes gives "0.25", which becomes 25. A zero length is skipped so
        /// there is no division by zero.
        /// </summary>
        private void _phone_FileCopyProgress(long fileLength, long bytesCopied, int byteCopy)
        {
            if (fileLength != 0)
            {
                double copied = Convert.ToDouble(bytesCopied);
                double total = Convert.ToDouble(fileLength);
                double res = copied / total;
                string Result = res.ToString("0.00");
                this.Dispatcher.Invoke(new Action(() => {
                    progressBar1.Value = (Convert.ToDouble(Result)) * 100;
                }));
            }
        }

        /// <summary>
        /// Acts only while a file is in progress, meaning NewExportPath is not empty.
        /// </summary>
        private void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            if (sender != null)
            {
                if (!String.IsNullOrEmpty(NewExportPath))
                    CheckThreadStop();
            }
        }
       

        private void CloseFileFileStream()
        {
            if (Pod.FileSystem.ExportSourceFile != null)
                Pod.FileSystem.ExportSourceFile.Close();
            if (Pod.FileSystem.ExportDestinationFile != null)
                Pod.FileSystem.ExportDestinationFile.Close();
        }
      
        /// <summary>
        /// 导出View关闭的时候提醒
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Asks only while the export is unfinished. OK stops the copy and removes the partial
            // file, and Cancel keeps the window open. A window that closes stops listening for
            // disconnects.
            if (!ExportResult)
            {
                var result = MessageBox.Show("Exporting the file,Sure to close the window?", "Tips", MessageBoxButton.OKCancel);

                if (result.ToString() == "OK")
                {
                    CheckThreadStop();
                }
                else
                {
                    e.Cancel = true;
                }


            }
            if (!e.Cancel)
                conn.OnIPodDisconnected -= OnMonitorCloseConnected;

        }
        /// <summary>
        /// Sets the device's cancel flag, aborts the copy thread until it is dead, and deletes the
        /// partial file. ExportResult is set before Close so Window_Closing does not prompt again.
        /// Any exception here is swallowed.
        /// </summary>
        private void CheckThreadStop()
        {
            try
            {
                Pod.FileSystem.IsCopyCanceled = true;
                while (CopyFileThread.IsAlive)
                {
                    CopyFileThread.Abort();
                }
                if (!String.IsNullOrEmpty(NewExportPath))
                    DeleteFile(NewExportPath);
                ExportResult = true;
                this.Dispatcher.Invoke(new Action(()=> {
                    Close();
                }));
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Deletes only when the file exists, so a copy that never created its file is ignored.
        /// </summary>
        private void DeleteFile(string newexportpath)
        {
            if (System.IO.File.Exists(newexportpath))
                System.IO.File.Delete(newexportpath);
        }


    }
    
}
