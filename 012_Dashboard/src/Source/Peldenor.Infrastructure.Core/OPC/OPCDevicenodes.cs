/*
 * Builds OPC UA device nodes and copies device values into them. The factory chooses a node class
 * for the device, creates it by reflection under the given parent and fills its descriptive
 * properties. The extension method later sets node properties from measurements by matching
 * measurement type names to property names.
 */
using Peldenor.Infrastructure.Core.PeldenorOPC;
using Peldenor.LicensePack;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peldenor.Infrastructure.Core
{
    public class OPCDeviceNodeFactory
    {
        // create root opc device node
        // note: need add new family field match device type here
        public static PeldenorOPCDeviceState CreateOPCNode(SystemContext context, NodeState parent, IDevice device)
        {
            string assemblyClass = string.Empty;
            string assemblyName = string.Empty;

            // Passive devices always use the wireless end-device node class. Other devices get
            // their class and assembly from the registration entry that matches their Family and
            // Model attributes. A pair with no entry throws NotSupportedException.
            if (device is PassiveDevice)
            {
                assemblyClass = "Peldenor.Infrastructure.Core.PeldenorOPC.WirelessSensingEndDeviceState";
                assemblyName = "Peldenor.Infrastructure.Core";
            }
            else
            {
                var descripter = DeviceRegistrationHelper.Instance.Find(device.Meta.DescriptiveAttr["Family"], device.Meta.DescriptiveAttr["Model"]);
                if (descripter == null)
                {
                    throw new NotSupportedException("This device is not support. Please check the family field of the setting and try again.");
                }

                assemblyClass = descripter.OPCNodeType;
                assemblyName = descripter.OPCAssemblyName;
            }

           
            // Class and assembly are joined into an assembly-qualified name such as
            // "Ns.Class,Assembly". The parent node is passed to the constructor.
            PeldenorOPCDeviceState node = Activator.CreateInstance(Type.GetType(
                string.Format("{0},{1}", assemblyClass, assemblyName)), new object[] { parent }) as PeldenorOPCDeviceState;

            SetReadOnceOnlyMeta(ref node, device);

            return node;
        }

        /// <summary>
        /// Model and Family are read by indexer, so they must be present. A missing one throws
        /// inside the try, is logged as a warning, and leaves the later properties unset. Firmware
        /// and Hardware are set only when those attributes exist.
        /// </summary>
        public static void SetReadOnceOnlyMeta(ref PeldenorOPCDeviceState node, IDevice device)
        {
            try
            {
                node.Model = new PropertyState<string>(node);
                node.Model.Value = device.Meta.DescriptiveAttr["Model"];

                node.Family = new PropertyState<string>(node);
                node.Family.Value = device.Meta.DescriptiveAttr["Family"];

                if (device.Meta.DescriptiveAttr.ContainsKey("Firmware"))
                {
                    node.Firmware = new PropertyState<string>(node);
                    node.Firmware.Value = device.Meta.DescriptiveAttr["Firmware"];
                }
                if (device.Meta.DescriptiveAttr.ContainsKey("Hardware"))
                {
                    node.Hardware = new PropertyState<string>(node);
                    node.Hardware.Value = device.Meta.DescriptiveAttr["Hardware"];
                }
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Warn(ex.Message);
            }
        }
    }

    public static class PeldenorOPCStateExt
    {
        /// <summary>
        /// Each measurement type key is looked up as a public property name on the node's runtime
        /// type. Keys with no matching PropertyState are skipped, and only the first value in each
        /// list is stored.
        /// </summary>
        public static void UpdatePropertyValues(this PeldenorOPCDeviceState state, Dictionary<string, List<MeasuredValue>> measurements)
        {
            foreach (var type in measurements.Keys)
            {
                var p = state.GetType().GetProperty(type);
                if (p != null)
                {
                    PropertyState node = p.GetValue(state) as PropertyState;
                    if (node != null) { node.Value = measurements[type].FirstOrDefault().Value; }
                }
            }
        }
    }
}
