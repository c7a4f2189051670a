/*
 * Two plain carriers: an event-args type that adds an ErrorException field to a routed event, and
 * WebReadState, which groups a web request, a read stream, a byte buffer and a memory stream in
 * one object.
 */
using System;
using System.Windows;
using System.IO;
using System.Net;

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

}
