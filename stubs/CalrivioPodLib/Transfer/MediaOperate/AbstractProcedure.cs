// Stand-in for the maker's device library and the device: the base of a change to a device's media
// (delete, playlist edits) that runs on its own thread and reports through events (message ids are keys of
// the caller's language resources).
using System;
using System.Threading;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Exceptions;

namespace CalrivioPodLib.Transfer.MediaOperate
{
    public abstract class AbstractProcedure
    {
        public const string MsgProcessing = "MSG_COM_Procedure_Processing";
        public const string MsgCompleted = "MSG_COM_Transfer_Completed";
        public const string MsgNotAllowed = "Ex_Op_NotAllowed_File_Invalided";

        public delegate void ProcedureMessageHandler(string messID, params object[] parms);

        public delegate void ProcedureErrorHandler(string messID, params object[] parms);

        public delegate void ProcedureCompeleteHandler(string messID, params object[] parms);

        public delegate void ProductLimitShowHandle(IPod pod, string shareDialogName);

        public delegate void RemoveCollectionHandle(long trackDBId);

        public delegate void RemoveCollectionByDBIDHandle(long trackDBId);

        public event ProcedureMessageHandler ProcedureMessageEvent;

        public event ProcedureErrorHandler ProcedureErrorEvent;

        public event ProcedureCompeleteHandler ProcedureCompeleteEvent;

        /// <summary>The edition's limit is reached (the stand-in sets no limit; the caller's edition checks do).</summary>
        public event ProductLimitShowHandle ProductLimitShowEvent;

        /// <summary>A track has left the device (its DBId).</summary>
        public event RemoveCollectionHandle RemoveCollectionEvent;

        public event RemoveCollectionByDBIDHandle RemoveCollectionByDBIDEvent;

        protected AbstractProcedure(IPod pod)
        {
            Pod = pod;
        }

        protected IPod Pod { get; private set; }

        protected static IPod FindPod(string identifyKey)
        {
            return CIPodManager.getInstence().GetCIPodByKey(identifyKey);
        }

        /// <summary>Runs the change on its own thread.</summary>
        public void StartProcedure()
        {
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }

        private void Run()
        {
            if (Pod == null)
            {
                OnError(MsgNotAllowed, "");
                OnComplete(MsgCompleted);
                return;
            }
            try
            {
                Pod.StartSync();
                DoProcedure();
                Pod.SaveChanges();
            }
            catch (BaseSymeVexLibException ex)
            {
                OnError(ex.MessageId, ex.MsgParas);
            }
            catch (Exception ex)
            {
                OnError(ex.Message);
            }
            Pod.EndSync();
            OnComplete(MsgCompleted);
        }

        protected abstract void DoProcedure();

        protected void OnMessage(string messID, params object[] parms)
        {
            ProcedureMessageHandler handler = ProcedureMessageEvent;
            if (handler != null)
                handler(messID, parms);
        }

        protected void OnError(string messID, params object[] parms)
        {
            ProcedureErrorHandler handler = ProcedureErrorEvent;
            if (handler != null)
                handler(messID, parms);
        }

        protected void OnRemoved(long dbId)
        {
            RemoveCollectionHandle removed = RemoveCollectionEvent;
            if (removed != null)
                removed(dbId);
            RemoveCollectionByDBIDHandle byId = RemoveCollectionByDBIDEvent;
            if (byId != null)
                byId(dbId);
        }

        private void OnComplete(string messID, params object[] parms)
        {
            ProcedureCompeleteHandler handler = ProcedureCompeleteEvent;
            if (handler != null)
                handler(messID, parms);
        }
    }
}
