using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// PID control action (register base+1 of a PID block).
    /// </summary>
    public enum DeviceControlAction
    {
        Reverse = 0,
        Direct = 1,
        RevDirect = 2
    }

    /// <summary>
    /// One choice of the calibration window (None, 1 point, 2 point, ICE point).
    /// </summary>
    public class CalibrationOption : ObjectBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public ObjectCodeName CalibrationCodeName { get; set; }
    }

    /// <summary>
    /// A calibration temperature entered in the calibration window, kept within Min..Max.
    /// </summary>
    public class Parameter : ViewModel
    {
        private float _formattedValue;

        public string Name { get; set; }

        public float Min { get; set; }

        public float Max { get; set; }

        public float Step { get; set; }

        public float FormattedValue
        {
            get { return _formattedValue; }
            set { SetProperty(ref _formattedValue, System.Math.Max(Min, System.Math.Min(Max, value))); }
        }

        /// <summary>
        /// Tells the bindings the value was read again.
        /// </summary>
        public void SetParameterDirty()
        {
            OnPropertyChanged(nameof(FormattedValue));
        }
    }
}

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Low 12 bits of an output's hardware type register (1024+32·i), as OutputTypes numbers them.
    /// </summary>
    public enum MB_Output_State
    {
        OUTPUT_NONE = 0x00,
        OUTPUT_RELAY_1 = 0x01,
        OUTPUT_ON_OFF = 0x02,
        OUTPUT_RELAY_2 = 0x04,
        OUTPUT_DCPULSE = 0x08,
        OUTPUT_ANALOG = 0x10
    }

    /// <summary>
    /// The isolated (extension board) output types of the same register.
    /// </summary>
    public enum MB_Output_HW_EXTENTION_TYPE
    {
        OUTPUT_HW_EXTENTION_ANALOG = 0x20,
        OUTPUT_HW_EXTENTION_DCPULSE = 0x40
    }

    /// <summary>
    /// What an alarm trips on (the alarm type register, base+1: above, below, hi-low), for the alarm lamp colour.
    /// </summary>
    public enum MB_Alarm_Indication
    {
        MB_ALM_HIGH_TRIP = 1,
        MB_ALM_LOW_TRIP = 2,
        MB_ALM_HIGH_LOW_TRIP = 3
    }

    /// <summary>
    /// Bits of CONFIG_SET (4104) beyond the display/power/brand/package/model fields.
    /// </summary>
    public enum ConfigurationSet : uint
    {
        Annunciator = 0x04000000
    }

    /// <summary>
    /// Reads a value of a board on the output I2C bus through the bridge registers: the request (device, register,
    /// length) is written to I2C_INTERFACE, the answer read from I2C_DATA (a 32-bit word, given as the asked float or
    /// signed type; other types get the word).
    /// </summary>
    public class I2CModbus
    {
        public Peldenor.Sensor.CommunicationProxy Proxy { get; set; }

        /// <summary>
        /// 0 when read; otherwise the proxy's error.
        /// </summary>
        public int Read(int device, int register, int length, Peldenor.Sensor.SmartSensor.I2C_Datatypes type, ref object value)
        {
            int ret = Proxy.Write<PlatinumRegisters, uint>(PlatinumRegisters.I2C_INTERFACE, (uint)((device << 16) | (register << 8) | length));
            if (ret != 0)
                return ret;

            uint data;
            ret = Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.I2C_DATA, out data);
            if (ret == 0)
                value = type == Peldenor.Sensor.SmartSensor.I2C_Datatypes.FLOATTYPE ? System.BitConverter.ToSingle(System.BitConverter.GetBytes(data), 0)
                    : type == Peldenor.Sensor.SmartSensor.I2C_Datatypes.S32TYPE ? (int)data : (object)data;
            return ret;
        }
    }
}
