/*
 * Three WPF custom controls that carry values for their styles to bind to: image sizes, image
 * paths and colours, each stored as a dependency property. Each static constructor overrides
 * DefaultStyleKey so WPF looks up a default style keyed by the control's own type rather than the
 * base CheckBox or Button style. SpliceImageButton and RegisterButton also attach a change
 * callback to their image-path properties. The callback turns the new path into a pack URI, opens
 * that resource stream and disposes it at once. Any exception is swallowed, so a bad path never
 * makes a property setter throw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

namespace TransferUI.Controls
{
    /// <summary>
    /// Derives from CheckBox, so it inherits the checked/unchecked toggle state and adds only
    /// sizing, image-path and name values. Unlike the two buttons below, its NormalImage has no
    /// change callback, so an image path set here is never probed.
    /// </summary>
    public class ToDeviceMenuButton : CheckBox
    {
        /// <summary>
        /// Registered with this class as owner, so SpliceImageButton and RegisterButton can each
        /// register their own "ImageWidth" without a duplicate-name conflict. AffectsRender means a
        /// change invalidates rendering instead of only updating the stored value. The default is
        /// 120 by 40.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(ToDeviceMenuButton), new FrameworkPropertyMetadata(120.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(ToDeviceMenuButton), new FrameworkPropertyMetadata(40.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The path is kept as plain text with an empty default. No validation or coercion callback
        /// is attached, so any string is accepted.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(string), typeof(ToDeviceMenuButton), new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof(ToDeviceMenuButton), new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// Without this override, the control would pick up the CheckBox default style, and the
        /// added properties would have nothing in the style using them.
        /// </summary>
        static ToDeviceMenuButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToDeviceMenuButton),
                new FrameworkPropertyMetadata(typeof(ToDeviceMenuButton)));
        }
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }
    }

    /// <summary>
    /// A Button whose icon path, icon visibility and state colours are all exposed as properties.
    /// The colours are strings rather than Brush objects, so whatever consumes them must convert
    /// the text itself.
    /// </summary>
    public class SpliceImageButton : Button
    {
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(SpliceImageButton), new FrameworkPropertyMetadata(120.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(SpliceImageButton), new FrameworkPropertyMetadata(40.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Only this property of the class passes ImageSourceChanged. Its other string properties
        /// hold colour text and get no resource lookup when they change.
        /// </summary>
        public static readonly DependencyProperty IconImageProperty =
            DependencyProperty.Register("IconImage", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        /// <summary>
        /// Defaults to Visible. RegisterButton's BorderVisibility defaults to Hidden instead, so
        /// each element starts in a different state.
        /// </summary>
        public static readonly DependencyProperty IconVisibilityProperty =
            DependencyProperty.Register("IconVisibility", typeof(Visibility), typeof(SpliceImageButton), new FrameworkPropertyMetadata(Visibility.Visible,
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Holds a colour as text, defaulting to black in "#RRGGBB" form. No callback checks the
        /// text, so an unparsable colour is stored without complaint.
        /// </summary>
        public static readonly DependencyProperty EffectColorProperty =
            DependencyProperty.Register("EffectColor", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata("#000000",
            FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ButtonHeightProperty =
            DependencyProperty.Register("ButtonHeight", typeof(double), typeof(SpliceImageButton), new FrameworkPropertyMetadata(30.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Colour for each button state, kept as hex text. A typical default is "#13bb86" for
        /// normal, with separate strings for mouse-over, pressed and disabled. No validation ties
        /// the four together, so they can be set independently.
        /// </summary>
        public static readonly DependencyProperty DefaultBackgroundProperty =
            DependencyProperty.Register("DefaultBackground", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata(@"#13bb86",
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty MouseOverBackgroundProperty =
            DependencyProperty.Register("MouseOverBackground", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata(@"#16d398",
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PressedBackgroundProperty =
            DependencyProperty.Register("PressedBackground", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata(@"#11ae7c",
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty DisabledBackgroundProperty =
            DependencyProperty.Register("DisabledBackground", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata(@"#c6c6c6",
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty CustomerBorderBrushProperty =
            DependencyProperty.Register("CustomerBorderBrush", typeof(string), typeof(SpliceImageButton), new FrameworkPropertyMetadata(@"#c6c6c6",
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Same default-style redirection as the other controls, keyed on this class's type.
        /// </summary>
        static SpliceImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpliceImageButton),
                new FrameworkPropertyMetadata(typeof(SpliceImageButton)));
        }
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        public string IconImage
        {
            get { return (string)GetValue(IconImageProperty); }
            set { SetValue(IconImageProperty, value); }
        }
        public Visibility IconVisibility
        {
            get { return (Visibility)GetValue(IconVisibilityProperty); }
            set { SetValue(IconVisibilityProperty, value); }
        }
        public string EffectColor
        {
            get { return (string)GetValue(EffectColorProperty); }
            set { SetValue(EffectColorProperty, value); }
        }
        public double ButtonHeight
        {
            get { return (double)GetValue(ButtonHeightProperty); }
            set { SetValue(ButtonHeightProperty, value); }
        }
        /// <summary>
        /// Runs whenever IconImage changes, with the new value in e.NewValue. Nothing read from the
        /// stream is kept, and no state is written back to the sender.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only null is skipped here. An empty string still reaches the URI step, unlike
                // the RegisterButton version, which treats empty as missing.
                if (e.NewValue != null)
                {
                    StreamResourceInfo info = Application.GetResourceStream(new Uri("pack://application:,,," + (String)e.NewValue));
                    if (info != null)
                    {
                        // The stream is opened only to be closed again. Disposing it straight away
                        // avoids leaving an open resource stream behind each property change.
                        info.Stream.Dispose();
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        public string DefaultBackground
        {
            get { return (string)GetValue(DefaultBackgroundProperty); }
            set { SetValue(DefaultBackgroundProperty, value); }
        }
        public string MouseOverBackground
        {
            get { return (string)GetValue(MouseOverBackgroundProperty); }
            set { SetValue(MouseOverBackgroundProperty, value); }
        }
        public string PressedBackground
        {
            get { return (string)GetValue(PressedBackgroundProperty); }
            set { SetValue(PressedBackgroundProperty, value); }
        }
        public string DisabledBackground
        {
            get { return (string)GetValue(DisabledBackgroundProperty); }
            set { SetValue(DisabledBackgroundProperty, value); }
        }
        public string CustomerBorderBrush
        {
            get { return (string)GetValue(CustomerBorderBrushProperty); }
            set { SetValue(CustomerBorderBrushProperty, value); }
        }
    }

    /// <summary>
    /// A Button with separate image paths for the normal, hover, pressed and disabled states. It
    /// also has left and right decoration images for the normal, hover and pressed states, with no
    /// disabled variant for the decorations. All ten image paths share one change callback.
    /// </summary>
    public class RegisterButton : Button
    {
        public static readonly DependencyProperty ImageWidthProperty =
            DependencyProperty.Register("ImageWidth", typeof(double), typeof(RegisterButton), new FrameworkPropertyMetadata(120.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ImageHeightProperty =
            DependencyProperty.Register("ImageHeight", typeof(double), typeof(RegisterButton), new FrameworkPropertyMetadata(40.0,
            FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Every image-path property registered from here down passes ImageSourceChanged, so each
        /// one is probed when set. The width and height properties above and BorderVisibility below
        /// are not.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty =
            DependencyProperty.Register("NormalImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty HoverImageProperty =
            DependencyProperty.Register("HoverImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty PressedImageProperty =
            DependencyProperty.Register("PressedImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty DisabledImageProperty =
            DependencyProperty.Register("DisabledImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Left decoration images have only three states. A disabled button has no dedicated left
        /// or right image property to draw from.
        /// </summary>
        public static readonly DependencyProperty LeftDecorateNormalImageProperty =
            DependencyProperty.Register("LeftDecorateNormalImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty LeftDecorateHoverImageProperty =
            DependencyProperty.Register("LeftDecorateHoverImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty LeftDecoratePressedImageProperty =
            DependencyProperty.Register("LeftDecoratePressedImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        public static readonly DependencyProperty RightDecorateNormalImageProperty =
            DependencyProperty.Register("RightDecorateNormalImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty RightDecorateHoverImageProperty =
            DependencyProperty.Register("RightDecorateHoverImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        public static readonly DependencyProperty RightDecoratePressedImageProperty =
            DependencyProperty.Register("RightDecoratePressedImage", typeof(string), typeof(RegisterButton),
            new FrameworkPropertyMetadata("",
            FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Defaults to Hidden, so a border shows only when this is set to Visible.
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty =
           DependencyProperty.Register("BorderVisibility", typeof(Visibility), typeof(RegisterButton),
           new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Redirects default-style lookup to a style keyed on RegisterButton, as in the other
        /// controls.
        /// </summary>
        static RegisterButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RegisterButton),
                new FrameworkPropertyMetadata(typeof(RegisterButton)));
        }
        public double ImageWidth
        {
            get { return (double)GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }
        public double ImageHeight
        {
            get { return (double)GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }
        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }
        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }

        public string LeftDecorateNormalImage
        {
            get { return (string)GetValue(LeftDecorateNormalImageProperty); }
            set { SetValue(LeftDecorateNormalImageProperty, value); }
        }
        public string LeftDecorateHoverImage
        {
            get { return (string)GetValue(LeftDecorateHoverImageProperty); }
            set { SetValue(LeftDecorateHoverImageProperty, value); }
        }
        public string LeftDecoratePressedImage
        {
            get { return (string)GetValue(LeftDecoratePressedImageProperty); }
            set { SetValue(LeftDecoratePressedImageProperty, value); }
        }

        public string RightDecorateNormalImage
        {
            get { return (string)GetValue(RightDecorateNormalImageProperty); }
            set { SetValue(RightDecorateNormalImageProperty, value); }
        }
        public string RightDecorateHoverImage
        {
            get { return (string)GetValue(RightDecorateHoverImageProperty); }
            set { SetValue(RightDecorateHoverImageProperty, value); }
        }
        public string RightDecoratePressedImage
        {
            get { return (string)GetValue(RightDecoratePressedImageProperty); }
            set { SetValue(RightDecoratePressedImageProperty, value); }
        }

        /// <summary>
        /// Shared by all ten image-path properties. It works out which path to probe, opens that
        /// resource as a pack URI and disposes the stream. Every exception is swallowed, so
        /// clearing or mistyping a path never escapes from SetValue.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                StreamResourceInfo info;
                // A non-empty new value is probed directly. ToString is used for the emptiness
                // test, and the explicit cast is used to build the URI.
                if (e.NewValue != null && e.NewValue.ToString() != "")
                {
                    info = Application.GetResourceStream(new Uri("pack://application:,,," + (String)e.NewValue));
                }
                else
                {
                    // When the new value is null or empty, such as when a path is cleared, the
                    // previous path is probed instead. For example, changing "/a.png" to "" looks
                    // up "/a.png" again.
                    info = Application.GetResourceStream(new Uri("pack://application:,,," + (String)e.OldValue));
                }
                // The null check guards against a lookup that yields no resource info, so the
                // stream is disposed only when one was opened.
                if (info != null)
                {
                    info.Stream.Dispose();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// The accessors only read and write the registered dependency property. The Hidden default
        /// and AffectsRender behaviour come from the registration above.
        /// </summary>
        public Visibility BorderVisibility
        {
            get
            {
                return (Visibility)GetValue(BorderVisibilityProperty);
            }
            set
            {
                SetValue(BorderVisibilityProperty, value);
            }
        }
    }
}
