/*
 * Routed event arguments that carry an Exception, in the public ErrorException field, to handlers.
 */
using System;
using System.Windows;

namespace ralviTo.Classes.GifControl {
	
	public class GifImageExceptionRoutedEventArgs : RoutedEventArgs {

		public Exception ErrorException;
		#region Public Constructors

		public GifImageExceptionRoutedEventArgs( RoutedEvent routedEvent, object obj ) : base( routedEvent, obj ) {
		}

		#endregion Public Constructors
	}
}
