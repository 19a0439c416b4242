/*
 * Describes a data-acquisition device reached over Modbus TCP. The base class calls the overridden
 * hooks: they install a Modbus TCP encoder and frame assembler on the communication proxy, both
 * set to the configured model, and build the default poll list of 16 analog and 4 digital float
 * channels. Register addresses come from the OMDaqXLRegisters enum. The constructor fills in a
 * default timeout and an empty request list when settings lack them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.OMDaqXL
{
    public class OMDaqXLDevice : SensingDevice
    {
        Dictionary<string, MeasurementMeta> _measurementMetas = new Dictionary<string, MeasurementMeta>
        {
            
        };


        public OMDaqXLDevice() { }
        

        /// <summary>
        /// Maps integer unit codes to measurement units. Several codes share a unit (19, 21 and 149
        /// all give psi), and some map to UNKNOWN.
        /// </summary>
        public static Dictionary<int, MeasurementUnits> UnitsTable = new Dictionary<int, MeasurementUnits>()
        {
            {1, MeasurementUnits.V},
            {4, MeasurementUnits.mV},
            {5, MeasurementUnits.UNKNOWN },
            {8, MeasurementUnits.mmHg},
            {9, MeasurementUnits.mbar},
            {10, MeasurementUnits.UNKNOWN},
            {12, MeasurementUnits.UNKNOWN },
            {13, MeasurementUnits.bar },
            {15, MeasurementUnits.Pa },
            {16, MeasurementUnits.kPa },
            {19, MeasurementUnits.psi },
            {21, MeasurementUnits.psi },
            {49, MeasurementUnits.UNKNOWN },
            {149, MeasurementUnits.psi },
            {146, MeasurementUnits.Pa },
        };


        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>
        {
        };
        
        /// <summary>
        /// Does nothing when no proxy is attached. SetModel is called on the proxy's Encoder, so
        /// the encoder must be installed first.
        /// </summary>
        public override void SetCommandEncoder()
        {
            if (_commProxy == null)
                return;
            _commProxy.SetEncoder(new ModbusTCPIPEncoder());

            _commProxy.Encoder.SetModel(Settings.Model);
        }
        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
                return;

            _commProxy.SetAssembler(new ModbusTCPFrameAssembler { Model = Settings.Model });
        }

        /// <summary>
        /// Register addresses step by 2 because each System.Single value takes two 16-bit Modbus
        /// registers.
        /// </summary>
        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            var list = new List<RegisterDescripter>
            {
            };

            for (int i = 0; i < 16; i++)
            {
                // For example, i = 0 gives "Channel01" at register 530, and i = 15 gives
                // "Channel16" at 560, matching Chanel16Reading.
                list.Add(
                    new RegisterDescripter
                    {
                        Name = "Channel" + (i + 1).ToString("00"),
                        Type = "System.Single",
                        Register = (int)OMDaqXLRegisters.Chanel1Reading + 2 * i,
                        AllowUnitChange = true,
                        ValueType = "float",
                        Enabled = true,
                    }
                    );
            }

            for (int i = 0; i < 4; i++)
            {
                // i runs 0 to 3, giving "DChannel01" at 562 through "DChannel04" at 568. This
                // matches DigitalChannel1 to DigitalChannel4.
                list.Add(
                    new RegisterDescripter
                    {
                        Name = "DChannel" + (i + 1).ToString("00"),
                        Type = "System.Single",
                        Register = (int)OMDaqXLRegisters.DigitalChannel1 + 2 * i,
                        AllowUnitChange = true,
                        ValueType = "float",
                        Enabled = true,
                    }
                    );
            }
            return list;
        }

        public OMDaqXLDevice(
            DeviceSettings settings, 
            CommunicationProxy proxy = null, 
            DeviceDescripter meta = null) : base(settings, proxy, meta)
        {
            // A zero timeout is treated as unset and replaced with 100.
            if(Settings.CommParams.TransactionTimeout==0)
            {
                Settings.CommParams.TransactionTimeout = 100;
            }

            // Later code can add to the request list without a null check.
            if(Settings.DevicePullDefs.RegisterRequestList==null)
            {
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
            }
        }
    }

    /// <summary>
    /// Modbus register addresses. Entries spaced two apart hold two-register values, and the
    /// channel reading addresses are used as bases by GetAvailablePullTable.
    /// </summary>
    public enum OMDaqXLRegisters
    {

        ModelNumber=500,
        BatteryPercentage=501,
        AC_DC_Status=502,

        Chanel1Reading=530,
        Chanel2Reading=532,
        Chanel3Reading=534,
        Chanel4Reading=536,
        Chanel5Reading=538,
        Chanel6Reading=540,
        Chanel7Reading=542,
        Chanel8Reading=544,
        Chanel9Reading=546,
        Chanel10Reading=548,
        Chanel11Reading=550,
        Chanel12Reading=552,
        Chanel13Reading=554,
        Chanel14Reading=556,
        Chanel15Reading=558,
        Chanel16Reading=560,

        DigitalChannel1=562,
        DigitalChannel2=564,
        DigitalChannel3=566,
        DigitalChannel4=568,

        CurrentChannel=580  ,
        ChannelType=581     ,
        ChannelUnits=582    ,
        MAFSamples=583      ,
        InputRangeHigh=584  ,
        InputRangeLow=586   ,
        DisplayRangeHigh=588,
        DisplayRangeLow=590 ,
        KFactor=592         ,
        ChannelOffset=594   ,
        DeleteChannel=596    ,

        LogDataFormat = 630, 
        LogFileSaveLocation = 631,
        SampleRate =632, 
        LogRate =633, 
        LogMode=634, 
        Excitation24V= 635,
    }
}
