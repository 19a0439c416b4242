/*
 * Supplies the model name and a single device descriptor for the general pressure device through a
 * shared instance created on first use. The descriptor names the device type, the OPC node type
 * and USB communication.
 */
using System;
using System.Collections.Generic;

using Peldenor.Sensor;

namespace Peldenor.Pressue
{
    public class PressureMetaProvider : DeviceMetaProvider
    {
        private static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance
        {
            get
            {
                // The instance is created on first access and reused after that.
                if (_instance == null)
                {
                    _instance = new PressureMetaProvider();
                }

                return _instance;
            }
        }

        public override string GetDeviceModel()
        {
            return "General";
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            var list = new List<DeviceDescripter>();
            // Only one descriptor is returned, and its Model matches GetDeviceModel.
            var item = new DeviceDescripter
            {
                Family = "Pressure",
                Model = "General",
                Type = "Peldenor.Pressure.PressureDevice",
                AssemblyName = "Peldenor.Pressure",
                OPCNodeType = "Peldenor.Infrastructure.Core.PeldenorOPC.SensingEndDeviceState",
                OPCAssemblyName = "Peldenor.Infrastructure.Core",
                CommType = "USB"
            };
            list.Add(item);
            return list;
        }
    }
}
