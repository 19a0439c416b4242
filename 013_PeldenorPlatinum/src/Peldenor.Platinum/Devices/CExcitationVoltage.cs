/*
 * Wraps a single UInt16, defaulting to zero, behind a property that stores whatever is assigned.
 */
namespace Peldenor.Platinum
{
    using System;

    public class CExcitationVoltage
    {
        private UInt16 _excitation_voltage;

        public UInt16 EXCITATION_VOLTAGE
        {
            get { return _excitation_voltage; }
            set { _excitation_voltage = value; }
        }
    }

}
