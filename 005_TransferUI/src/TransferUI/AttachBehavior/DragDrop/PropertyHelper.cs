/*
 * Lets a view bind an ICommand to an element's drop, so dropping data on that element runs the
 * command with the dropped IDataObject. Setting the attached property to a non-null command on a
 * UIElement hooks that element's Drop event.
 */
using System.Windows;
using System.Windows.Input;

namespace TransferUI.AttachBehavior.DragDrop
{
	public static class PropertyHelper
	{
		public static readonly DependencyProperty DropCommandProperty =
			DependencyProperty.RegisterAttached("DropCommand",
				typeof(ICommand),
				typeof(PropertyHelper),
				new PropertyMetadata(null, OnDropCommandChange));

		public static void SetDropCommand(DependencyObject source, ICommand value)
		{
			source.SetValue(DropCommandProperty, value);
		}

		public static ICommand GetDropCommand(DependencyObject source)
		{
			return (ICommand)source.GetValue(DropCommandProperty);
		}

		private static void OnDropCommandChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var command = e.NewValue as ICommand;
			var element = d as UIElement;
			if (element != null)
			{
				// A single handler per element reads the current command when the drop happens.
				element.Drop -= OnDrop;
				if (command != null)
				{
					element.Drop += OnDrop;
				}
			}
		}

		private static void OnDrop(object sender, DragEventArgs args)
		{
			var command = GetDropCommand((DependencyObject)sender);
			if (command != null)
			{
				command.Execute(args.Data);
			}
		}
	}
}
