using System.Reflection;
using System.Windows;

[assembly: AssemblyTitle("Peldenor Device Manager")]
[assembly: AssemblyProduct("Peldenor Device Manager")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
