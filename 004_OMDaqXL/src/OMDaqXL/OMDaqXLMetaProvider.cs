/*
 * Tells the sensor framework which device models this assembly supports. A lazily created shared
 * instance returns one descriptor. It names OMDaqXLDevice by type and assembly so the framework
 * can construct it, and gives the model, TCP transport and default port.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor;

namespace Peldenor.OMDaqXL
{
    public class OMDAQ_XLMetaProvider : DeviceMetaProvider
    {
        static DeviceMetaProvider _instance;

        /// <summary>
        /// The instance is created on first access and reused afterwards.
        /// </summary>
        public static DeviceMetaProvider Instance
        {
            get
            {
                if(_instance==null)
                {
                    _instance = new OMDAQ_XLMetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            var list = new List<DeviceDescripter>();
            // Type and AssemblyName must match the device class's full name and assembly, or the
            // device cannot be found. The port is stored as a string.
            var d = new DeviceDescripter
            {
                Model = "om_daq_xl",
                Family = "daq",
                Type = "Peldenor.OMDaqXL.OMDaqXLDevice",
                AssemblyName = "Peldenor.OMDaqXL",
                OPCNodeType = "Peldenor.Infrastructure.Core.PeldenorOPC.SensingEndDeviceState",
                OPCAssemblyName = "Peldenor.Infrastructure.Core",
                CommType = "TCP",
                DefaultTCPPort="502"
            };
            list.Add(d);
            return list;
        }
    }
}
