/*
 * An Image that plays an animated GIF. GifSource names the file (a pack, relative or file path);
 * its frames are decoded once and shown in turn by a timer at each frame's own delay (100 ms when
 * the file gives none). A file that cannot be read raises ErrorEvent with the exception in
 * GifImageExceptionRoutedEventArgs and leaves the image empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ralviTo.Classes.GifControl
{
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage), new PropertyMetadata(null, OnGifSourceChanged));

        public static readonly RoutedEvent ErrorEvent =
            EventManager.RegisterRoutedEvent("Error", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GifImage));

        private GifBitmapDecoder _decoder;
        private int _frameIndex;
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public GifImage()
        {
            _timer.Tick += OnFrameTick;
            Unloaded += (s, e) => _timer.Stop();
        }

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public event RoutedEventHandler Error
        {
            add { AddHandler(ErrorEvent, value); }
            remove { RemoveHandler(ErrorEvent, value); }
        }

        private static void OnGifSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GifImage)d).LoadGif(e.NewValue as string);
        }

        private void LoadGif(string path)
        {
            _timer.Stop();
            _decoder = null;
            Source = null;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                _decoder = new GifBitmapDecoder(new Uri(path, UriKind.RelativeOrAbsolute), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                _frameIndex = 0;
                ShowFrame();
            }
            catch (Exception ex)
            {
                GifImageExceptionRoutedEventArgs args = new GifImageExceptionRoutedEventArgs(ErrorEvent, this);
                args.ErrorException = ex;
                RaiseEvent(args);
            }
        }

        private void ShowFrame()
        {
            BitmapFrame frame = _decoder.Frames[_frameIndex];
            Source = frame;
            if (_decoder.Frames.Count > 1)
            {
                _timer.Interval = TimeSpan.FromMilliseconds(FrameDelay(frame));
                _timer.Start();
            }
        }

        private void OnFrameTick(object sender, EventArgs e)
        {
            _timer.Stop();
            if (_decoder != null)
            {
                _frameIndex = (_frameIndex + 1) % _decoder.Frames.Count;
                ShowFrame();
            }
        }

        /// <summary>
        /// The GIF graphic control extension keeps the delay in hundredths of a second.
        /// </summary>
        private static int FrameDelay(BitmapFrame frame)
        {
            BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
            if (metadata != null && metadata.ContainsQuery("/grctlext/Delay"))
            {
                object delay = metadata.GetQuery("/grctlext/Delay");
                if (delay is ushort && (ushort)delay > 0)
                {
                    return (ushort)delay * 10;
                }
            }
            return 100;
        }
    }
}
