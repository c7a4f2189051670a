/*
 * Imports local media files onto a device that syncs through the library's sync service (IsAirSync).
 * It is a FileImporter: BeforeProgress and PrepareTrackData are the same, and the base skips its
 * file-copy hook for this type. Instead of copying each file itself, DoProgress hands the added
 * tracks to IOS5Sync, which copies them and reports through the device's events; the run ends in
 * OnTransferCompleteEvent, which writes the import count, reports the totals and ends the sync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;
using ToolsHelper.RegisterInfo;

namespace ralviTo.Classes.ProgressMessage
{
    public class AirSyncFileImporter : FileImporter
    {
        public AirSyncFileImporter(String identify, List<TrackImportEntity> entities, NodeType.Nodes selectedNode, object window)
            : base(identify, entities, selectedNode, window)
        {
        }

        protected override void DoProgress()
        {
            if (this._importEntities == null || _pod == null)
            {
                return;
            }
            List<Track> tracks = PrepareTrackData();
            if (ignorecount > 0 && ignoreMediaTypeSet.Count > 0)
            {
                StringBuilder mstypeSB = new StringBuilder();
                foreach (string mstype in ignoreMediaTypeSet)
                {
                    mstypeSB.Append(mstype + ",");
                }
                ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage("ITIP019"), _pod.DeviceInfo.DeviceName, mstypeSB.ToString().TrimEnd(',')));
            }
            if (ThreadBreak || tracks.Count == 0)
            {
                this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), successcount.ToString(), exsitcount.ToString(), faildcount.ToString()));
                _pod.EndSync();
                return;
            }
            TotalItem = tracks.Count;
            CalculateTimer.Start();
            _pod.iPod.ReadyTransferEnvent += new IPod.ReadyTransferHandler(OnReadyTransferEnvent);
            _pod.iPod.SaveCDBEvent += new IPod.SaveCDBHandler(OnSaveCDBEvent);
            _pod.iPod.TransferFileEvent += new IPod.TransferFileHandler(OnTransferFileEvent);
            _pod.iPod.FileProgressEvent += new IPod.FileProgressEventHandler(OnFileCopyProgress);
            _pod.iPod.TransferCompleteEvent += new IPod.TransferCompleteHandler(OnTransferCompleteEvent);
            _pod.iPod.ProgressPopupEvent += new IPod.ProgressPopupHandler(OnProgressPopupEvent);
            int rebindFlags = 0;
            if (_selectedNode == NodeType.Nodes.Category_Ringtone)
            {
                rebindFlags = 0x4000;    // ForceRingtonesInSync
            }
            _pod.iPod.IOS5Sync(SyncCtrType.Copy, rebindFlags);
        }

        private void OnReadyTransferEnvent()
        {
            ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM001"));
            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM010"));
        }

        private void OnSaveCDBEvent()
        {
            ProcessMessageEvt(ResourceHelper.getInstence().GetMessage("ICOM003"));
            FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM012"));
        }

        private void OnTransferFileEvent(string source, int currcount, int totalcount)
        {
            if (currcount > 1)
            {
                CurrentItem = currcount - 1;
            }
            ProcessMessageEvt(string.Format(ResourceHelper.getInstence().GetMessage("IIMP001"), Path.GetFileName(source), currcount.ToString(), totalcount.ToString()));
        }

        private void OnProgressPopupEvent(string messageid, params string[] paras)
        {
            ProgressPopupEvt(string.Format(ResourceHelper.getInstence().GetMessage(messageid), paras));
        }

        /// <summary>
        /// The sync service has copied the files: the failures it counts are added to those of the
        /// preparing pass.
        /// </summary>
        protected virtual void OnTransferCompleteEvent(int successcount, int exsitcount, int faildcount)
        {
            this.successcount = successcount;
            this.faildcount += faildcount;
            CurrentItem = TotalItem;
            if (!SoftwareInfo.IsRegister)
            {
                DeviceRegInfo.getInstence().WriteImportNumByKey(_pod.DeviceInfo.SerialNumber, successcount);
            }
            _pod.iPod.ReadyTransferEnvent -= new IPod.ReadyTransferHandler(OnReadyTransferEnvent);
            _pod.iPod.SaveCDBEvent -= new IPod.SaveCDBHandler(OnSaveCDBEvent);
            _pod.iPod.TransferFileEvent -= new IPod.TransferFileHandler(OnTransferFileEvent);
            _pod.iPod.FileProgressEvent -= new IPod.FileProgressEventHandler(OnFileCopyProgress);
            _pod.iPod.TransferCompleteEvent -= new IPod.TransferCompleteHandler(OnTransferCompleteEvent);
            _pod.iPod.ProgressPopupEvent -= new IPod.ProgressPopupHandler(OnProgressPopupEvent);
            this.FileMessageToTextBoxEvt(ResourceHelper.getInstence().GetMessage("ICOM009"));
            this.CompletedEvt(false, string.Format(ResourceHelper.getInstence().GetMessage("ICOM008"), this.successcount.ToString(), this.exsitcount.ToString(), this.faildcount.ToString()));
            _pod.EndSync();
        }

        /// <summary>
        /// Besides the base cancel, tells the sync service to stop after the current file.
        /// </summary>
        public override bool SyncCancel()
        {
            base.SyncCancel();
            _pod.iPod.IOS5SyncCancel = true;
            return true;
        }
    }
}
