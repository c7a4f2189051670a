// Stand-in for the WPF Toolkit: maps the toolkit's XAML namespace onto Microsoft.Windows.Controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]
