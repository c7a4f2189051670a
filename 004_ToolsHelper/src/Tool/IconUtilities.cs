/*
 * Turns a Windows icon into an image WPF can show.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolsHelper.Tool
{
    public static class IconUtilities
    {
        /// <summary>
        /// A frozen copy of the icon's image; the icon may be disposed afterwards.
        /// </summary>
        public static ImageSource ToImageSource(Icon icon)
        {
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            imageSource.Freeze();
            return imageSource;
        }
    }
}
