// Stand-in for the maker's device library: the converter that turns media files a device can't play into ones
// it can (audio to .m4a, video to .mp4) by running the ffmpeg.static.exe that ships beside the program, one
// queued file after the other on its own thread, with a picture of each video for its artwork.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CalrivioPodDevice.Data.Device
{
    public class MediaConverter
    {
        public const string MsgConvertFailed = "MSG_Convert_Failed";
        public const string MsgCompleted = "MSG_COM_Transfer_Completed";

        private static readonly string[] VideoExtensions = { ".avi", ".wmv", ".mkv", ".flv", ".mpg", ".mpeg", ".3gp", ".rm", ".rmvb", ".asf", ".vob", ".mp4", ".m4v", ".mov" };
        private static readonly string[] AudioExtensions = { ".wma", ".flac", ".ogg", ".ape", ".amr", ".wav", ".mp3", ".m4a", ".aac" };
        private static MediaConverter _instence;

        private readonly List<string> _queue = new List<string>();
        private volatile bool _cancel;
        private Process _running;

        public delegate void EncodeProgressHandler(string FileName, long CurrItemDateTime, long CurrItemTotalDateTime, long CurrDateTime, long TotalDateTime, double SingleProgressValue, double TotalProgressValue);
        public delegate void EncodeFinishedHandler(bool Success, string EncodedMediaPath, string ThumbnailPath, string EncodingLog);
        public delegate void EncodeProgressMessageHandler(string fileName);
        public delegate void EncodePopupHandler(string messID, ErrorLevelEnum errLevel, params object[] parms);
        public delegate void AllEncodeFinishedHandler(string messID, params object[] parms);

        public event EncodeProgressHandler EncodeProgressEvent;
        public event EncodeFinishedHandler EncodeFinishedEvent;
        public event EncodeProgressMessageHandler EncodeProgressMessageEvent;
        public event EncodePopupHandler EncodePopupEvent;
        public event AllEncodeFinishedHandler AllEncodeFinishedEvent;

        private MediaConverter()
        {
            OutputPathList = new List<string>();
            ConvertArtwork = new Dictionary<string, string>();
        }

        public static MediaConverter getInstence()
        {
            if (_instence == null)
                _instence = new MediaConverter();
            return _instence;
        }

        /// <summary>The files waiting to be converted.</summary>
        public string[] ConvertDescrQueue
        {
            get { lock (_queue) return _queue.ToArray(); }
        }

        /// <summary>The converted files of the last run.</summary>
        public List<string> OutputPathList { get; private set; }

        /// <summary>The picture made for each converted video (converted file → picture file).</summary>
        public Dictionary<string, string> ConvertArtwork { get; private set; }

        /// <summary>Queues a file when its kind may be converted for the target; false when it may not.</summary>
        public bool CreateConvertInfo(string filePath, bool supportVideoConvert, bool supportAudioConvert, bool supportVideo, bool supportAudio)
        {
            string ext = Path.GetExtension(filePath).ToLowerInvariant();
            bool isVideo = Array.IndexOf(VideoExtensions, ext) >= 0;
            bool isAudio = Array.IndexOf(AudioExtensions, ext) >= 0;
            if (!(isVideo && supportVideoConvert && supportVideo) && !(isAudio && supportAudioConvert && supportAudio))
                return false;
            lock (_queue)
                _queue.Add(filePath);
            return true;
        }

        /// <summary>Deletes the pictures made by the last run.</summary>
        public void CleanConvertThumbnail()
        {
            foreach (string picture in ConvertArtwork.Values)
            {
                try { File.Delete(picture); }
                catch (IOException) { }
            }
            ConvertArtwork.Clear();
        }

        /// <summary>Converts the queued files into outputFolder on its own thread.</summary>
        public void ConvertMedia(string outputFolder, bool isTargetOpen)
        {
            _cancel = false;
            string[] files = ConvertDescrQueue;
            Thread thread = new Thread(() => ConvertAll(files, outputFolder));
            thread.IsBackground = true;
            thread.Name = "MediaConverter";
            thread.Start();
        }

        public void ConverterCancel()
        {
            _cancel = true;
            Process running = _running;
            try
            {
                if (running != null && !running.HasExited)
                    running.Kill();
            }
            catch (InvalidOperationException) { }
        }

        /// <summary>Forgets the queue and the outputs of the last run.</summary>
        public void ReInit()
        {
            lock (_queue)
                _queue.Clear();
            OutputPathList = new List<string>();
            ConvertArtwork = new Dictionary<string, string>();
            _cancel = false;
        }

        private void ConvertAll(string[] files, string outputFolder)
        {
            string ffmpeg = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg.static.exe");
            for (int i = 0; i < files.Length && !_cancel; i++)
            {
                string source = files[i];
                bool isVideo = Array.IndexOf(VideoExtensions, Path.GetExtension(source).ToLowerInvariant()) >= 0;
                string name = Path.GetFileNameWithoutExtension(source);
                string target = Path.Combine(outputFolder, name + (isVideo ? ".mp4" : ".m4a"));
                for (int n = 1; File.Exists(target); n++)
                    target = Path.Combine(outputFolder, name + " (" + n + ")" + (isVideo ? ".mp4" : ".m4a"));
                EncodeProgressMessageHandler message = EncodeProgressMessageEvent;
                if (message != null)
                    message(Path.GetFileName(source));

                string log;
                bool success = RunFFmpeg(ffmpeg, isVideo
                    ? string.Format("-y -i \"{0}\" -c:v libx264 -c:a aac \"{1}\"", source, target)
                    : string.Format("-y -i \"{0}\" -vn -c:a aac \"{1}\"", source, target), out log) && File.Exists(target);
                string thumbnail = null;
                if (success)
                {
                    OutputPathList.Add(target);
                    if (isVideo)
                    {
                        thumbnail = Path.ChangeExtension(target, ".jpg");
                        string thumbLog;
                        if (RunFFmpeg(ffmpeg, string.Format("-y -ss 1 -i \"{0}\" -vframes 1 \"{1}\"", target, thumbnail), out thumbLog) && File.Exists(thumbnail))
                            ConvertArtwork[target] = thumbnail;
                        else
                            thumbnail = null;
                    }
                }
                else
                {
                    EncodePopupHandler popup = EncodePopupEvent;
                    if (popup != null)
                        popup(MsgConvertFailed, ErrorLevelEnum.Error, Path.GetFileName(source));
                }
                EncodeProgressHandler progress = EncodeProgressEvent;
                if (progress != null)
                    progress(Path.GetFileName(source), 1, 1, i + 1, files.Length, 100, (i + 1) * 100.0 / files.Length);
                EncodeFinishedHandler finished = EncodeFinishedEvent;
                if (finished != null)
                    finished(success, success ? target : null, thumbnail, log);
            }
            AllEncodeFinishedHandler all = AllEncodeFinishedEvent;
            if (all != null)
                all(MsgCompleted);
        }

        private bool RunFFmpeg(string ffmpeg, string arguments, out string log)
        {
            log = "";
            if (!File.Exists(ffmpeg))
                return false;
            ProcessStartInfo info = new ProcessStartInfo(ffmpeg, arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardError = true;
            try
            {
                using (Process process = Process.Start(info))
                {
                    _running = process;
                    log = process.StandardError.ReadToEnd();
                    process.WaitForExit();
                    _running = null;
                    return process.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                log = ex.Message;
                return false;
            }
        }
    }
}
