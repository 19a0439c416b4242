// Types of the Smart Sensor plug-in: option fields of the sensor and output descriptors, control choices and the like.
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// One option field of a sensor or output descriptor (SmartSensorUtil): its name, the choices and the bits it takes.
    /// </summary>
    public class OptionDef
    {
        public string Name { get; set; }

        public String_Escape_Codes EscapeCode { get; set; }

        public List<NameString> Options { get; set; } = new List<NameString>();

        public int SelectedIndex { get; set; }

        public int FiledWidth { get; set; }

        public int FieldShift { get; set; }

        public int FieldMask { get; set; }

        public string SelectedOption
        {
            get { return SelectedIndex >= 0 && SelectedIndex < Options.Count ? Options[SelectedIndex].Name : string.Empty; }
        }
    }

    /// <summary>
    /// A choice of an option field and the value it stands for.
    /// </summary>
    public class NameString
    {
        public string Name { get; set; }

        public int NameIndex { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public enum DeviceControlMethod
    {
        Equal,
        NotEquaL
    }

    /// <summary>
    /// What an ON/OFF control does with its output when the input passes the set point.
    /// </summary>
    public enum DeviceControlAction
    {
        None,
        On
    }

    public static class CollectionObjects
    {
        public static ObservableObjects OnOFFOutputValues()
        {
            return new ObservableObjects
            {
                new ObjectCodeName { Code = "0", Name = "OFF" },
                new ObjectCodeName { Code = "1", Name = "ON" }
            };
        }
    }

    public static class BitFieldUInt32
    {
        public const uint Bit0 = 1u << 0;
        public const uint Bit1 = 1u << 1;
    }

    public static class BitFieldUInt16
    {
        public const ushort Bit9 = 1 << 9;
    }

    /// <summary>
    /// The characters of a SecureString as bytes (UTF-8), cleared when disposed.
    /// </summary>
    public sealed class SecureStringWrapper : IDisposable
    {
        private readonly SecureString _secureString;
        private byte[] _bytes;

        public SecureStringWrapper(SecureString secureString)
        {
            _secureString = secureString;
        }

        public byte[] ToByteArray()
        {
            if (_bytes != null)
                return _bytes;
            if (_secureString == null)
                return _bytes = new byte[0];

            IntPtr ptr = Marshal.SecureStringToBSTR(_secureString);
            try
            {
                _bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringBSTR(ptr));
            }
            finally
            {
                Marshal.ZeroFreeBSTR(ptr);
            }
            return _bytes;
        }

        public void Dispose()
        {
            if (_bytes != null)
                Array.Clear(_bytes, 0, _bytes.Length);
        }
    }

    /// <summary>
    /// The kind of a program function (its display name).
    /// </summary>
    public class SmartSensorFunctionTypes
    {
        public SmartSensorFunctionTypes(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// One calibration a sensor offers, shown as a radio button of the calibration window.
    /// </summary>
    public class SmartSensorCalibration : ViewModel
    {
        private bool _selected;
        private bool _enabled = true;

        public CalibrationType Code { get; set; }

        public string Name { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set { SetProperty(ref _selected, value); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { SetProperty(ref _enabled, value); }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
