/*
 * Deletes one playlist from a device. InitProcedure opens a sync session and shows a scanning
 * message, then DoLogic looks up the playlist by ID and removes it.
 */
using CalrivioPodLib.Exceptions;
using CalrivioPodLib.Parsers.iTunesDB;
using ralviTo.Classes.ResManager;
using CalrivioPodLib.CPod;

namespace ralviTo.Classes.ProcedureCtrl
{
    /// <summary>
    /// 删除列表
    /// </summary>
    class DeletePlaylist:AbstractTransfer
    {
        
        private ulong _playlistId;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipod">ipod对象</param>
        /// <param name="playlistId">列表ID</param>
        public DeletePlaylist(CIPod ipod,ulong playlistId)
        {
            _iPod=ipod;
            _playlistId = playlistId;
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
        }

        /// <summary>
        /// 删除播放列表
        /// </summary>
        protected override void DoLogic()
        {

            try
            {
                // An unknown ID removes nothing; if the device library refuses the removal, its
                // resource message is shown through OnErrorEvent instead of stopping the program.
                Playlist pl = _iPod.Playlists.GetPlaylistById(_playlistId);
                if (pl != null)
                {
                    _iPod.Playlists.Remove(pl,false);
                }
            }
            catch (OperationNotAllowedException oe)
            {
                //写入报错日志
                OnErrorEvent(string.Format(ResourceHelper.getInstence().GetMessage(oe.MessageId), oe.MsgParas));
            }
        }
    }
}
