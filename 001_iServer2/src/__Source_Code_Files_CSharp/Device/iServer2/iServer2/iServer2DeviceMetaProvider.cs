/*
 * Defines the iServer2 Modbus register map and the meta provider shared by every iServer2Device.
 * Per-channel registers sit in fixed-stride blocks that iServer2Device walks from each
 * first-channel entry. The provider is a lazily created singleton that supplies device descriptors
 * from a JSON file, the model name, one protocol id and default TCP parameters.
 */
using System.Collections.Generic;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.Utils;

namespace Peldenor.iServer2
{
    /// <summary>
    /// Channel entries follow fixed strides: names 8 apart, measurements 1 apart and units 2 apart.
    /// The device code adds these strides to the CH1 or TC01 entries rather than naming each
    /// channel.
    /// </summary>
    public enum iServer2SystemRegisters
    {
        MODEL = 100,
        FW_VERSION = 114,
        HW_VERSION = 116,
        DEVICE_ID = 118,
        DEVICE_NAME = 120,
        MAN_DATE = 134,
        CALIBARATION_DATE = 136,

        TCProbeName = 584,
        TC_SensorCount = 434,

        TC01_Name = 464,
        TC01_Measurement = 437,
        TC01_Unit = 560,

        TC02_Name = 472,
        TC02_Measurement = 438,
        TC02_Unit = 562,

        SmartProbe1Name = 592,
        SmartProbe2Name = 600,

        SP1_SensorCount = 435,
        SP2_SensorCount = 436,

        Probe1_CH1_Name = 496,
        Probe1_CH1_Measurement = 441,
        Probe1_CH1_Unit = 568,

        Probe1_CH2_Name = 504,
        Probe1_CH2_Measurement = 442,
        Probe1_CH2_Unit = 570,

        Probe1_CH3_Name = 512,
        Probe1_CH3_Measurement = 443,
        Probe1_CH3_Unit = 572,

        Probe1_CH4_Name = 520,
        Probe1_CH4_Measurement = 444,
        Probe1_CH4_Unit = 574,

        Probe2_CH1_Name = 528,
        Probe2_CH1_Measurement = 445,
        Probe2_CH1_Unit = 576,

        Probe2_CH2_Name = 536,
        Probe2_CH2_Measurement = 446,
        Probe2_CH2_Unit = 578,

        Probe2_CH3_Name = 544,
        Probe2_CH3_Measurement = 447,
        Probe2_CH3_Unit = 580,

        Probe2_CH4_Name = 552,
        Probe2_CH4_Measurement = 448,
        Probe2_CH4_Unit = 582
    }

    internal enum iServer2ProbeType
    {
        TC,
        SP,
        Legacy
    }

    public class iServer2DeviceMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        /// <summary>
        /// Created on first access and then reused; iServer2Device uses it both as its MetaProvider
        /// and for its register list.
        /// </summary>
        public static DeviceMetaProvider Instance
        {
            get
            {
                if (_instance != null) return _instance;

                DeviceMetaProvider provider = new iServer2DeviceMetaProvider();
                _instance = provider;

                return provider;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            // Sets RegisterFileName before loading, so the base sees the file name once
            // descriptors have been requested.
            RegisterFileName = "iServer2.json";
            return JsonUtil.LoadFromJsonFile<List<DeviceDescripter>>(RegisterFileName);
        }

        public override IList<int> GetSupportedProtocols()
        {
            return new List<int> { 2 };
        }

        public override string GetDeviceModel()
        {
            return "iServer2";
        }

        /// <summary>
        /// Offers only TCP. Port 502 is the standard Modbus TCP port, and EndPointAddress 1 is the
        /// default unit address.
        /// </summary>
        public override Dictionary<ConnectionType, CommParams> GetSupportedInterfaces()
        {
            var modes = new Dictionary<ConnectionType, CommParams>();

            modes.Add(ConnectionType.TCP, new TCPCommParams
            {
                DeviceAddress = "192.168.1.200",
                CommandTimeout = 3000,
                EndPointAddress = 1,
                TransactionTimeout = 500,
                Port = 502
            });

            return modes;
        }
    }
}
