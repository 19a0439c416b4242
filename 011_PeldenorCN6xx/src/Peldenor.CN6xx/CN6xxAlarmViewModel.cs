/*
 * Holds the alarm settings of one controller zone and moves them between device registers and the
 * UI. The constructor reads them at once through RetrieveAlarmSettings, and SetAlarm writes them
 * back. Addresses are offsets from CN6xxDef.ZoneBases[zoneID]: the high setpoint float is at +0
 * and the low one at +2. Only when the current zones view model's selected alarm type is
 * ALARM_SPLIT_A_B are the single registers at +4/+5 and +7/+8 used, for each alarm's mode and
 * latch. The zones view model found while reading is kept and decides the same branch again when
 * writing.
 */
using Peldenor.Configuration.CN6xx;
using Peldenor.UISupport;

namespace Peldenor.CN6xx
{
    public class CN6xxAlarmViewModel : ViewModel
    {
        DeviceViewModel _dvm;

        int _zoneID;

        AlarmSettingBase _alarmSettings;
        public AlarmSettingBase AlarmSettings
        {
            get
            {
                return _alarmSettings;
            }
            set
            {
                SetProperty(ref _alarmSettings, value);
            }
        }

        /// <summary>
        /// Captured by RetrieveAlarmSettings and reused by SetAlarm, so the write branch follows
        /// the alarm type selected at the last read, not the current one.
        /// </summary>
        CN6xxZonesViewModel currentZoneVM;
        public CN6xxAlarmViewModel(DeviceViewModel dvm, int id)
        {
            _dvm = dvm;
            _zoneID = id;
            // Starts as the AlarmSettings subclass because the split A/B branch casts to it to
            // reach Alarm1 and Alarm2.
            _alarmSettings = new AlarmSettings();
            RetrieveAlarmSettings();
        }


        public void RetrieveAlarmSettings()
        {
            // With no device view model nothing is read, and the default AlarmSettings instance
            // keeps its unread values.
            if (_dvm == null) return;

            currentZoneVM = _dvm.SelectedConfigurationViewModel as CN6xxZonesViewModel;

            // The null-conditional chain makes the comparison false when the selected
            // configuration is not a zones view model or no alarm type is chosen, so the else
            // branch runs.
            if (currentZoneVM?.SelectedAlarmType?.Code == CN6xxAlarmType.ALARM_SPLIT_A_B)
            {
                ushort x;
                _dvm.Proxy.Read<int, ushort>(CN6xxDef.ZoneBases[_zoneID] + 4, out x);
                ((AlarmSettings)_alarmSettings).Alarm1.Mode = (CN6xxAlarmType)x;

                _dvm.Proxy.Read<int, ushort>(CN6xxDef.ZoneBases[_zoneID] + 5, out x);
                ((AlarmSettings)_alarmSettings).Alarm1.Latch = x == 0 ? false : true;

                _dvm.Proxy.Read<int, ushort>(CN6xxDef.ZoneBases[_zoneID] + 7, out x);
                ((AlarmSettings)_alarmSettings).Alarm2.Mode = (CN6xxAlarmType)x;

                _dvm.Proxy.Read<int, ushort>(CN6xxDef.ZoneBases[_zoneID] + 8, out x);
                ((AlarmSettings)_alarmSettings).Alarm2.Latch = x == 0 ? false : true;
            }
            else
            {
                _alarmSettings = new AlarmSettingBase();
                _alarmSettings = new AlarmSettingBase();
            }

            // The setpoints are read in both branches.
            SetAlarmSetpointHighLow();
        }

        void SetAlarmSetpointHighLow()
        {
            float fval;
            // The two float setpoints sit two addresses apart, low at +2 and high at +0.
            _dvm.Proxy.Read<int, float>(CN6xxDef.ZoneBases[_zoneID] + 2, out fval);
            _alarmSettings.AlarmSetpointLow = fval;

            _dvm.Proxy.Read<int, float>(CN6xxDef.ZoneBases[_zoneID] + 0, out fval);
            _alarmSettings.AlarmSetpointHigh = fval;
        }

        public void SetAlarm()
        {
            // The low setpoint is written before the high one, and both are always written. Mode
            // and latch go through SingleRegisterWrite only in the split case.
            _dvm.Proxy.Write<int, float>(CN6xxDef.ZoneBases[_zoneID] + 2, _alarmSettings.AlarmSetpointLow);
            _dvm.Proxy.Write<int, float>(CN6xxDef.ZoneBases[_zoneID] + 0, _alarmSettings.AlarmSetpointHigh);
            if (currentZoneVM?.SelectedAlarmType?.Code == CN6xxAlarmType.ALARM_SPLIT_A_B)
            {
                CN6xxHelper.SingleRegisterWrite(_dvm, CN6xxDef.ZoneBases[_zoneID] + 4, (ushort)((AlarmSettings)_alarmSettings).Alarm1.Mode);
                // The latch flag goes out as exactly 1 or 0.
                CN6xxHelper.SingleRegisterWrite(_dvm, CN6xxDef.ZoneBases[_zoneID] + 5, (ushort)(((AlarmSettings)_alarmSettings).Alarm1.Latch ? 1 : 0));
                CN6xxHelper.SingleRegisterWrite(_dvm, CN6xxDef.ZoneBases[_zoneID] + 7, (ushort)((AlarmSettings)_alarmSettings).Alarm2.Mode);
                CN6xxHelper.SingleRegisterWrite(_dvm, CN6xxDef.ZoneBases[_zoneID] + 8, (ushort)(((AlarmSettings)_alarmSettings).Alarm2.Latch ? 1 : 0));
            }
        }


    }
}
