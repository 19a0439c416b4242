/*
 * Holds twelve int settings with no logic or range checks, so any int, negative included, is
 * stored as given, and each starts at 0.
 */
namespace Peldenor.Platinum
{
    public class CommConfiguration
    {
        public int Address { get; set; }
        public int Protocol { get; set; }
        public int PeldenorMode { get; set; }
        public int ContinuousRate { get; set; }
        public int RecordStatus { get; set; }
        public int RecordReading { get; set; }
        public int RecordPeak { get; set; }
        public int RecordValley { get; set; }
        public int RecordUnits { get; set; }
        public int RecordSeperator { get; set; }
        public int RecordTerminator { get; set; }
        public int ModbusMode { get; set; }
    }
}
