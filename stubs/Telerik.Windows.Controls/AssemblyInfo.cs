// Stand-in for Telerik UI for WPF (commercial, not served here): maps the Telerik XAML namespace URI onto the stand-in types.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
[assembly: XmlnsPrefix("http://schemas.telerik.com/2008/xaml/presentation", "telerik")]
