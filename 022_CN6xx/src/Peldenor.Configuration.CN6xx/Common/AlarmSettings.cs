using System.ComponentModel;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// The alarm set points of a zone (zone base +0 high, +2 low), shown in the zone dialog's property grid.
    /// </summary>
    [DisplayName("Alarm Settings")]
    public class AlarmSettingBase : IAlarmSettings
    {
        [DisplayName("Alarm Setpoint Low")]
        public float AlarmSetpointLow { get; set; }

        [DisplayName("Alarm Setpoint High")]
        public float AlarmSetpointHigh { get; set; }
    }

    /// <summary>
    /// The alarm settings when the system alarm type is user defined (split A/B): each alarm output has its own mode and latch.
    /// </summary>
    public class AlarmSettings : AlarmSettingBase
    {
        public AlarmSettings()
        {
            Alarm1 = new AlarmOutputSetting();
            Alarm2 = new AlarmOutputSetting();
        }

        [DisplayName("Alarm 1")]
        public AlarmOutputSetting Alarm1 { get; set; }

        [DisplayName("Alarm 2")]
        public AlarmOutputSetting Alarm2 { get; set; }
    }

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class AlarmOutputSetting
    {
        public CN6xxAlarmType Mode { get; set; }

        public bool Latch { get; set; }

        public override string ToString()
        {
            return Mode + (Latch ? ", latched" : string.Empty);
        }
    }
}
