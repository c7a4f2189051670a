/*
 * Runs a procedure's work on a background thread and reports it through events. StartProcedure
 * calls InitProcedure on the caller's thread, then starts DoProcedure through an asynchronous
 * delegate call whose callback ends that call. Exceptions from DoProcedure never escape: library
 * exceptions become a resource message chosen by their id, anything else becomes a general error
 * message, and both are logged. Subclasses report progress, completion and file-system results
 * through the protected On and Compelete methods, which skip events that have no subscribers.
 */
using System;
using System.Runtime.Remoting.Messaging;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.Exceptions;
using ToolsHelper.SysLog;
using System.Collections.Generic;
using IPhoneConnector;

namespace ralviTo.Classes.ProcedureCtrl
{
    public abstract class AbstractProcedure
    {
        public delegate void InitProcedureHandler(string message);
        public delegate void ThreadProcedureHanlder();
        public delegate void DoProcedureHandler(string message);
        public delegate void CompeleteProcedureHandler(string message);
        public delegate void ErrorHandler(string message);
        public delegate void CompeleteFileSystemHandler(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder);

        #region Events
        public event InitProcedureHandler InitProcedureEvent;
        public event DoProcedureHandler DoProcedureEvent;
        public event CompeleteProcedureHandler CompeleteProcedureEvent;
        public event ErrorHandler ErrorEvent;
        public event CompeleteFileSystemHandler CompeleteFileSystemEvent;
        #endregion
        protected abstract void InitProcedure();
        protected abstract void DoProcedure();

        public virtual void StartProcedure()
        {
            InitProcedure();
            ThreadProcedureHanlder TPHanlder = new ThreadProcedureHanlder(DoThreadStart);
            AsyncCallback callback = new AsyncCallback(ProcedureComplete);
            // BeginInvoke on a delegate queues DoThreadStart on a thread pool thread, so
            // DoProcedure and every event it raises run off the caller's thread.
            TPHanlder.BeginInvoke(callback, null);
        }
        private void DoThreadStart()
        {
            try { DoProcedure(); }
            catch (BaseSymeVexLibException e)
            {
                // The message id and parameters carried by the exception select the text shown to
                // the user.
                OnErrorEvent(ResourceHelper.getInstence().GetMessage(e.MessageId, e.MsgParas));
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
            catch (Exception e)
            {
                OnErrorEvent(ResourceHelper.getInstence().GetMessage("ESYS001"));
                LogMessager.Init();
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), LogMessager.LogMessageType.Error);
            }
        }

        protected virtual void OnErrorEvent(string message)
        {
            if(ErrorEvent!=null)
            {
               ErrorEvent(message);
            }
        }
        protected virtual void OnDoProcedure(string message)
        {
            if (DoProcedureEvent != null)
            {
                DoProcedureEvent(message);
            }
        }
        protected virtual void CompeleteProcedure(string message)
        {
            if(CompeleteProcedureEvent!=null)
            {
               CompeleteProcedureEvent(message);
            }
        }
        protected virtual void CompeleteFileSystemProcedure(object UpdateDate, DeleteObject DeleteObject, List<IPhoneFileInfo> DeleteFolder)
        {
            if(CompeleteFileSystemEvent!=null)
            {
               CompeleteFileSystemEvent(UpdateDate, DeleteObject, DeleteFolder);
            }
        }

        protected void ProcedureComplete(IAsyncResult ar)
        {
            AsyncResult result = (AsyncResult)ar;
            ThreadProcedureHanlder TPHanlder = (ThreadProcedureHanlder)result.AsyncDelegate;
            // EndInvoke pairs with the BeginInvoke in StartProcedure and releases the call's
            // resources. DoThreadStart already catches every exception, so none is rethrown here.
            TPHanlder.EndInvoke(ar);
        }
    }
}
