using System.Runtime.CompilerServices;

// The tests drive the program manager's and import/export's internal steps.
[assembly: InternalsVisibleTo("Peldenor.SmartSensor.Tests")]
