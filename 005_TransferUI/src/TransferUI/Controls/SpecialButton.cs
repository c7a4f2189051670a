/*
 * A Button subclass that adds text, size, padding and four state-image paths as dependency
 * properties, so a control template can bind to them. The static constructor points the default
 * style lookup at this type. Each property is registered with AffectsRender, so changing one
 * invalidates rendering. The four image properties share one change callback, which opens the
 * named package resource and disposes the stream at once.
 */
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls
{
    public class SpecialButton : Button
    {
        #region Properties

        /// <summary>
        /// Both text properties default to an empty string rather than null, so a template binding
        /// shows nothing until a value is set.
        /// </summary>
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register(
            "ButtonText", typeof (string), typeof (SpecialButton),
            new FrameworkPropertyMetadata("", 
                FrameworkPropertyMetadataOptions.AffectsRender));

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public static readonly DependencyProperty ButtonRemarkTextProperty = DependencyProperty.Register(
            "ButtonRemarkText", typeof(string), typeof(SpecialButton),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender));

        public string ButtonRemarkText
        {
            get { return (string)GetValue(ButtonRemarkTextProperty); }
            set { SetValue(ButtonRemarkTextProperty, value); }
        }

        /// <summary>
        /// The sizes default to 200 (FullWidth), 120 (ImageWidth) and 40 (ImageHeight). Nothing
        /// here relates ImageWidth to FullWidth or rejects negative values.
        /// </summary>
        public static readonly DependencyProperty FullWidthProperty = DependencyProperty.Register(
            "FullWidth", typeof(double), typeof(SpecialButton),
            new FrameworkPropertyMetadata(200.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public double FullWidth
        {
            get { return (double)GetValue(FullWidthProperty); }
            set { SetValue(FullWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageWidthProperty= DependencyProperty.Register(
            "ImageWidth", typeof(double), typeof(SpecialButton),
            new FrameworkPropertyMetadata(120.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register(
            "ImageHeight", typeof (double), typeof (SpecialButton),
            new FrameworkPropertyMetadata(40.0,
                FrameworkPropertyMetadataOptions.AffectsRender));

        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        /// <summary>
        /// Thickness(0.0) sets all four sides to zero.
        /// </summary>
        public static readonly DependencyProperty PadWrapProperty = DependencyProperty.Register(
            "PadWrap", typeof(Thickness), typeof(SpecialButton),
            new FrameworkPropertyMetadata(new Thickness(0.0),
                FrameworkPropertyMetadataOptions.AffectsRender));

        public Thickness PadWrap
        {
            get { return (Thickness)GetValue(PadWrapProperty); }
            set { SetValue(PadWrapProperty, value); }
        }

        /// <summary>
        /// Each image property holds a path string, not an ImageSource. The shared
        /// ImageSourceChanged callback runs whenever the value changes, including when it is
        /// cleared back to empty.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register(
            "NormalImage", typeof(string), typeof(SpecialButton),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register(
            "HoverImage", typeof(string), typeof(SpecialButton),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register(
            "PressedImage", typeof(string), typeof(SpecialButton),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }

        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register(
            "DisabledImage", typeof(string), typeof(SpecialButton),
            new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        #endregion

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up a style keyed to SpecialButton instead of
        /// reusing Button's style. The template that displays these properties comes from that
        /// style.
        /// </summary>
        static SpecialButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SpecialButton), new FrameworkPropertyMetadata(typeof(SpecialButton)));
        }


        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue.ToString()!="") {
                // The value is appended directly after the pack authority, so a path such as
                // "/Images/a.png" forms a complete pack URI. A string that yields a malformed URI
                // makes the Uri constructor throw inside the property setter.
                var info = Application.GetResourceStream(new System.Uri("pack://application:,,," + e.NewValue));
                // The stream is opened only for the lookup and is disposed immediately; nothing is
                // kept or assigned.
                if (info != null) info.Stream.Dispose();
            }
            else if (e.OldValue != null && e.OldValue.ToString() != "") {
                var info = Application.GetResourceStream(new System.Uri("pack://application:,,," + e.OldValue));
                if (info != null) info.Stream.Dispose();
            }
        }

     
    }
}
