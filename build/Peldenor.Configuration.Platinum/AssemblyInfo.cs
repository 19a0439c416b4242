using System.Runtime.CompilerServices;

// ImportExport.Export/Import are internal; the tests drive them.
[assembly: InternalsVisibleTo("Peldenor.Platinum.Tests")]
