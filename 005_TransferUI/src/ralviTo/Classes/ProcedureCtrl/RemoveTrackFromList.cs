/*
 * Removes a set of tracks from one playlist on a device in two steps. InitProcedure opens a sync
 * session and flags a break when the list is empty. DoLogic looks up the playlist and removes the
 * tracks one at a time, with a progress message after each.
 */
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;
using System.Collections;
using System.Threading;
using CalrivioPodLib.CPod;

namespace ralviTo.Classes.ProcedureCtrl
{
    /// <summary>
    /// 向列表中删除指定曲目
    /// </summary>
    /// <remarks>用于设备中</remarks>
    class RemoveTrackFromList : AbstractTransfer
    {
        private IList _tracklist;
        private ulong _playlistID;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipod">ipod对象</param>
        /// <param name="playlistID">列表ID</param>
        /// <param name="tracklist"></param>
        public RemoveTrackFromList(CIPod ipod,ulong playlistID, IList tracklist)
        {
            _tracklist = tracklist;
            _iPod = ipod;
            _playlistID = playlistID;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void InitProcedure()
        {
            if (this._iPod != null)
            {
                _iPod.StartSync();
            }
            this.OnDoProcedure(ResourceHelper.getInstence().GetMessage("ICOM001"));//扫描设备环境
            int tracksCount = this._tracklist.Count;

            // An empty track list sets ISBreak, so DoLogic removes nothing.
            if (tracksCount <= 0)
            {
                ISBreak = true;
                return;
            }
            ISBreak = false;
        }

        /// <summary>
        /// 删除曲目
        /// </summary>
        protected override void DoLogic()
        {

            int tracksCount = this._tracklist.Count;
            Playlist pList = _iPod.Playlists.GetPlaylistById(_playlistID);
            // A playlist that cannot be found sets ISBreak, so the loop removes nothing.
            if (pList == null)
            {
                ISBreak = true;//终止操作
            }
            // The list is walked from last item to first while the message counts up; e.g. with 3
            // tracks, i = 3, 2, 1 gives 1/3, 2/3, 3/3.
            for (int i = tracksCount; i > 0; i--)
            {
                if (!ISBreak)
                {
                    Track thisTrack = (Track)this._tracklist[i - 1];

                    string CurrName = thisTrack.Title;

                    pList.RemoveTrack(thisTrack);
                    OnDoProcedure(ResourceHelper.getInstence().GetMessage("IDEL001", (tracksCount - i + 1).ToString(), tracksCount.ToString(), CurrName));
                    Thread.Sleep(100);
                }
            }
        }
    }
}
