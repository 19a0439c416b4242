/*
 * Public string constants that name fixed text codes, grouped into readings, power status, and
 * alarm, relay and contact codes; the class has no state or methods, so callers only read these
 * values.
 */
namespace Peldenor.iServer {
	/// <summary>
	/// Because these are const, each value is copied into any referencing assembly at compile time,
	/// so changing one needs those callers rebuilt.
	/// </summary>
	public class iServerCommands {
		public const string TempC = "SRTC";
		public const string TempF = "SRTF";
		public const string TempC2 = "SRHC";
		public const string TempF2 = "SRHF";
		public const string TempC3 = "SRTC2";
		public const string TempF3 = "SRTF2";
		public const string Pressure = "SRHb";
		public const string Humidity = "SRH";
		public const string Humidity2 = "SRH2";
		public const string DewPointC2 = "SRDC";
		public const string DewPointF2 = "SRTD2";
		public const string DewPointC = "SRDC2";
		public const string DewPointF = "SRDF2";
		public const string DewPoint = "SRD";
		public const string DewPointF1 = "SRDF";
		/// <summary>
		/// DiffC and DiffF hold the same strings as DewPointC2 and DewPointF1, so matching a
		/// received code by value cannot tell these pairs apart.
		/// </summary>
		public const string DiffC = "SRDC";
		public const string DiffF = "SRDF";
		public const string AlarmSP1 = "SRA1";
		public const string AlarmSP2 = "SRA2";
		public const string TempCHum = "SRB";
		public const string TempFHum = "SRBF";

		public const string ACDCStatus = "SRYS";
		public const string RSTPowerOn = "SRYRST";

		/// <summary>
		/// Codes here come in pairs whose strings differ only by a trailing 1 or 2.
		/// </summary>
		public const string AlarmDisCheck1 = "SR_XD1";
		public const string AlarmDisCheck2 = "SR_XD2";
		public const string AlarmLatchRst1 = "SR_XC1";
		public const string AlarmLatchRst2 = "SR_XC2";
		public const string EnableAlarmCond1 = "SR_XE1";
		public const string EnableAlarmCond2 = "SR_XE2";
		public const string CloseRelayShort1 = "SR_XP1";
		public const string CloseRelayShort2 = "SR_XP2";
		public const string CloseRelay1 = "SR_XH1";
		public const string CloseRelay2 = "SR_XH2";
		public const string OpenRelay1 = "SR_XL1";
		public const string OpenRelay2 = "SR_XL2";
		public const string RelayState1 = "SR_XR1";
		public const string RelayState2 = "SR_XR2";
		public const string ContactState1 = "SRT2";
		/// <summary>
		/// ContactState2 holds the same string as Humidity2.
		/// </summary>
		public const string ContactState2 = "SRH2";
		public const string ContactOutputState = "SRD2";
	}
}
