namespace DriverInstall.Utilities
{
    /// <summary>
    /// 广告信息：图片地址、点击打开的产品地址、下载后的本地图片路径
    /// </summary>
    public class ADInfo
    {
        public int ADID { get; set; }

        public string ADPictrueUrl { get; set; }

        public string ADProductUrl { get; set; }

        public string ADPictruePath { get; set; }
    }
}
