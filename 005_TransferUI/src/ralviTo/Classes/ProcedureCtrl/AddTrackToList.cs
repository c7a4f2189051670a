/*
 * Adds the selected tracks that are already on the device to one of its playlists. InitProcedure
 * starts a sync session, reports a progress message and sets ISBreak when nothing is selected.
 * DoLogic finds the playlist by ID and adds the device's copy of each track, matched by DBId.
 */
using System.Collections;
using System.Collections.Generic;
using CalrivioPodLib.CPod;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;

namespace ralviTo.Classes.ProcedureCtrl
{
    class AddTrackToList :AbstractTransfer
    {
        IList _tracklist;
        ulong _playlistID;

        public AddTrackToList(CIPod ipod, ulong playlistID, IList tracklist)
        {
            _tracklist = tracklist;
            _iPod = ipod;
            _playlistID = playlistID;
        }

        protected override void InitProcedure()
        {
            if (_iPod != null)
                _iPod.StartSync();

            OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM001"));

            int nItemNum = _tracklist.Count;
            if (nItemNum <= 0)
            {
                this.ISBreak = true;
                return;
            }
            // Cleared explicitly so that a break flag left over from an earlier run does not skip
            // a non-empty selection.
            this.ISBreak = false;
        }

        protected override void DoLogic()
        {
            Playlist playlist = _iPod.Playlists.GetPlaylistById(_playlistID);
            if (playlist == null)
            {
                // With ISBreak set, every pass of the loop is skipped, so AddTrack is never called
                // on a null playlist.
                this.ISBreak = true;
            }
            //把选中的曲目加入iPod播放列表中
            for (int i = 0; i < _tracklist.Count; i++)
            {
                if (!this.ISBreak)
                {
                    // Every element of the list must be a Track, or this cast throws.
                    Track track=(Track)_tracklist[i];
                    // A selected track with no device copy of the same DBId is skipped without any
                    // message.
                    Track trackInPod = _iPod.Tracks.FindByDBId(track.DBId);
                    if (trackInPod != null)
                    {
                        playlist.AddTrack(trackInPod);
                    }
                }
            }
        }

    }
}
