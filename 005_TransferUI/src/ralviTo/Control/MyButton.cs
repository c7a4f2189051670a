/*
 * An Image used as a button. ShowLeave, ShowMove, ShowDown and ShowUp hold the image paths for the
 * resting, hover, pressed and released states; the matching mouse event shows that image. Setting
 * ShowLeave also shows it at once when the button has no image yet, so a button gets its resting
 * look from the same four settings. Clicks reach callers through the Image's own mouse events,
 * which are left unhandled.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace ralviTo.Control
{
    public class MyButton : Image
    {
        private string _showLeave;

        /// <summary>
        /// Image shown when the left button comes up over the button.
        /// </summary>
        public string ShowUp { get; set; }

        /// <summary>
        /// Image shown while the pointer moves over the button with no button held.
        /// </summary>
        public string ShowMove { get; set; }

        /// <summary>
        /// Image shown while the left button is down on the button.
        /// </summary>
        public string ShowDown { get; set; }

        /// <summary>
        /// Resting image, shown when the pointer leaves.
        /// </summary>
        public string ShowLeave
        {
            get { return _showLeave; }
            set
            {
                _showLeave = value;
                if (Source == null)
                {
                    ShowImage(value);
                }
            }
        }

        public MyButton()
        {
            this.Cursor = Cursors.Hand;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            ShowImage(ShowDown);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ShowImage(ShowUp);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Released)
            {
                ShowImage(ShowMove);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            ShowImage(ShowLeave);
        }

        /// <summary>
        /// An empty path keeps the image in place.
        /// </summary>
        private void ShowImage(string ImagePath)
        {
            if (!string.IsNullOrEmpty(ImagePath))
            {
                this.Source = new BitmapImage(new Uri(ImagePath, UriKind.RelativeOrAbsolute));
            }
        }
    }
}
