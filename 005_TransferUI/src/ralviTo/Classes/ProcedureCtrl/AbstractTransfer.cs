/*
 * Runs a device-changing procedure as a fixed sequence: a subclass edits the device's in-memory
 * data in DoLogic, then DoProcedure saves that data back to the device and reports completion. If
 * ISBreak is set after DoLogic, saving is skipped and only the completion message is sent. AirSync
 * devices save through IOS5Sync, and Finish is subscribed to its finished event so it runs when
 * that sync ends. Other devices call SaveChanges and then Finish directly. EndSync is called at
 * the end of both paths.
 */
using System;
using System.Threading;
using CalrivioPodLib.Parsers;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Exceptions;
using TagLib;
using ralviTo.Classes.ResManager;
using CalrivioPodLib;
using SymeVex.TreeModel;
using ralviTo.Classes;
using ralviTo.Classes.ProgressMessage;
using DragDropLib;
using IPhoneConnector;
using ralviTo.Classes.ProcedureCtrl;
using System.Windows;
using ToolsHelper.RegisterInfo;

namespace ralviTo.Classes.ProcedureCtrl
{
    public abstract class AbstractTransfer :AbstractProcedure
    {
        /// <summary>
        /// 当前要转移音频文件的pod。
        /// </summary>
        protected CIPod _iPod;
      
        /// <summary>
        /// 执行转移各种类型的文件的逻辑。
        /// </summary>
        protected abstract void DoLogic();
        /// <summary>
        /// Checked right after DoLogic: true means nothing is saved to the device, but the
        /// procedure is still reported as complete.
        /// </summary>
        protected Boolean ISBreak
        {
            get;
            set;
        }

        protected override void DoProcedure()
        {
            #region

            this.DoLogic();
            if (!this.ISBreak)
            {
                try
                {
                    // On AirSync devices completion comes from the event, so Finish must be
                    // subscribed before IOS5Sync starts.
                    if (this._iPod.DeviceInfo.IsAirSync)
                    {
                        this._iPod.iPod.IOS5SyncFinishedEvent += new CalrivioPodLib.IPod.IOS5SyncFinishedHander(Finish);

                        this._iPod.iPod.IOS5Sync(SyncCtrType.SaveChange, 0);    //ios5同步
                    }
                    else
                    {
                        this._iPod.SaveChanges();
                    }
                }
                catch (SQLiteOperationException)
                {
                    // A SQLite failure while saving reports the error with the device name, ends
                    // the sync and returns without sending a completion message.
                    this.OnErrorEvent(string.Format(ResourceHelper.getInstence().GetMessage("ITIP028"), this._iPod.DeviceInfo.DeviceName));
                    if (this._iPod.DeviceInfo.IsAirSync) this._iPod.iPod.IOS5SyncFinishedEvent -= new CalrivioPodLib.IPod.IOS5SyncFinishedHander(Finish);
                    this._iPod.EndSync();
                    return;
                }
                this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM003"));
                Thread.Sleep(100);

                // AirSync devices get Finish through the event instead, so calling it here as well
                // would report completion twice.
                if (!this._iPod.DeviceInfo.IsAirSync)
                {
                    Finish();
                }
            }
            else
            {
                String finshMessage = ResourceHelper.getInstence().GetMessage("ICOM004");
                this.CompeleteProcedure(finshMessage);
                Thread.Sleep(100);
            }
            // Runs on both the save path and the break path.
            if (this._iPod != null)
            {
                this._iPod.EndSync();
            }

            #endregion
        }

        /// <summary>
        /// Its signature matches the IOS5SyncFinishedHander delegate it is registered as, which is
        /// why it returns 0. Removing a new delegate instance still unsubscribes, because delegates
        /// with the same target and method compare equal.
        /// </summary>
        protected int Finish()
        {
            String finshMessage = ResourceHelper.getInstence().GetMessage("ICOM004"); 
            this.CompeleteProcedure(finshMessage);
            if (this._iPod.DeviceInfo.IsAirSync)
            {
                this._iPod.iPod.IOS5SyncFinishedEvent -= new CalrivioPodLib.IPod.IOS5SyncFinishedHander(Finish);
            }

            Thread.Sleep(300);
            return 0;
        }

    }
}
