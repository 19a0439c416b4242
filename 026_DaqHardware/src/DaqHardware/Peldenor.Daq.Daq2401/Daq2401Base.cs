/*
 * Shared base for the 2401 device classes: it fixes the reported device type, keeps the
 * thermocouple unit setting (Celsius until set), and holds the static lists of trigger types that
 * SetStartTrigger and SetStopTrigger check before accepting a trigger. Stop triggers add
 * post-trigger scan count and time span to the four start trigger types.
 */
using System;
using System.Collections.Generic;
using Peldenor.Daq.Triggers;

namespace Peldenor.Daq.Daq2401
{
	public abstract class Daq2401Base : Device
	{
        private ThermocoupleUnits _thermocoupleUnits = ThermocoupleUnits.C;

        static readonly List<Type> startTriggers;
        static readonly List<Type> stopTriggers;

        /// <summary>
        /// Runs once, before any instance or static member is used, so both lists are filled before
        /// the first trigger check.
        /// </summary>
        static Daq2401Base()
        {
            startTriggers = new List<Type>()
            {
                typeof(ManualTrigger),
                typeof(VoltageLevelTrigger),
                typeof(TemperatureLevelTrigger),
                typeof(DateTimeTrigger)
            };

            stopTriggers = new List<Type>()
            {
                typeof(ManualTrigger),
                typeof(PostTriggerScanCountTrigger),
                typeof(VoltageLevelTrigger),
                typeof(TemperatureLevelTrigger),
                typeof(DateTimeTrigger),
                typeof(TimeSpanTrigger)
            };
        }

		internal Daq2401Base()
		{
		}

        public override DeviceType DeviceType
        {
            get
            {
                return DeviceType.OMDAQUSB2401;
            }
        }

        /// <summary>
        /// Returns the shared list itself, not a copy, so a change made through it alters the
        /// supported set for every instance.
        /// </summary>
        internal static List<Type> SupportedStartTriggers
        {
            get { return startTriggers; }
        }

        internal static List<Type> SupportedStopTriggers
        {
            get { return stopTriggers; }
        }

        public override ThermocoupleUnits ThermocoupleUnits
        {
            get { return _thermocoupleUnits; }
            set { _thermocoupleUnits = value; }
        }
    }
}
