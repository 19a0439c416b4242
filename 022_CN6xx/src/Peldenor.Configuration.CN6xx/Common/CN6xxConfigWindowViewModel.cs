using System;
using Peldenor.CN6xx;
using Peldenor.UISupport;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// The settings of one zone (SensingZone.SetDeviceSetting): PID and ramp/soak profile (CN616A zones), input scaling
    /// (current and voltage sensors) and the alarm set points.
    /// </summary>
    public class CN6xxConfigWindowViewModel : ViewModel
    {
        private readonly Action _close;

        public CN6xxConfigWindowViewModel(DeviceViewModel dvm, int zoneId, Action close)
        {
            ZoneID = zoneId;
            _close = close;

            var cn6xx = dvm as CN6xxDeviceViewModel;
            if (cn6xx != null && cn6xx.ModelNo == CN6xxModels.CN616A && zoneId < CN6xxDef.PIDBases.Length)
                PID = new CN6xxPIDControlViewModel(dvm, zoneId, close);

            Scaling = new CN6xxScalingControlViewModel(dvm, zoneId, close);
            Alarm = new CN6xxAlarmViewModel(dvm, zoneId);
        }

        public int ZoneID { get; private set; }

        /// <summary>
        /// Null when the zone has no PID loop (models other than CN616A).
        /// </summary>
        public CN6xxPIDControlViewModel PID { get; private set; }

        public bool HasPID
        {
            get { return PID != null; }
        }

        public CN6xxScalingControlViewModel Scaling { get; private set; }

        public CN6xxAlarmViewModel Alarm { get; private set; }

        public void Close()
        {
            _close?.Invoke();
        }

        public override void Dispose()
        {
            PID?.Dispose();
            base.Dispose();
        }
    }
}
