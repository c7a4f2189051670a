namespace TransferUI.View.Windows.PlayPhoto
{
    public enum PictureShowType
    {
        /// <summary>
        /// originalsize，Exceed Screen,Scoll,Not Exceed，show original size 
        /// </summary>
        OriginalSize = 0,
        /// <summary>
        /// 如果比窗体小，按实际大小显示；如果窗体大，按窗体大小显示
        /// </summary>
        SuitWindow = 1,
        /// <summary>
        /// 如果比窗体小，按实际大小显示；如果窗体大，按宽度缩放到和窗体相同
        /// </summary>
        Default = 2
    }
}
