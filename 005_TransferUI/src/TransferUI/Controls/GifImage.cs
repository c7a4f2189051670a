/*
 * Two plain carriers: an event-args type that adds an ErrorException field to a routed event, and
 * WebReadState, which groups a web request, a read stream, a byte buffer and a memory stream in
 * one object.
 */
using System;
using System.Windows;
using System.IO;
using System.Net;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace TransferUI.Controls
{
    /// <summary>
    /// Specific information on exception throws the event encapsulated in this type.
    /// </summary>
    public class GifImageExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException;
        public GifImageExceptionRoutedEventArgs(RoutedEvent routedEvent, object obj)
            : base(routedEvent, obj)
        { }
    }

    /// <summary>
    /// When reading the Gif file provides an implementation of the functional interface.
    /// </summary>
    public class WebReadState
    {
        public WebRequest webRequest;
        public MemoryStream memoryStream;
        public Stream readStream;
        public byte[] buffer;
    }

    /// <summary>
    /// An image that plays an animated gif (the loading marks of the main window's tabs). The gif
    /// comes from GifSource: a resource path of the program ("/Resources/..."), a file, or a web
    /// address read in the background; a gif that cannot be read raises ImageLoadError.
    /// </summary>
    public class GifImage : Image
    {
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(string), typeof(GifImage),
            new PropertyMetadata(null, OnGifSourceChanged));

        public static readonly RoutedEvent ImageLoadErrorEvent =
            EventManager.RegisterRoutedEvent("ImageLoadError", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GifImage));

        public string GifSource
        {
            get { return (string)GetValue(GifSourceProperty); }
            set { SetValue(GifSourceProperty, value); }
        }

        public event RoutedEventHandler ImageLoadError
        {
            add { AddHandler(ImageLoadErrorEvent, value); }
            remove { RemoveHandler(ImageLoadErrorEvent, value); }
        }

        private static void OnGifSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((GifImage)d).LoadGif(e.NewValue as string);
        }

        private void LoadGif(string path)
        {
            BeginAnimation(SourceProperty, null);
            Source = null;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || path.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    WebReadState state = new WebReadState();
                    state.webRequest = WebRequest.Create(path);
                    state.memoryStream = new MemoryStream();
                    state.buffer = new byte[8192];
                    state.webRequest.BeginGetResponse(OnWebResponse, state);
                    return;
                }
                Stream stream;
                if (File.Exists(path))
                {
                    stream = File.OpenRead(path);
                }
                else
                {
                    stream = Application.GetResourceStream(new Uri(path, UriKind.RelativeOrAbsolute)).Stream;
                }
                using (stream)
                {
                    ShowFrames(stream);
                }
            }
            catch (Exception ex)
            {
                RaiseLoadError(ex);
            }
        }

        private void OnWebResponse(IAsyncResult result)
        {
            WebReadState state = (WebReadState)result.AsyncState;
            try
            {
                state.readStream = state.webRequest.EndGetResponse(result).GetResponseStream();
                state.readStream.BeginRead(state.buffer, 0, state.buffer.Length, OnWebRead, state);
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new Action(() => RaiseLoadError(ex)));
            }
        }

        private void OnWebRead(IAsyncResult result)
        {
            WebReadState state = (WebReadState)result.AsyncState;
            try
            {
                int count = state.readStream.EndRead(result);
                if (count > 0)
                {
                    state.memoryStream.Write(state.buffer, 0, count);
                    state.readStream.BeginRead(state.buffer, 0, state.buffer.Length, OnWebRead, state);
                    return;
                }
                state.readStream.Close();
                state.memoryStream.Position = 0;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    try
                    {
                        ShowFrames(state.memoryStream);
                    }
                    catch (Exception ex)
                    {
                        RaiseLoadError(ex);
                    }
                }));
            }
            catch (Exception ex)
            {
                Dispatcher.BeginInvoke(new Action(() => RaiseLoadError(ex)));
            }
        }

        /// <summary>
        /// Shows the first frame and, for more than one, plays the frames for ever with their own
        /// delays (1/100 s each in the gif; 0.1 s when none is given).
        /// </summary>
        private void ShowFrames(Stream stream)
        {
            GifBitmapDecoder decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            if (decoder.Frames.Count == 0)
            {
                return;
            }
            Source = decoder.Frames[0];
            if (decoder.Frames.Count == 1)
            {
                return;
            }
            ObjectAnimationUsingKeyFrames animation = new ObjectAnimationUsingKeyFrames();
            TimeSpan time = TimeSpan.Zero;
            foreach (BitmapFrame frame in decoder.Frames)
            {
                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(frame, KeyTime.FromTimeSpan(time)));
                int delay = 10;
                BitmapMetadata metadata = frame.Metadata as BitmapMetadata;
                if (metadata != null && metadata.ContainsQuery("/grctlext/Delay"))
                {
                    object value = metadata.GetQuery("/grctlext/Delay");
                    if (value != null && Convert.ToInt32(value) > 0)
                    {
                        delay = Convert.ToInt32(value);
                    }
                }
                time += TimeSpan.FromMilliseconds(delay * 10);
            }
            animation.Duration = time;
            animation.RepeatBehavior = RepeatBehavior.Forever;
            BeginAnimation(SourceProperty, animation);
        }

        private void RaiseLoadError(Exception ex)
        {
            GifImageExceptionRoutedEventArgs args = new GifImageExceptionRoutedEventArgs(ImageLoadErrorEvent, this);
            args.ErrorException = ex;
            RaiseEvent(args);
        }
    }

}
