/*
 * Keeps a table of sixteen user parameter slots for a smart sensor. CreateUserParameterList builds
 * the table with NaN values, the UpdateUserParameters overloads copy parameters from alarm or
 * control function blocks into it, and UserParameterAvailableSize counts NaN slots to check for
 * free space. The IFunctionBlock overload picks the alarm or control overload by runtime type.
 * SensorAlarmStatus is a separate data holder built by a factory method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Sensor;

namespace Peldenor.Configuration.SmartSensor
{
    public static class SmartSensorFunctionHelper
    {
        internal const string MsgOverParameterLimit = "Device storage is exceeded.  No new control is allowed.  Please remove the unused controls if a new control is needed.";
        public static void UpdateUserParameters(IList<UserParameter> userParameters, AlarmFunctionBlock alarm)
        {
            var position = -1;

            // A null alarm gives a null switch value, which matches no case, so nothing is
            // changed.
            switch (alarm?._selectedAlarmType.Code)
            {
                case SmartSensorAlarmType.ALARM_LOW:
                    position = alarm.LowPos;
                    // Masking keeps the index within 0–15, the sixteen slots; for example, 0x12
                    // becomes 2. The same index is read from the alarm's ParameterList.
                    position &= 0xF;
                    userParameters[position] = alarm.ParameterList[position];
                    break;
                case SmartSensorAlarmType.ALARM_HIGH:
                    position = alarm.HighPos;
                    position &= 0xF;
                    userParameters[position] = alarm.ParameterList[position];
                    break;
                // High-low and band alarms both copy the low slot and then the high slot.
                case SmartSensorAlarmType.ALARM_HIGH_LOW:
                case SmartSensorAlarmType.ALARM_BAND:
                    position = alarm.LowPos;
                    position &= 0xF;
                    userParameters[position] = alarm.ParameterList[position];

                    position = alarm.HighPos;
                    position &= 0xF;
                    userParameters[position] = alarm.ParameterList[position];
                    break;

            }
        }

        public static void UpdateUserParameters(IList<UserParameter> userParameters, ControlFunctionBlock control)
        {
            // ObjectIndex is not masked here, so it must already be a valid index into
            // userParameters.
            foreach (var param in control.ParameterList)
            {
                // A slot whose current display name matches the "High" or "Low" prefix is kept, so
                // control blocks do not overwrite it.
                if (!userParameters[param.ObjectIndex].FoundDisplayNamePrefixMatched("High") &&
                    !userParameters[param.ObjectIndex].FoundDisplayNamePrefixMatched("Low"))
                {
                    userParameters[param.ObjectIndex] = param;
                }
            }
        }

        public static void UpdateUserParameters(IList<UserParameter> userParameters, IFunctionBlock control)
        {
            // Alarm blocks are checked first. A block that is neither alarm nor control leaves the
            // table unchanged.
            var alarm = control as AlarmFunctionBlock;
            if (alarm != null)
            {
                UpdateUserParameters(userParameters, alarm);
                return;
            }
            var ctrl = control as ControlFunctionBlock;
            if (ctrl != null)
                UpdateUserParameters(userParameters, ctrl);
        }
        public static IList<UserParameter> CreateUserParameterList()
        {
            IList<UserParameter> list = new List<UserParameter>();
            for (int i = 0; i < 16; i++)
            {
                // Each slot's ObjectIndex equals its position, and NaN marks the slot as free.
                list.Add(new UserParameter { Name = "P" + PeldenorIOUtils.ToParameterIndex(i), DisplayName = "P" + PeldenorIOUtils.ToParameterIndex(i), Value=float.NaN, ObjectIndex = i});
            }
            return list;
        }

        /// <summary>
        /// A null list yields a null count, and comparing null with size gives false.
        /// </summary>
        public static bool UserParameterAvailableSize(IList<UserParameter> userParameterList, int size) => userParameterList?.Where<UserParameter>(qq => qq.Value.Equals(float.NaN)).Select(ss => ss).ToList().Count >= size;
    }

    public class SensorAlarmStatus
    {
        public int SensorIndex { get; set; }
        public int Flag { get; set; }
        public bool AlarmActive { get; set; }
        public string AlarmType { get; set; }
        public bool Result { get; set; }

        public static SensorAlarmStatus Create(int index, int flag, bool active, string type, bool result)
        {
            return new SensorAlarmStatus {SensorIndex = index, Flag = flag, AlarmActive = active, AlarmType=type, Result=result };
        }
    }
}
