/*
 * Renames one playlist on a device through the AbstractTransfer sequence: InitProcedure starts the
 * sync, DoLogic changes the playlist's name in memory, and the base class saves the change and
 * ends the sync.
 */
using System;
using CalrivioPodLib.Parsers.iTunesDB;
using CalrivioPodLib.CPod;
using CalrivioPodLib;
using CalrivioPodLib.Exceptions;
using ralviTo.Classes.ResManager;
using System.Windows;

namespace ralviTo.Classes.ProcedureCtrl
{
	internal class RenamePlaylist :AbstractTransfer
	{
	
		public RenamePlaylist(CIPod ipod, UInt64 playlistId, string newName)
		{
			this._iPod = ipod ;
			this._playlistId = playlistId;
			this._newName = newName;
		}

        protected override void InitProcedure()
        {
            if (this._iPod != null)
            {
                this._iPod.StartSync();
            }
            base.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM001"));
        }

		protected override void DoLogic()
		{
            try
            {
                Playlist playlist = this._iPod.Playlists.GetPlaylistById(this._playlistId);
                // An unknown id leaves the device data unchanged, but the base class still saves
                // and reports completion.
                if (playlist != null)
                {
                    playlist.Name = this._newName;
                }
            }
            catch (OperationNotAllowedException oe)
            {
                // The error is shown with its localized message. ISBreak stays false, so the base
                // class still goes on to save.
                this.OnErrorEvent(ResourceHelper.getInstence().GetMessage(oe.MessageId, oe.MsgParas));
            }
		}

		ulong _playlistId;
		string _newName = "";
	}
}
