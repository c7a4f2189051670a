/*
 * Copies selected tracks from a source device to a destination device in two phases on top of the
 * AbstractProgress base. BeforeProgress rejects a damaged destination and applies per-device usage
 * limits for unregistered copies. It then starts sync on both devices. DoProgress fetches each
 * selected track, copying it from iOS sources into a MusicCache folder under the destination's
 * temp path and otherwise reading it straight from the source drive, and PrepareTrackData adds it
 * to the destination database while CopiedSource records each source-to-destination pair. In the
 * second phase, AirSync destinations run IOS5Sync and finish in OnTransferCompleteEvent, while
 * other destinations save the database and copy each file in turn. Both paths report success,
 * existing and failed counts, write used counts for unregistered copies, delete the cache and end
 * sync on both devices.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using CalrivioPodLib;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.IPodDevice.FileSystems;
using CalrivioPodLib.Parsers.Artwork;
using TagLib;
using ralviTo.Classes.ResManager;
using ToolsHelper.RegisterInfo;
using CalrivioPodLib.Exceptions;
using ralviTo.Share;
using System.Threading;
using System.Windows.Threading;
using System.Windows;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace ralviTo.Classes.ProgressMessage
{
    public class CopyFileBetweenDevices :AbstractProgress
    {
        /// <summary>
        /// Set in DoProgress to a MusicCache folder under the destination's session temp path;
        /// iOS-source tracks are cached here and the whole folder is deleted once the copy
        /// finishes.
        /// </summary>
        string MusicCacheFolder = "";
        protected DateTime _startTime;
        /// <summary>
        /// Set by StopCopying and after a failed database save; the first-phase loop checks it
        /// before each supported track and stops there.
        /// </summary>
        protected bool _stopFlag;
        /// <summary>
        /// Set true by AnalysisArtwork after it writes embedded artwork to a file in the cache; while
        /// it is true, the folder.jpg lookup is skipped.
        /// </summary>
        protected bool TempArtworkFile;
        private CIPod SourcePod;
        public CIPod DestinationPod;
        private IList CopySource;
        private bool SupportAirSync;
        /// <summary>
        /// Media types of every track added to the destination, handed to ReBindListValueTool after
        /// the sync or the save.
        /// </summary>
        protected HashSet<MediaType> _rebindSet = new HashSet<MediaType>();
        /// <summary>
        /// Maps each selected source track to the track added to the destination database; the
        /// second phase copies files from these pairs, and an empty map means no track reached that
        /// phase.
        /// </summary>
        private System.Collections.Generic.Dictionary<Track, Track> CopiedSource;
        private NodeType.Nodes _selectedNode;
        private Window _window;

        /// <summary>
        /// Both devices are looked up by key; the destination key must resolve because its
        /// DeviceInfo is read here, while a missing source makes BeforeProgress and DoProgress skip
        /// the copy.
        /// </summary>
        public CopyFileBetweenDevices(string sourceidentify, string destinationidentify, IList copysource, NodeType.Nodes selectNode,Window window)
        {
            CIPodManager cipodmanager = CIPodManager.getInstence();
            SourcePod = cipodmanager.GetCIPodByKey(sourceidentify);
            DestinationPod = cipodmanager.GetCIPodByKey(destinationidentify);

            SupportAirSync = DestinationPod.DeviceInfo.IsAirSync;
            CopySource = copysource;
            _selectedNode = selectNode;
            _window = window;
        }

        /// <summary>
        /// The logic before running the copy
        /// </summary>
        protected override bool BeforeProgress()
        {
            // With no source device, the checks and StartSync are skipped and the progress still
            // goes ahead.
            if (this.SourcePod != null)
            {
                // A damaged destination library stops the run before any usage is checked.
                if (DestinationPod.iPod.MediaDamage)
                {
                   
                    this.ProgressErrorEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), DestinationPod.DeviceInfo.DeviceName ), false);
                    return false;
                }
                DeviceRegInfo regInfo = DeviceRegInfo.getInstence();
                // Used counts are read per device serial number; a value of -1 from either device
                // triggers the limit dialog below and ends the run.
                DeviceExportNum = regInfo.CheckUsedTime(SourcePod.DeviceInfo.SerialNumber, RegKeyEnum.ExportedSong);
                DeviceImportNum = regInfo.CheckUsedTime(DestinationPod.DeviceInfo.SerialNumber, RegKeyEnum.ImportedSong);
                if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.AirPodTrans)
                {
                    // For this program type the only gate is CheckSoftwareIsNotSupportiTunes; when
                    // it is true, an update dialog is shown and the run ends as completed.
                    if (software.CheckSoftwareIsNotSupportiTunes())
                    {
                        UpdateProduct up=new UpdateProduct();
                        StatisticsTool.SetWindowOwner(up, _window);
                        up.ShowDialog();
                        this.CompletedEvt(true,"");
                        return false;
                    }
                }
                else
                {
                    if (!SoftwareInfo.IsRegister)
                    {
                        // Reaching the export limit shows the source device's dialog and ends the
                        // run, and the import check then does the same with the destination's
                        // dialog; e.g. successcount 0, DeviceExportNum 20 and ExportNum 20 give 0
                        // + 20 >= 20, so the run stops here.
                        if (successcount + DeviceExportNum >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                        {
                            Information information = new Information(SourcePod);
                            information.ShowDialog();
                            this.CompletedEvt(true, "");
                            return false;
                        }
                        else if (successcount + DeviceImportNum >= software.ImportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                        {

                            Information information = new Information(DestinationPod);
                            StatisticsTool.SetWindowOwner(information, _window);
                            information.ShowDialog();
                            this.CompletedEvt(true, "");
                            return false;
                        }
                        // Under both limits, the source device's information dialog is still shown
                        // before the copy goes on.
                        Information info = new Information(SourcePod);
                        StatisticsTool.SetWindowOwner(info, _window);
                        info.ShowDialog();
                    }
                }
                
                // Sync is started on both devices here and ended at the end of DoProgress.
                this.SourcePod.StartSync();
                this.DestinationPod.StartSync();
            }
            return true;
        }
        protected override void DoProgress()
        {
            if (CopySource != null&&this.SourcePod!=null && this.DestinationPod != null)
            {
                int i = 0, totalcount = 0;

                // The cache lives under the destination's session temp path and is created on
                // demand.
                MusicCacheFolder = Path.Combine(DestinationPod.iPod.Session.TempFilesPath, "MusicCache");
                if (!Directory.Exists(MusicCacheFolder))
                {
                    Directory.CreateDirectory(MusicCacheFolder);
                }
                
                ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM013"));
                string strmediaFilePath = "";
                totalcount = CopySource.Count;
                CopiedSource = new Dictionary<Track, Track>();
                DriveInfo dInfo = null;
                long freespace = 0, neededSpace = 0;
                // supportedChannel is the larger of the two used counts, so the in-loop limit
                // check follows whichever device has used more; e.g. counts 15 and 18 give 18.
                int justCopied = 0, supportedChannel = Math.Max(DeviceExportNum, DeviceImportNum); ;
                FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
                foreach (Track track in CopySource)
                {
                    // Once ThreadBreak is set, the remaining tracks are passed over without work,
                    // but the loop still runs to its end.
                    if (!ThreadBreak)
                    {
                    //Check Device supported MediaType
                    if (!CheckSupportMediaType(DestinationPod, (int)track.MediaType,track.IsVideo))
                    {
                        // Unsupported media types are counted as ignored, not failed, and do not
                        // advance the progress counter i.
                        ignorecount++;
                        continue;
                    }
                    //If Stop
                    if (_stopFlag)
                    {
                        break;
                    }

                    //Progress Message
                    i++;
                    // i counts only supported tracks, so the message can show 3 of 10 even when
                    // earlier tracks were ignored.
                    FileProgressMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM006", new string[] {track.Title,i.ToString(),totalcount.ToString()}));
                    
                    //Make FilePath and Disk information
                    string sourcePath = track.FilePath;
                    // The suffix keeps its dot, so 'x/song.m4a' gives '.m4a'; the cache name is
                    // the sanitized title plus this suffix.
                    string suffix = sourcePath.Substring(sourcePath.LastIndexOf('.'));
                    string fname = FileValidate.getInstence().ReplaceSpecialChar(track.Title) + suffix;
                    strmediaFilePath = Path.Combine(Path.Combine(MusicCacheFolder, i.ToString()), fname);
                    FilePath.Add(strmediaFilePath);
                    // Free space is measured on the drive that holds the cache path.
                    dInfo = new DriveInfo(new DirectoryInfo(strmediaFilePath).Root.ToString());
                    CalculateTimer.Start();
                    bool prepared = false;
                    try
                    {
                        //If Source Device is an iOS device
                        if (SourcePod.DeviceInfo.IsIosDevice)
                        {
                            // Only iOS sources are copied into the cache, so only they need this
                            // check; the file must be smaller than the drive's available space.
                            freespace = dInfo.AvailableFreeSpace;
                            neededSpace = SourcePod.FileSystem.GetFileLength(Path.Combine(SourcePod.FileSystem.DriveLetter, Path.Combine(SourcePod.FileSystem.DriveLetter, track.FilePath)));
                            if (freespace > neededSpace)
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(strmediaFilePath));
                                SourcePod.FileSystem.CopyFileFromDevice(Path.Combine(SourcePod.FileSystem.DriveLetter, track.FilePath), strmediaFilePath);
                                prepared = PrepareTrackData(ref CopiedSource, track, strmediaFilePath);
                            }
                            else
                            {
                                //TempFolder isn't have enough memery.
                                ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP054"), dInfo.Name));
                                // Lack of space ends the loop and counts this track and every
                                // later one as failed; e.g. 10 tracks failing at the 4th adds 7.
                                faildcount += totalcount - i + 1 - ignorecount;
                                break;
                            }
                            
                        }
                        else
                        {
                            // Other sources are read straight from the mounted drive, so no cache
                            // copy or space check is made.
                            strmediaFilePath = Path.Combine(SourcePod.FileSystem.DriveLetter, track.FilePath);
                            prepared = PrepareTrackData(ref CopiedSource, track, strmediaFilePath);
                        }
                        // Success is judged by whether the track was added and the file at the path
                        // used exists: the cache copy for iOS sources, the source file otherwise.
                        if (prepared && System.IO.File.Exists(strmediaFilePath))
                        {
                            successcount++;
                            justCopied ++;
                            track.FileIsExist = true;
                        }
                        // The same gate as in BeforeProgress is applied again after each track, so
                        // a run can stop partway.
                        if (software.ProgramBaseInfo.AppType == ToolsHelper.RegisterInfo.ProgramType.AirPodTrans)
                        {
                            if (software.CheckSoftwareIsNotSupportiTunes())
                            {
                                UpdateProduct up=new UpdateProduct();
                                StatisticsTool.SetWindowOwner(up, _window);
                                up.ShowDialog();
                                break;
                            }
                        }
                        else
                        {
                            if (!SoftwareInfo.IsRegister)
                            {
                                // justCopied counts only this run's copies; e.g. with
                                // supportedChannel 18 and ExportNum 20, the loop stops after the
                                // second copied track.
                                if (justCopied + supportedChannel >= software.ExportNum || DeviceExportNum == -1 || DeviceImportNum == -1)
                                {
                                    // The dialog is built inside the delegate, so it is created on
                                    // the dispatcher's thread; Invoke waits until the dialog
                                    // closes, and only then does the loop break.
                                    Action add = null;
                                    InformationDuplicate infoDuplicateFrm=null;
                                    add = delegate()
                                    {
                                        infoDuplicateFrm = new InformationDuplicate();
                                        StatisticsTool.SetWindowOwner(infoDuplicateFrm, _window);
                                        infoDuplicateFrm.ShowDialog();
                                    };
                                    System.Windows.Application.Current.Dispatcher.Invoke(add);// 主线程中执行操作
                                    break;
                                }
                            }
                        }
                    }
                    catch (OutOfDiskSpaceException oo)
                    {
                        // Counts this track and all later ones as failed, e.g. 10 tracks failing
                        // at the 4th adds 7, and takes the current file's size off the transfer
                        // total before stopping.
                        faildcount += totalcount - i + 1;
                        transTotalSize -= currentFileSize;
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", oo.StackTrace, oo.Message), LogMessager.LogMessageType.ERROR);
                        ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(oo.MessageId), oo.MsgParas));
                        break;
                    }
                    catch (TrackAlreadyExistsException tae)
                    {
                        // A track already on the destination is counted as existing and its size
                        // is taken off the total; after a short pause, the loop goes on with the
                        // next track.
                        transTotalSize -= currentFileSize;
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", tae.StackTrace, tae.Message), LogMessager.LogMessageType.ERROR);
                        exsitcount++;
                        ProgressErrorEvt(string.Format(ResourceHelper.getInstence().GetMessage(tae.MessageId), tae.MsgParas), false);
                        Thread.Sleep(200);

                    }
                    catch (Exception ex)
                    {
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                        // Any other error fails only this track, and the loop continues.
                        faildcount += 1;
                    }
                    }
                }
                DeviceRegInfo regInfo;
                // Ignored media types are reported in one popup, joined with commas and with the
                // trailing comma trimmed, e.g. A and B give 'A,B'.
                if (ignorecount > 0 && ignoreMediaTypeSet.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (string mediatype in ignoreMediaTypeSet)
                    {
                        sb.Append(mediatype + ",");
                    }
                    this.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP019"), DestinationPod.DeviceInfo.DeviceName, sb.ToString().TrimEnd(',')));
                }
                // A broken thread skips the transfer phase and only reports the counts gathered so
                // far.
                if (!ThreadBreak)
                {
                //Check the process state
                if (CopiedSource.Count > 0)
                {
                    #region dest Pod is IosDevice
                    //if Device(iPod) is AirSync Devices
                    if (DestinationPod.DeviceInfo.IsAirSync)
                    {
                        // For AirSync destinations, the library performs the transfer and reports
                        // through these events; OnTransferCompleteEvent writes the counts,
                        // completes the progress and removes the handlers.
                        DestinationPod.iPod.ReadyTransferEnvent += new CalrivioPodLib.IPod.ReadyTransferHandler(OnReadyTransferEnvent);
                        DestinationPod.iPod.SaveCDBEvent += new CalrivioPodLib.IPod.SaveCDBHandler(OnSaveCDBEvent);
                        DestinationPod.iPod.TransferFileEvent += new CalrivioPodLib.IPod.TransferFileHandler(OnTransferFileEvent);
                        DestinationPod.iPod.FileProgressEvent += new CalrivioPodLib.IPod.FileProgressEventHandler(OnFileCopyProgress);
                        DestinationPod.iPod.TransferCompleteEvent += new CalrivioPodLib.IPod.TransferCompleteHandler(OnTransferCompleteEvent);
                        DestinationPod.iPod.ProgressPopupEvent += new CalrivioPodLib.IPod.ProgressPopupHandler(OnProgressPopupEvent);
                        int rebindFlags = 0;
                        if (_selectedNode == NodeType.Nodes.Category_Ringtone)
                        {
                            rebindFlags = 0x4000;    // ForceRingtonesInSync
                        }
                        // rebindFlags stays 0 unless the ringtone category is selected.
                        DestinationPod.iPod.IOS5Sync(SyncCtrType.Copy,rebindFlags);
                        // List values are reset for the media types collected while tracks were
                        // added.
                        ReBindListValueTool.ResetReBindListValue(DestinationPod, _rebindSet.ToArray());
                    }
                    else
                    {
                        // The progress handler is attached only for the copy loop and is removed
                        // right after it.
                        DestinationPod.FileSystem.FileCopyProgress += new FileCopyProgressHandler(OnFileCopyProgress);
                        ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
                        //CopyProcedure... Progress's progress for copy
                        totalcount = CopiedSource.Count;
                        try
                        {
                            // Database changes are saved before any file is copied; if the save
                            // fails, successcount is cleared, the stop flag is set and the method
                            // returns before copying.
                            DestinationPod.SaveChanges();
                        }
                        catch (SQLiteOperationException)
                        {

                            this.ProgressErrorEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), DestinationPod.DeviceInfo.DeviceName), true);
                            this.successcount = 0;
                            _stopFlag = true;
                            DestinationPod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                            if (Directory.Exists(MusicCacheFolder))
                            {
                                Directory.Delete(MusicCacheFolder, true);
                            }
                            SourcePod.EndSync();
                            DestinationPod.EndSync();
                            return;
                        }
                        ReBindListValueTool.ResetReBindListValue(DestinationPod, _rebindSet.ToArray());
                        // i restarts for the copy loop and is shown before it is incremented, so
                        // three files show 0, 1, 2 while CurrentItem becomes 1, 2, 3.
                        i = 0;
                        TotalItem = CopiedSource.Count;
                        foreach (KeyValuePair<Track, Track> kvSrc in CopiedSource)
                        {
                            if (ThreadBreak)
                                break;
                            ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), kvSrc.Key.Title + kvSrc.Key.FilePath.Substring(kvSrc.Key.FilePath.LastIndexOf(@".")), i.ToString(), totalcount.ToString()));
                            i++;                            
                            try
                            {
                                // Each file goes from the path the destination track recorded as
                                // its source to its device path under the destination drive.
                                DestinationPod.FileSystem.CopyFileToDevice(kvSrc.Value.SrcFilePath, System.IO.Path.Combine(DestinationPod.FileSystem.DriveLetter, kvSrc.Value.FilePath));
                                kvSrc.Value.FileIsExist = true;
                            }
                            catch(Exception ex)
                            {
                                // Only the part not yet sent is taken off the total, e.g. a 10 MB
                                // file failing after 4 MB reduces it by 6 MB; the loop then moves
                                // on to the next file.
                                transTotalSize -= currentFileSize - currentFileCopidSize;
                                LogMessager.Init();
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                                ProgressErrorEvt(ex.Message, false);
                                successcount--;
                                faildcount++;
                            }
                            CurrentItem = i;
                        }
                        DestinationPod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
                        ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM004"));

                        if (Directory.Exists(MusicCacheFolder))
                        {
                            // The cache is removed recursively once all copies are done.
                            Directory.Delete(MusicCacheFolder,true);
                        }
                        if (!SoftwareInfo.IsRegister)
                        {
                            // The same success count is recorded as used for the source's exports
                            // and for the destination's imports.
                            regInfo = DeviceRegInfo.getInstence();
                            regInfo.WriteExportNumByKey(SourcePod.DeviceInfo.SerialNumber, successcount);
                            regInfo.WriteImportNumByKey(DestinationPod.DeviceInfo.SerialNumber, successcount);
                        }
                        this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                        this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), exsitcount.ToString(), faildcount.ToString()));
                    }
                    #endregion
                }
                else
                {
                    this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                    this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), this.successcount.ToString(), this.exsitcount.ToString(), this.faildcount.ToString()));

                }
             }
                else
                {
                     this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
                    this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), this.successcount.ToString(), this.exsitcount.ToString(), this.faildcount.ToString()));
               }
            }
            // Both devices leave sync here, pairing with StartSync in BeforeProgress.
            if (SourcePod != null)
            {
                SourcePod.EndSync();
            }
            if (DestinationPod != null)
            {
                DestinationPod.EndSync();
            }
        }

        /// <summary>
        /// Closing the window ends sync on both devices before the base handling runs.
        /// </summary>
        public override bool WindowCloseToEndSync()
        {
            if (SourcePod != null)
            {
                SourcePod.EndSync();
            }
            DestinationPod.EndSync();
            return base.WindowCloseToEndSync();
        }
        private void OnReadyTransferEnvent()
        {
            ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM013"));
        }
        private void OnSaveCDBEvent()
        {
            ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM012"));
            
        }
        /// <summary>
        /// Library popups arrive as a message id with parameters and are resolved into text here.
        /// </summary>
        private void OnProgressPopupEvent(string messageid, params string[] paras)
        {
            base.ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(messageid), paras));
        }
        private void OnTransferFileEvent(string source, int currcount, int totalcount)
        {
            string fileName = "";
            // FileInfo can reject the path; in that case the raw source string is shown instead of
            // the file name.
            try
            {
                FileInfo fileInfo = new FileInfo(source);
                fileName = fileInfo.Name;
            }
            catch
            {
                fileName = source;
            }
            ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"),fileName,currcount.ToString(),totalcount.ToString()));
        }
        /// <summary>
        /// Handles TransferCompleteEvent after IOS5Sync; the failed count is derived from the
        /// selection, e.g. 10 selected, 7 succeeded and 1 existing give 2 failed.
        /// </summary>
        protected virtual void OnTransferCompleteEvent(int successcount, int exsitcount, int faildcount)
        {
            if (!SoftwareInfo.IsRegister)
            {
                DeviceRegInfo regInfo = DeviceRegInfo.getInstence();
                regInfo.WriteExportNumByKey(SourcePod.DeviceInfo.SerialNumber, successcount);
                regInfo.WriteImportNumByKey(DestinationPod.DeviceInfo.SerialNumber, successcount);
            }
            this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), this.exsitcount.ToString(), (this.CopySource.Count - successcount - this.exsitcount).ToString()));

            // Removes the handlers that DoProgress attached for this path, then deletes the cache
            // folder.
            if (DestinationPod.DeviceInfo.IsAirSync)
            {
                DestinationPod.iPod.ReadyTransferEnvent -= new CalrivioPodLib.IPod.ReadyTransferHandler(OnReadyTransferEnvent);
                DestinationPod.iPod.SaveCDBEvent -= new CalrivioPodLib.IPod.SaveCDBHandler(OnSaveCDBEvent);
                DestinationPod.iPod.TransferFileEvent -= new CalrivioPodLib.IPod.TransferFileHandler(OnTransferFileEvent);
                DestinationPod.iPod.TransferCompleteEvent -= new CalrivioPodLib.IPod.TransferCompleteHandler(OnTransferCompleteEvent);
                DestinationPod.iPod.FileProgressEvent -= new CalrivioPodLib.IPod.FileProgressEventHandler(OnFileCopyProgress);
                DestinationPod.iPod.ProgressPopupEvent -= new CalrivioPodLib.IPod.ProgressPopupHandler(OnProgressPopupEvent);
            }
            else
            {
                DestinationPod.FileSystem.FileCopyProgress -= new FileCopyProgressHandler(OnFileCopyProgress);
            }
            if (Directory.Exists(MusicCacheFolder))
            {
                Directory.Delete(MusicCacheFolder, true);
            }
        }
        /// <summary>
        /// Besides the base cancel, sets the destination library's IOS5SyncCancel flag, which
        /// applies to the AirSync path.
        /// </summary>
        public override bool SyncCancel()
        {
            base.SyncCancel();
            DestinationPod.iPod.IOS5SyncCancel = true;
            return true;
        }
        /// <summary>
        /// Returns false without adding anything when the file is missing or has an unsupported
        /// extension; otherwise it builds the new track from the source track's metadata, attaches
        /// artwork, adds it to the destination database and records the pair and its media type.
        /// </summary>
        protected bool PrepareTrackData(ref Dictionary<Track, Track> CopiedSource, Track track, string FilePath)
        {
            FileInfo fInfo = new FileInfo(FilePath);
            if (!fInfo.Exists)
            {
                string strFileNotFound = ResourceHelper.getInstence().GetMessage("IFile001", track.Title);
                FileMessageToTextBoxEvt(strFileNotFound);
                return false;
            }
            if (!IsFileSupported(fInfo))
            {
                string strNotSupportedFile = ResourceHelper.getInstence().GetMessage("IFile002", track.Title);
                FileMessageToTextBoxEvt(strNotSupportedFile);
                return false;
            }
            NewTrack newTrack = CreateMusicTrack(track, FilePath, fInfo.Name);

            TagLib.File mediaFile;
            // Tag reading and artwork failures are logged and do not stop the track from being
            // added.
            try
            {
                mediaFile = TagLib.File.Create(FilePath);
                string thumbnailFilePath=AnalysisArtwork(mediaFile, newTrack, fInfo);
            }
            catch (Exception ex)
            {
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
            CalculateFileSize(FilePath);
            //Add the Track to iPodDatabase
            Track copiedTrack = DestinationPod.Tracks.Add(newTrack, false, transTotalSize);
            // The returned destination track carries the SrcFilePath and the device FilePath that
            // the second copy loop uses.
            CopiedSource.Add(track, copiedTrack);
            _rebindSet.Add(track.MediaType);
            return true;
        }
        /// <summary>
        /// The extension is lowercased first, so '.MP3' matches; a file with no extension returns
        /// false.
        /// </summary>
        public static bool IsFileSupported(FileInfo file)
        {
            string sFileExtension = file.Extension.ToLower();

            if (sFileExtension == ".mp3" || sFileExtension == ".m4a" || sFileExtension == ".m4v"
                || sFileExtension == ".wav" || sFileExtension == ".mp4" || sFileExtension == ".aac"
                || sFileExtension == ".m4b" || sFileExtension == ".aif" || sFileExtension == ".afc"
                || sFileExtension == ".m4r")
                return true;

            return false;
        }

        /// <summary>
        /// Fits TagLib's file-type resolver shape: names ending in .m4b, compared case-sensitively,
        /// open as MPEG-4 files, and anything else returns null so other resolvers are tried.
        /// </summary>
        public static TagLib.File M4bResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, ReadStyle style)
        {
            if (abstraction.Name.EndsWith(".m4b"))
            {
                return new TagLib.Mpeg4.File(abstraction, style);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Same as M4bResolver, for names ending in .m4r.
        /// </summary>
        public static TagLib.File M4rResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, ReadStyle style)
        {
            if (abstraction.Name.EndsWith(".m4r"))
            {
                return new TagLib.Mpeg4.File(abstraction, style);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Takes effect at the next track of the first-phase loop; the file being fetched finishes
        /// first.
        /// </summary>
        public void StopCopying()
        {
            _stopFlag = true;
        }
        /// <summary>
        /// Builds the destination track from the source track's stored metadata rather than the
        /// file's tags; FilePath is the local path the file will be read from, and an empty title
        /// falls back to the file name, e.g. 'song.m4a' gives 'song'.
        /// </summary>
        private NewTrack CreateMusicTrack(Track track, string FilePath, string FileName)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = FilePath;
            newTrack.Album = track.Album;
            newTrack.Artist = track.Artist;
            newTrack.Bitrate = track.Bitrate;
            newTrack.Genre = track.Genre;
            newTrack.Length = track.Length.MilliSeconds;
            newTrack.TrackNumber = track.TrackNumber;
            newTrack.AlbumArtist = track.AlbumArtist;
            newTrack.Composer = track.Composer;
            newTrack.Year = track.Year;
            newTrack.Comments = track.Comment;
            newTrack.DiscNumber = track.DiscNumber;
            newTrack.TotalDiscCount = track.TotalDiscCount;
            newTrack.AlbumTrackCount = track.AlbumTrackCount;
            newTrack.Title = track.Title;
            newTrack.IsVideo = track.IsVideo;
            if (string.IsNullOrEmpty(newTrack.Title))
            {
                newTrack.Title = Path.GetFileNameWithoutExtension(FileName);
            }
            newTrack.SampleRate = (int)track.SampleRate;
            newTrack.AudioChannels = track.AudioChannels;
            newTrack.DBMediaType = track.MediaType;

            return newTrack;
        }
        /// <summary>
        /// Builds the track from the file's own tags instead, passing text fields through
        /// Helpers.CheckEncode and flagging video when TagLib reports a video stream.
        /// </summary>
        private NewTrack CreateMusicTrack(TagLib.File mediaFile, string FilePath, string NotSuffixFile)
        {
            NewTrack newTrack = new NewTrack();
            newTrack.FilePath = FilePath;
            newTrack.Album = Helpers.CheckEncode(mediaFile.Tag.Album);
            newTrack.Artist = Helpers.CheckEncode(mediaFile.Tag.FirstPerformer);
            newTrack.Bitrate = (uint)mediaFile.Properties.AudioBitrate;
            newTrack.Genre = Helpers.CheckEncode(mediaFile.Tag.FirstGenre);
            newTrack.Length = (uint)mediaFile.Properties.Duration.TotalMilliseconds;
            newTrack.TrackNumber = mediaFile.Tag.Track;
            newTrack.AlbumArtist = Helpers.CheckEncode(mediaFile.Tag.FirstAlbumArtist);
            newTrack.Composer = Helpers.CheckEncode(mediaFile.Tag.FirstComposer);
            newTrack.Year = mediaFile.Tag.Year;
            newTrack.Comments = Helpers.CheckEncode(mediaFile.Tag.Comment);
            newTrack.DiscNumber = mediaFile.Tag.Disc;
            newTrack.TotalDiscCount = mediaFile.Tag.DiscCount;
            newTrack.AlbumTrackCount = mediaFile.Tag.TrackCount;
            newTrack.Title = Helpers.CheckEncode(mediaFile.Tag.Title);
            newTrack.IsVideo = (mediaFile.Properties.MediaTypes & MediaTypes.Video) == MediaTypes.Video;
           
            if (string.IsNullOrEmpty(newTrack.Title))
            {
                newTrack.Title = Path.GetFileNameWithoutExtension(NotSuffixFile);
            }
            newTrack.SampleRate = mediaFile.Properties.AudioSampleRate;
            newTrack.AudioChannels = mediaFile.Properties.AudioChannels;

            return newTrack;
        }
        private string AnalysisArtwork(TagLib.File mediaFile, NewTrack newTrack,System.IO.FileInfo file)
        {
            string artworkFile = "";
            TempArtworkFile = false;
            // Only the first embedded picture is used, and only when it holds more than 100 bytes;
            // it is written to a new .tmp file in the cache folder, which is deleted with it.
            if (mediaFile.Tag.Pictures.Length > 0)//music have embed artwork
            {
                if (mediaFile.Tag.Pictures[0].Data.Count > 100)
                {
                    artworkFile = System.IO.Path.Combine(MusicCacheFolder, Guid.NewGuid().ToString() + ".tmp");
                    System.IO.File.WriteAllBytes(artworkFile, mediaFile.Tag.Pictures[0].Data.Data);
                    newTrack.ArtworkFile = artworkFile;
                    TempArtworkFile = true;
                }
            }
            // Without embedded artwork, a folder.jpg next to the file is used and also embedded
            // into the file; Save writes to the path being read, which is the cache copy for iOS
            // sources and the source drive's file otherwise. Embedding errors are ignored.
            if (!TempArtworkFile)
            {
                artworkFile = System.IO.Path.Combine(file.Directory.FullName, "folder.jpg");
                if (System.IO.File.Exists(artworkFile))
                {
                    newTrack.ArtworkFile = artworkFile;
                    try
                    {
                        List<IPicture> pictures = new List<TagLib.IPicture>();
                        Picture pic = new Picture(artworkFile);
                        pictures.Add(pic);
                        mediaFile.Tag.Pictures = pictures.ToArray();
                        mediaFile.Save();
                    }
                    catch (Exception)
                    {
                        
                    }
                }
            }
            // When no artwork was found, the returned path names a folder.jpg that may not exist.
            return artworkFile;
        }
    }
}
