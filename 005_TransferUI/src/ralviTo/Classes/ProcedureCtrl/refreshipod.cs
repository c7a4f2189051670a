/*
 * Runs a refresh as a procedure: built with a device, it reloads that device's music library;
 * built with a page and a parameter, it re-reads a file-browser node instead. DoProcedure posts a
 * progress message and picks the branch by whether a page was supplied. It turns a disk-space
 * failure into an error event and always ends by completing the procedure with an empty message.
 */
using System.Windows.Controls;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Exceptions;
using ralviTo.Classes.ResManager;
using ralviTo.Pager;
using SymeVex.TreeModel;

namespace ralviTo.Classes.ProcedureCtrl
{
    public class RefreshIPod : AbstractProcedure
    {
        private CIPod iPod { get; set; }
        private Page _refreshPage { get; set; }
        private object _parms { get; set; }
        public RefreshIPod(CIPod ipod)
            : base()
        {
            this.iPod = ipod;
        }

        public RefreshIPod(Page RefreshPage, object RefreshParms)
            :base()
        {
            this._refreshPage = RefreshPage;
            this._parms = RefreshParms;
        }
        protected override void InitProcedure()
        {

        }

        protected override void DoProcedure()
        {
            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage
               ("IREF002"));
            // The page constructor leaves iPod unset, so the page check must come first, before
            // any device call.
            if (this._refreshPage != null)
            {
                if (this._refreshPage is FileSystemPage)
                {
                    FileSystemPage fp = (FileSystemPage)this._refreshPage;
                    if(this._parms != null)
                    {
                        // The parameter must be a PropertyNodeItem, because the cast is unchecked.
                        PropertyNodeItem item = (PropertyNodeItem)this._parms;
                        fp.ReadFileSystemNode(item);
                    }
                    
                }
            }
            else
            {
                try
                {
                    iPod.RefreshMusic();
                    
                }
                catch (OutOfDiskSpaceException e)
                {
                    this.OnErrorEvent(string.Format(ResourceHelper.getInstence().GetMessage(e.MessageId), e.MsgParas));
                }
            }
            CompeleteProcedure("");
        }
    }
}
