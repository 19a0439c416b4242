// Stand-in for the assembly attributes of OxyPlot.Wpf: the XAML namespace its controls are used under.
using System.Windows.Markup;

[assembly: XmlnsPrefix("http://oxyplot.org/wpf", "oxy")]
[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]
