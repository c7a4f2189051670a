/*
 * A WPF Button subclass that adds two image size properties (default 120 by 40), four image path
 * strings for the normal, hover, pressed and disabled states, and a text property. Each is a
 * dependency property that asks for a fresh render when it changes. A change to any of the four
 * image paths runs ImageSourceChanged, which opens that path as an application resource and then
 * releases it. The static constructor makes the control look up its own default style instead of
 * the plain Button style.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls
{
    public class ImageTextButton : Button
    {
        #region ImageWidth
        /// <summary>
        /// Width of the button image; AffectsRender means a change triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth",
            typeof(double), typeof(ImageTextButton),
            new FrameworkPropertyMetadata((double)120, FrameworkPropertyMetadataOptions.AffectsRender));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        #endregion

        #region ImageHeight
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight",
            typeof(double), typeof(ImageTextButton),
            new FrameworkPropertyMetadata((double)40, FrameworkPropertyMetadataOptions.AffectsRender));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        #endregion

        #region NormalImage
        /// <summary>
        /// Image path for the normal state; the value is appended to the application pack URI
        /// prefix, so it is written as an absolute resource path.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage",
            typeof(string), typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        #endregion

        #region HoverImage
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage",
            typeof(string), typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }
        #endregion

        #region PressedImage
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage",
            typeof(string), typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
        #endregion

        #region DisabledImage
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage",
            typeof(string), typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }
        #endregion

        /// <summary>
        /// Shared by all four image path properties; sender is the button whose path changed, but
        /// it is not used.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // An empty string is the registered default, so an unset image skips the resource
            // lookup.
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                Uri relSourceFileName = new Uri("pack://application:,,," + e.NewValue);
                var resourceStream = Application.GetResourceStream(relSourceFileName);
                // Nothing is read from the stream and nothing is stored; it is opened only to be
                // released at once.
                if (resourceStream != null && resourceStream.Stream != null)
                    resourceStream.Stream.Dispose();


            }
        }

        #region ButtonText
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText",
            typeof(string), typeof(ImageTextButton),
            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }
        #endregion
        /// <summary>
        /// Runs once per type before the first instance is made.
        /// </summary>
        static ImageTextButton()
        {
            // Points the default style key at this type, so WPF looks for a style keyed by
            // ImageTextButton; without it the inherited Button style and template would apply.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageTextButton), new FrameworkPropertyMetadata(typeof(ImageTextButton)));
        }
    }
}
