using System.Windows.Controls;

namespace DriverInstall.Controls
{
    /// <summary>
    /// 标题栏上的图片按钮（最小化、关闭）
    /// </summary>
    public class ImageButton : Button
    {
    }
}
