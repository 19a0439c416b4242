/*
 * Describes a networked data-acquisition model through settings and device state only. The
 * constructor fills defaults and records the device address and connect time, and
 * GetAvailablePullTable lists sixteen analog and four digital channels with their register
 * addresses. UnitsTable maps integer unit codes to MeasurementUnits values, and Transtable starts
 * empty.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Sensor
{
    public class OMDaqXLDevice : SensingDevice
    {
        public static Dictionary<int, MeasurementUnits> UnitsTable = new Dictionary<int, MeasurementUnits>()
        {
            {1, MeasurementUnits.Celsius}, 
            {4, MeasurementUnits.Fahrenheit},
            {5, MeasurementUnits.Kelvin},
            {8, MeasurementUnits.Volt},
            {9, MeasurementUnits.Millivolt},
            {10, MeasurementUnits.Microvolt},
            {12, MeasurementUnits.Ampere},
            {13, MeasurementUnits.Milliampere},
            {15, MeasurementUnits.Ohm},
            {16, MeasurementUnits.Kohm},
            {19, MeasurementUnits.PSI},
            {21, MeasurementUnits.Bar},
            {49, MeasurementUnits.Percent},
            {149, MeasurementUnits.Miles},
            {146, MeasurementUnits.Liters}
        };

        public static Dictionary<int, RegisterDescripter> Transtable = new Dictionary<int, RegisterDescripter>();
        public OMDaqXLDevice()
            : base()
        {
            Meta.DescriptiveAttr["Family"] = "Daq";
            Meta.DescriptiveAttr["Model"] = "OM_DAQ_XL";
        }

        public OMDaqXLDevice(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            Meta.DescriptiveAttr["Family"] = "Daq";
            Meta.DescriptiveAttr["Model"] = "OM_DAQ_XL";
            // A zero timeout is treated as unset and replaced with 100.
            if (Settings.CommParams.TransactionTimeout == 0)
            {
                Settings.CommParams.TransactionTimeout = 100;
            }
            if (Settings.DevicePullDefs.RegisterRequestList == null)
                Settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>(); 

            _deviceStates = new DeviceStates();
            _deviceStates.IPAddress = settings.CommParams.DeviceAddress;
            // The round-trip "o" format gives an ISO 8601 UTC timestamp string.
            _deviceStates.ConnectedTime = DateTime.UtcNow.ToString("o");
        }

        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            List<RegisterDescripter> descs = new List<RegisterDescripter>();

            //for analog channels
            for (int i = 0; i < 16; i++)
            {
                // Analog channels are named one-based, Channel01 to Channel16, with registers two
                // apart: i = 0 gives 530 and i = 15 gives 560.
                descs.Add(new RegisterDescripter()
                {
                    Name = "Channel" + (i+1).ToString("00"),
                    Type = typeof(Single).ToString(),
                    Register = 530 + 2 * i,
                    AllowUnitChange = true
                });
                }
            //for digital channels
            for (int i = 0; i < 4; i++)
            {
                // The digital block continues the same stride right after the analog one, from
                // DChannel01 at 562 to DChannel04 at 568.
                descs.Add(new RegisterDescripter()
                {
                    Name = "DChannel" + (i + 1).ToString("00"),
                    Type = typeof(Single).ToString(),
                    Register = 562 + 2 * i,
                    AllowUnitChange = true
                });
            }
            // A fresh list is built on each call, so a caller's changes to it do not affect later
            // calls.
            return descs;
        }

    }
}
