/*
 * A Button subclass that adds an image size and four image paths as dependency properties: normal,
 * hover, pressed and disabled. The static constructor registers all six properties. It also
 * overrides the default style key so that WPF looks up a theme style keyed by this type. Each
 * change to an image path runs one shared callback that resolves the path as an application pack
 * resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls
{
    /// <summary>
    /// Transparent background button control, complete the common button properties, 
    /// including the image, setting the size, transparent background. 
    /// Usage method with the button control with button Style="{DynamicResource ToolButtonStyle}" 
    /// to use, completely with the same, want to use shared button control style.
    /// </summary>    
    public class ToolsButton : Button
    {
        /// <summary>
        /// All property description reference the specific documents for each control. 
        /// </summary>        
        //Rich UI properties
        public static readonly DependencyProperty ImageWidthProperty;
        public static readonly DependencyProperty ImageHeightProperty;

        public static readonly DependencyProperty NormalImageProperty;
        public static readonly DependencyProperty HoverImageProperty;
        public static readonly DependencyProperty PressedImageProperty;
        public static readonly DependencyProperty DisabledImageProperty;

        static ToolsButton()
        {
            // The defaults are a 120 by 40 image and empty image paths. AffectsRender makes any
            // change redraw the control.
            ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ToolsButton), new FrameworkPropertyMetadata((double)120, FrameworkPropertyMetadataOptions.AffectsRender));
            ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ToolsButton), new FrameworkPropertyMetadata((double)40, FrameworkPropertyMetadataOptions.AffectsRender));

            NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(ToolsButton), new FrameworkPropertyMetadata((string)"", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
            HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(string), typeof(ToolsButton), new FrameworkPropertyMetadata((string)"", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
            PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(string), typeof(ToolsButton), new FrameworkPropertyMetadata((string)"", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
            DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(string), typeof(ToolsButton), new FrameworkPropertyMetadata((string)"", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
            // Without this override, the control would pick up the plain Button style instead of a
            // style keyed by ToolsButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolsButton), new FrameworkPropertyMetadata(typeof(ToolsButton)));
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

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && e.NewValue.ToString() != "")
            {
                var info = Application.GetResourceStream(new System.Uri("pack://application:,,," + ((String)e.NewValue)));
                if (info != null && info.Stream != null) info.Stream.Dispose();
            }
            else if (e.OldValue != null && e.OldValue.ToString() != "")
            {
                var info = Application.GetResourceStream(new System.Uri("pack://application:,,," + ((String)e.OldValue)));
                if (info != null && info.Stream != null) info.Stream.Dispose();
            }
        }
    }

}
