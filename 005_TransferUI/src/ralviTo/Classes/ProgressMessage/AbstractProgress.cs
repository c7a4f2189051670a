/*
 * Base of every transfer job shown in a progress window. startProgress runs BeforeProgress on the
 * caller's thread (it may open dialogs and refuse the run), then runs DoProgress on the thread th.
 * The job reports through events that the progress windows subscribe to; the protected ...Evt
 * methods raise them and skip events that have no subscribers. The counters and sizes are shared
 * by the subclasses: CalculateFileSize adds a file to the running total before it is copied, and
 * OnFileCopyProgress turns the device's copy progress into the time and percentage shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using ToolsHelper.RegisterInfo;

namespace ralviTo.Classes.ProgressMessage
{
    public abstract class AbstractProgress
    {
        public delegate void ProgressEventHandler(string message);
        public delegate void FileProgressMessageHandler(string message);
        public delegate void FileProgressEventHandler(long TotalTime, long TakeTime, double singleProgressValue, double totalProgressValue);
        public delegate void ProgressErrorHandler(string message, bool abrogation);
        public delegate void ProductLimitShowHandle(CIPod ciPod, string shareWindow);
        public delegate void ProgressPopupHandler(string message);
        public delegate void ProgressCompleteHandle(bool closeFlag, string message);
        public delegate void FileMessageTextBoxHandler(string message);
        public delegate void FilesDictionaryHandler(FileSystemImportModel ImportModel);

        #region Events
        public event ProgressEventHandler ProgressMessageEvent;
        public event FileProgressMessageHandler FileProgressMessageEvent;
        public event FileProgressEventHandler FileProgressEvent;
        public event ProgressErrorHandler ProgressErrorEvent;
        public event ProductLimitShowHandle ProductLimitShowEvent;
        public event ProgressPopupHandler ProgressPopupEvent;
        public event ProgressCompleteHandle Completed;
        public event FileMessageTextBoxHandler ProgressTextBoxEvent;
        public event FilesDictionaryHandler FilesDictionaryEvent;
        #endregion

        /// <summary>
        /// Device the job works on; subclasses look it up by its key in their constructors.
        /// </summary>
        public CIPod _pod;
        /// <summary>
        /// Thread that runs DoProgress; the progress window suspends and resumes it while it asks
        /// whether to cancel.
        /// </summary>
        public Thread th;
        /// <summary>
        /// Set to stop the job; the loops of DoProgress check it before each file.
        /// </summary>
        public bool ThreadBreak = false;

        protected SoftwareInfo software = SoftwareInfo.getInstence();
        protected int successcount = 0;
        protected int faildcount = 0;
        protected int exsitcount = 0;
        protected int ignorecount = 0;
        /// <summary>
        /// Media types of skipped files, shown to the user after the run.
        /// </summary>
        protected HashSet<string> ignoreMediaTypeSet = new HashSet<string>();
        /// <summary>
        /// Counts already used on this device by an unregistered copy, read in BeforeProgress.
        /// </summary>
        protected int DeviceExportNum = 0;
        protected int DeviceImportNum = 0;
        /// <summary>
        /// Paths written on the computer by an export.
        /// </summary>
        protected List<string> FilePath = new List<string>();
        /// <summary>
        /// Sum of the sizes of the files of the run, the size of the file being copied and how much
        /// of it is copied.
        /// </summary>
        protected long transTotalSize = 0;
        protected long currentFileSize = 0;
        protected long currentFileCopidSize = 0;
        /// <summary>
        /// Bytes of the files already copied in full.
        /// </summary>
        private long _transferredSize = 0;
        /// <summary>
        /// Measures the time taken by the copy; started by DoProgress when the copying begins.
        /// </summary>
        protected Stopwatch CalculateTimer = new Stopwatch();

        private int _totalItem = 0;
        private int _currentItem = 0;

        /// <summary>
        /// Number of files the copy pass works on.
        /// </summary>
        protected int TotalItem
        {
            get { return _totalItem; }
            set { _totalItem = value; }
        }

        /// <summary>
        /// Number of files done; setting it moves the overall progress.
        /// </summary>
        protected int CurrentItem
        {
            get { return _currentItem; }
            set
            {
                _currentItem = value;
                _transferredSize += currentFileSize;
                currentFileSize = 0;
                currentFileCopidSize = 0;
                OnProgress();
            }
        }

        protected abstract bool BeforeProgress();
        protected abstract void DoProgress();

        /// <summary>
        /// Runs BeforeProgress on the caller's thread and, when it lets the job go on, DoProgress on
        /// its own thread.
        /// </summary>
        public void startProgress()
        {
            if (!BeforeProgress())
            {
                return;
            }
            th = new Thread(new ThreadStart(DoProgress));
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Stops the job at its next file.
        /// </summary>
        public void StopTransfer()
        {
            ThreadBreak = true;
        }

        /// <summary>
        /// Cancel asked by the user.
        /// </summary>
        public virtual bool SyncCancel()
        {
            ThreadBreak = true;
            return true;
        }

        /// <summary>
        /// The progress window closes: the job stops at its next file.
        /// </summary>
        public virtual bool WindowCloseToEndSync()
        {
            ThreadBreak = true;
            if (CalculateTimer.IsRunning)
            {
                CalculateTimer.Stop();
            }
            return true;
        }

        /// <summary>
        /// Adds a file to the total of the run before it is copied.
        /// </summary>
        protected void CalculateFileSize(string filePath)
        {
            currentFileSize = new System.IO.FileInfo(filePath).Length;
            currentFileCopidSize = 0;
            transTotalSize += currentFileSize;
        }

        /// <summary>
        /// Copy progress of one file from the device library: works out the share of the file and
        /// of the run that is done and the time the whole run takes at this speed.
        /// </summary>
        protected void OnFileCopyProgress(long fileLength, long bytesTransferred, int byteCopy)
        {
            currentFileSize = fileLength;
            currentFileCopidSize = bytesTransferred;
            OnProgress();
        }

        private void OnProgress()
        {
            double single = currentFileSize > 0 ? currentFileCopidSize * 100.0 / currentFileSize : 100;
            long done = _transferredSize + currentFileCopidSize;
            double total;
            if (transTotalSize > 0)
            {
                total = done * 100.0 / transTotalSize;
            }
            else
            {
                total = TotalItem > 0 ? _currentItem * 100.0 / TotalItem : 0;
            }
            if (total > 100)
            {
                total = 100;
            }
            long takeTime = (long)CalculateTimer.Elapsed.TotalSeconds;
            long totalTime = total > 0 ? (long)(takeTime * 100 / total) : 0;
            if (FileProgressEvent != null)
            {
                FileProgressEvent(totalTime, takeTime, single, total);
            }
        }

        /// <summary>
        /// Tells whether the device takes a file of the given media type (a value of MediaType).
        /// </summary>
        protected bool CheckSupportMediaType(CIPod pod, int mediaTypeInt, bool isVideo)
        {
            MediaType mediaType = (MediaType)mediaTypeInt;
            bool support = true;
            switch (mediaType)
            {
                case MediaType.eNotSupport:
                case MediaType.eunknown:
                case MediaType.ePhoto:
                    support = false;
                    break;
                case MediaType.Video:
                case MediaType.VideoPodcast:
                case MediaType.MusicVideo:
                case MediaType.TVShow:
                case MediaType.MusicVideoTVShow:
                    support = pod.DeviceInfo.IsSupportVideo;
                    break;
                case MediaType.Podcast:
                    support = pod.DeviceInfo.IsSupportiPodcast;
                    break;
                case MediaType.ITunesU:
                case MediaType.ITunesUAudio:
                    support = pod.DeviceInfo.IsSupportiTunesU;
                    break;
                case MediaType.ITunesUVideo:
                    support = pod.DeviceInfo.IsSupportiTunesU && pod.DeviceInfo.IsSupportVideo;
                    break;
                case MediaType.Ringtone:
                    support = pod.DeviceInfo.IsSupportRingtone;
                    break;
                case MediaType.Book:
                case MediaType.Pdf:
                    support = pod.DeviceInfo.IsSupportIBook;
                    break;
            }
            if (support && isVideo && !pod.DeviceInfo.IsSupportVideo)
            {
                support = false;
            }
            if (!support)
            {
                ignoreMediaTypeSet.Add(mediaType.ToString());
            }
            return support;
        }

        #region Raising the events
        protected void ProcessMessageEvt(string message)
        {
            if (ProgressMessageEvent != null)
            {
                ProgressMessageEvent(message);
            }
        }

        protected void FileProgressMessageEvt(string message)
        {
            if (FileProgressMessageEvent != null)
            {
                FileProgressMessageEvent(message);
            }
        }

        protected void FileMessageToTextBoxEvt(string message)
        {
            if (ProgressTextBoxEvent != null)
            {
                ProgressTextBoxEvent(message);
            }
        }

        protected void ProgressErrorEvt(string message, bool abrogation)
        {
            if (ProgressErrorEvent != null)
            {
                ProgressErrorEvent(message, abrogation);
            }
        }

        public void ProductLimitShowEvt(CIPod ciPod, string shareWindow)
        {
            if (ProductLimitShowEvent != null)
            {
                ProductLimitShowEvent(ciPod, shareWindow);
            }
        }

        public void ProgressPopupEvt(string message)
        {
            if (ProgressPopupEvent != null)
            {
                ProgressPopupEvent(message);
            }
        }

        /// <summary>
        /// The job is over; closeFlag asks the window to close.
        /// </summary>
        protected void CompletedEvt(bool closeFlag, string message)
        {
            if (CalculateTimer.IsRunning)
            {
                CalculateTimer.Stop();
            }
            if (Completed != null)
            {
                Completed(closeFlag, message);
            }
        }

        protected void FilesDictionary(FileSystemImportModel ImportModel)
        {
            if (FilesDictionaryEvent != null)
            {
                FilesDictionaryEvent(ImportModel);
            }
        }
        #endregion
    }
}
