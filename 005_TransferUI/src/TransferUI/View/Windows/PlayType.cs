namespace TransferUI.View.Windows
{
    /// <summary>
    /// PlayType
    /// </summary>
    public enum PlayType
    {
        /// <summary>
        /// 自动播放
        /// </summary>
        Auto,  

        /// <summary>
        /// 手动播放
        /// </summary>
        Hand,

        /// <summary>
        /// 不播放
        /// </summary>
        No_response
    }
}
