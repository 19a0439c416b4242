/*
 * Supplies, through a lazily created shared instance, the single device descriptor that links the
 * OM_DAQ_USB model to the OMDaqDevice class.
 */
using System;
using System.Collections.Generic;
using Peldenor.Sensor;

namespace Peldenor.OMDaq2401
{
    public class OmDAQ2401MetaProvider : DeviceMetaProvider
    {
        private static DeviceMetaProvider _instance;

        public static DeviceMetaProvider Instance {
            //for singleton pattern
            get {
                // Is created on the first access and reused on every later one.
                if (_instance == null) {
                    _instance = new OmDAQ2401MetaProvider();
                }
                return _instance;
            }
        }

        public override List<DeviceDescripter> GetSupportedDeviceDescripters()
        {
            List<DeviceDescripter> _metas = new List<DeviceDescripter>();

            // Type and AssemblyName hold the full name and assembly of OMDaqDevice, so renaming or
            // moving that class must be mirrored here.
            DeviceDescripter _qx200 =
                new DeviceDescripter {
                    Model = "OM_DAQ_USB",
                    Family = "DAQ",
                    Type = "Peldenor.OMDaq2401.OMDaqDevice",
                    AssemblyName = "Peldenor.OMDaq2401",
                    OPCNodeType = "Peldenor.Infrastructure.Core.PeldenorOPC.SensingEndDeviceState",
                    OPCAssemblyName = "Peldenor.Infrastructure.Core",
                    CommType = "USB"
                };

            _metas.Add(_qx200);

            return _metas;
        }
    }
}
