/*
 * Deletes a list of tracks from a device as one procedure and then saves the change. InitProcedure
 * opens a sync session and marks the run as broken off when the list is empty. DoProcedure removes
 * tracks last to first and reports progress per track. For books it also deletes their folders and
 * plist entries, then saves and finishes through DeleteFinish. Media types of removed tracks are
 * collected so that DeleteFinish rebinds only those lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using SymeVex.TreeModel;
using ralviTo.Classes.BooksPlist;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.Exceptions;
using ToolsHelper.SysLog;
using CalrivioPodLib;
using Microsoft.Win32;

namespace ralviTo.Classes.ProcedureCtrl
{
    public class DeleteTrack : AbstractProcedure
    {
        #region 属性定义
        /// <summary>
        /// Set when there is nothing to delete; the run then skips removal, saving and rebinding
        /// and only reports completion.
        /// </summary>
        private bool ISBreak { get; set; }
        private IList Tracklist { get; set; }
        private string MediaTypeInfo { get; set; }
        private CIPod iPod { get; set; }
        #endregion
        /// <summary>
        /// One entry per media type that lost at least one track, however many tracks shared that
        /// type.
        /// </summary>
        protected HashSet<MediaType> _rebindSet = new HashSet<MediaType>();
      
       public DeleteTrack(IList tracklist, string mediatypeinfo, CIPod ipod)
        {
            this.Tracklist = tracklist;
            this.MediaTypeInfo = mediatypeinfo;
            this.iPod = ipod;
            
        }
        protected override void InitProcedure()
        {
            if (this.iPod != null)
            {
                // This session is closed by EndSync at the end of DoProcedure or in its
                // save-failure path.
                this.iPod.StartSync();
            }
            
            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage
              ("ICOM001"));
            int trackCount = this.Tracklist.Count;
            if (trackCount <= 0)
            {
                this.ISBreak = true;
                return;
            }
            this.ISBreak = false;
        }

        protected override void DoProcedure()
        {

            int trackCount = this.Tracklist.Count;
            
            // Progress counts up while indexes count down: with 3 tracks, i = 3, 2, 1 removes
            // items [2], [1], [0] and reports 1/3, 2/3, 3/3.
            for (int i = trackCount; i > 0; i--)
            {
                if (!this.ISBreak)
                {
                    try
                    {
                        if (Tracklist != null && Tracklist.Count > 0)
                        {
                            string trackName = ((Track)this.Tracklist[i - 1]).Title;
                            this.RemoveTracks((Track)this.Tracklist[i - 1]);
                            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage
                                ("IDEL001", new string[] { (trackCount - i + 1).ToString(), trackCount.ToString(), trackName }));
                            Thread.Sleep(0);
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        // A failure on one track is only logged, so the loop goes on with the
                        // rest.
                        LogMessager.Init();
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Exception);
                    }
                }

            }
            bool isRefresh = false;
            if (!this.ISBreak)
            {
                // A ringtone deletion only changes the value passed to IOS5Sync below; other types
                // pass 0.
                if(this.MediaTypeInfo == NodeType.Nodes.Category_Ringtone.ToString())
                {
                    isRefresh = true;
                }
                if (this.MediaTypeInfo == NodeType.Nodes.Category_iBooks.ToString())
                {
                    // Book ids are DBId as uppercase hex, e.g. 255 becomes "FF". A folder is
                    // deleted only if its path names an existing directory.
                    List<string> BookIds = new List<string>();
                    foreach (Track item in Tracklist)
                    {
                        BookIds.Add(item.DBId.ToString("X"));
                        if (!string.IsNullOrEmpty(item.FilePath) && iPod.FileSystem.DirectoryExists(item.FilePath))
                            iPod.FileSystem.DeleteItem(item.FilePath);
                    }
                    DeleteBookPlist dp = new DeleteBookPlist(iPod);
                    dp.DeletePlistItem(BookIds);
                }
                try
                {
                    // Air-sync devices save through IOS5Sync and report the end later by event;
                    // others save at once.
                    if (this.iPod.DeviceInfo.IsAirSync)
                    {
                        int audiotype = 0;
                        if(isRefresh)
                        {
                            audiotype = 16384;//16384
                        }
                        else
                        {
                            audiotype = 0;
                        }
                        this.iPod.iPod.IOS5Sync(CalrivioPodLib.SyncCtrType.SetAction, audiotype);
                    }
                    else
                    {
                        this.iPod.SaveChanges();
                    }

                }
                catch (SQLiteOperationException e)
                {
                    LogMessager.Init();
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Exception);
                    // On a database failure the run ends here without DeleteFinish, so no rebind
                    // or completion message follows.
                    this.OnErrorEvent(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), iPod.DeviceInfo.DeviceName));
                    this.iPod.EndSync();
                    return;
                }
                this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM003"));
                System.Threading.Thread.Sleep(100);
                if (this.iPod.DeviceInfo.IsAirSync)
                {
                    this.iPod.iPod.IOS5SyncCancel = false;
                    // DeleteFinish runs when the IOS5 sync finishes and then unsubscribes itself.
                    this.iPod.iPod.IOS5SyncFinishedEvent += DeleteFinish;
                }
                else
                {
                    DeleteFinish();
                }
            }
            else
            {
                string info = ResourceHelper.getInstence().GetMessage("ICOM004");
                this.CompeleteProcedure(info);
                System.Threading.Thread.Sleep(100);
            }
            if (this.iPod != null)
            {
                this.iPod.EndSync();
            }
        }

        /// <summary>
        /// Rebinds the lists of the collected media types, then completes the procedure. It returns
        /// an int so that it matches IOS5SyncFinishedEvent.
        /// </summary>
        private int DeleteFinish()
        {
            ReBindListValueTool.ResetReBindListValue(this.iPod, _rebindSet.ToArray());
            string info = ResourceHelper.getInstence().GetMessage("ICOM004");
            this.CompeleteProcedure(info);
            if (this.iPod.DeviceInfo.IsAirSync)
            {
                this.iPod.iPod.IOS5SyncFinishedEvent -= DeleteFinish;
            }
            Thread.Sleep(300);
            return 0;
        }
        private void RemoveTracks(Track TrackItem)
        {
            bool bl = this.iPod.TracksRemove(TrackItem);
            if (bl)
            {
                this._rebindSet.Add(TrackItem.MediaType);
            }
        }
    }
}
