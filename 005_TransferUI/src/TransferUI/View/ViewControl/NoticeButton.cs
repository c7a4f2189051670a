/*
 * A Button subclass that exposes three string dependency properties for its template to bind to: a
 * tip title, tip content and an icon image path. All three default to an empty string and are
 * flagged to affect rendering. The static constructor registers them once for the type and points
 * the default style key at NoticeButton, so a theme style for this type is looked up instead of
 * the plain Button style. When the icon path changes, a callback turns the path into an
 * application pack URI, opens that resource stream and disposes it.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace TransferUI.View.ViewControl {

    public class NoticeButton : Button {
        public static readonly DependencyProperty TipTitleProperty;

        public static readonly DependencyProperty TipContentProperty;

        public static readonly DependencyProperty IconImageProperty;

        static NoticeButton() {
            // AffectsRender makes the layout system redraw the button whenever one of these values
            // changes.
            const FrameworkPropertyMetadataOptions affectAttr =
                FrameworkPropertyMetadataOptions.AffectsRender;

            TipTitleProperty = DependencyProperty.Register("TipTitle", typeof(String), typeof(NoticeButton), new FrameworkPropertyMetadata(String.Empty, affectAttr));
            TipContentProperty = DependencyProperty.Register("TipContent", typeof(String), typeof(NoticeButton), new FrameworkPropertyMetadata(String.Empty, affectAttr));
            IconImageProperty = DependencyProperty.Register("IconImage", typeof(String), typeof(NoticeButton), new FrameworkPropertyMetadata(
                                                                                                                                                 String.Empty,
                                                                                                                                                 affectAttr,
                                                                                                                                                 ImageSourceChanged));
            // Without this override the control would keep the default style key of Button and
            // never pick up a style written for NoticeButton.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NoticeButton), new FrameworkPropertyMetadata(typeof(NoticeButton)));
        }

        public String TipTitle {
            get {
                return (string)this.GetValue(TipTitleProperty);
            }

            set {
                this.SetValue(TipTitleProperty, value);
            }
        }

        public String TipContent {
            get {
                return (string)this.GetValue(TipContentProperty);
            }

            set {
                this.SetValue(TipContentProperty, value);
            }
        }

        public String IconImage {
            get {
                return (string)this.GetValue(IconImageProperty);
            }

            set {
                this.SetValue(IconImageProperty, value);
            }
        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
            if (e.NewValue != null && e.NewValue.ToString() != "") {
                var resourceUri = "pack://application:,,," + e.NewValue;
                var resourceInfo = Application.GetResourceStream(new Uri(resourceUri));
                if (resourceInfo != null) {
                    resourceInfo.Stream.Dispose();
                }
            }
            else {
                var resourceUri = "pack://application:,,," + e.OldValue;
                var resourceInfo = Application.GetResourceStream(new Uri(resourceUri));
                if (resourceInfo != null) {
                    resourceInfo.Stream.Dispose();
                }
            }
        }
    }
}
