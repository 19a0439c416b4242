/*
 * Plain data holders for alarm, annunciator, auxiliary and communication settings. They have only
 * auto-properties, with no validation, defaults or behavior of their own. Every value stays at its
 * type's default (0, 0f or false) until a caller assigns it, and nothing here links one class to
 * another.
 */
namespace Peldenor.Configuration.Platinum
{
    using System;

    /// <summary>
    /// Color, ContactClosureType, LatchType, Mode and Type are raw ints, not enums, so any range or
    /// meaning check must happen wherever these values are filled or read.
    /// </summary>
    public class AlarmConfiguration
    {
        public float AbsoluteHigh { get; set; }

        public float AbsoluteLow { get; set; }

        public int Color { get; set; }

        public int ContactClosureType { get; set; }

        public float DelayOff { get; set; }

        public float DelayOn { get; set; }

        public float DeviationAlarmHigh { get; set; }

        public float DeviationAlarmLow { get; set; }

        public float HighHighOffset { get; set; }

        public bool HighHighMode { get; set; }

        public int LatchType { get; set; }

        public int Mode { get; set; }

        public bool PowerOn { get; set; }

        public int Type { get; set; }
    }
}

namespace Peldenor.Configuration.Platinum
{
    using System;

    /// <summary>
    /// HW_1 to HW_3 are floats and Mode and State are raw ints; nothing here enforces any
    /// relationship between them.
    /// </summary>
    public class AnnunciatorConfiguration
    {
        public float HW_1 { get; set; }

        public float HW_2 { get; set; }

        public float HW_3 { get; set; }

        public int Mode { get; set; }

        public int State { get; set; }
    }
}

namespace Peldenor.Configuration.Platinum
{
    using System;

    /// <summary>
    /// Sixteen floats in four groups, each sharing a name prefix and each having IN1, IN2, RD1 and
    /// RD2 members.
    /// </summary>
    public class AuxiliaryConfiguration
    {
        public float AUXILIARY_0_1_IN1 { get; set; }

        public float AUXILIARY_0_1_IN2 { get; set; }

        public float AUXILIARY_0_1_RD1 { get; set; }

        public float AUXILIARY_0_1_RD2 { get; set; }

        public float AUXILIARY_0_10_IN1 { get; set; }

        public float AUXILIARY_0_10_IN2 { get; set; }

        public float AUXILIARY_0_10_RD1 { get; set; }

        public float AUXILIARY_0_10_RD2 { get; set; }

        public float AUXILIARY_0_24_IN1 { get; set; }

        public float AUXILIARY_0_24_IN2 { get; set; }

        public float AUXILIARY_0_24_RD1 { get; set; }

        public float AUXILIARY_0_24_RD2 { get; set; }

        public float AUXILIARY_4_20_IN1 { get; set; }

        public float AUXILIARY_4_20_IN2 { get; set; }

        public float AUXILIARY_4_20_RD1 { get; set; }

        public float AUXILIARY_4_20_RD2 { get; set; }
    }
}

namespace Peldenor.Configuration.Platinum
{
    using System;

    /// <summary>
    /// All twelve members are ints, including the Record* fields, so their allowed values are not
    /// expressed in the type.
    /// </summary>
    public class CommConfiguration
    {
        public int Address { get; set; }

        public int ContinuousRate { get; set; }

        public int ModbusMode { get; set; }

        public int PeldenorMode { get; set; }

        public int Protocol { get; set; }

        public int RecordPeak { get; set; }

        public int RecordReading { get; set; }

        public int RecordSeperator { get; set; }

        public int RecordStatus { get; set; }

        public int RecordTerminator { get; set; }

        public int RecordUnits { get; set; }

        public int RecordValley { get; set; }
    }
}
