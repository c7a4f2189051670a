/*
 * Adds one playlist with a given name to a device as a transfer procedure. InitProcedure starts
 * sync when there is a device and posts the start message. DoLogic then adds the playlist and
 * reports OperationNotAllowedException as an error built from its message id and parameters.
 */
using CalrivioPodLib.CPod;
using CalrivioPodLib;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.Parsers;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.Exceptions;

namespace ralviTo.Classes.ProcedureCtrl
{
    class AddPlaylist:AbstractTransfer
    {
        string _newName = "";

        public AddPlaylist(CIPod ipod, string newName)
        {
            this._iPod = ipod;
            this._newName = newName;
        }

        protected override void InitProcedure()
        {
            if (this._iPod != null)
            {
                this._iPod.StartSync();
            }
            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM001"));
        }
        protected override void DoLogic()
        {
            try
            {
                this._iPod.Playlists.Add(this._newName);
                
            }
            catch (OperationNotAllowedException ne)
            {
                this.OnErrorEvent(string.Format(ResourceHelper.getInstence().GetMessage(ne.MessageId), ne.MsgParas));
            }
        }
    }
}
