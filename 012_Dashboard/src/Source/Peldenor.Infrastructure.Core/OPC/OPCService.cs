/*
 * Exposes the devices of one device service through an OPC UA server whose node manager receives
 * that service's device events. SubscribeTo attaches the node manager's four handlers to a named
 * device service and replays the devices the service already holds. UnSubscribeTo and Dispose
 * detach them again. The only shared state is the one subscribed service held in _ds, so switching
 * to another service first drops the previous one. Start and Stop only log and record the service
 * state.
 */
using System;
using Opc.Ua;
using Peldenor.Infrastructure.Core.PeldenorOPC;
using Peldenor.Logger;
using Peldenor.Sensor;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// The OPC UA service (ServiceTypes.OPCService): a PeldenorUaServer whose node manager follows the devices of a device service.
    /// </summary>
    public class OPCService : PeldenorServiceBase, IDisposable
    {
        /// <summary>
        /// The device service whose events currently feed the node manager, or null when none is
        /// attached.
        /// </summary>
        private DeviceService _ds;

        public OPCService(string name) : base(name)
        {
            Server = new PeldenorUaServer(new ApplicationConfiguration());
        }

        public PeldenorUaServer Server { get; private set; }

        public override bool Start()
        {
            PeldenorLogger.Instance.Info("Start OPC UA Service");
            SetState(ServiceStates.STARTED);
            return true;
        }

        public override bool Stop()
        {
            SetState(ServiceStates.STOPPED);
            return true;
        }

        public override bool Reset()
        {
            return true;
        }

        public override void SubscribeTo(string serviceName)
        {
            DeviceService ds = PeldenorCoreService.Instance.GetDeviceService(serviceName);
            // An unknown name, or the service already attached, leaves the current subscription
            // unchanged.
            if (ds == null || ds == _ds)
            {
                return;
            }
            // Detaches the previous service first, so its events stop reaching the node manager.
            UnSubscribeTo(null);
            _ds = ds;
            var nodeManager = Server.NodeManager;
            ds.OnDeviceAdded += nodeManager.DeviceAddedHandler;
            ds.OnDeviceDeleted += nodeManager.DeviceDeletedHandler;
            ds.OnMeasurementsReceived += nodeManager.DeviceMeasurementHandler;
            ds.OnMetaDataUpdated += nodeManager.DeviceMetaHandler;
            // The handlers are attached before this loop, so devices added while the loop runs
            // still reach the node manager.
            foreach (var device in ds.Devices.Values)
            {
                // A device whose node cannot be created is logged and skipped, and the remaining
                // devices are still added.
                try
                {
                    nodeManager.DeviceAddedHandler(ds.UniqueName, device);
                }
                catch (Exception ex)
                {
                    PeldenorLogger.Instance.Error(string.Format("OPC UA node of device {0} not created: {1}", device.ID, ex.Message));
                }
            }
        }

        /// <summary>
        /// The argument is not used: this always detaches whichever service is currently held.
        /// </summary>
        public override void UnSubscribeTo(string serviceName)
        {
            if (_ds == null)
            {
                return;
            }
            var nodeManager = Server.NodeManager;
            _ds.OnDeviceAdded -= nodeManager.DeviceAddedHandler;
            _ds.OnDeviceDeleted -= nodeManager.DeviceDeletedHandler;
            _ds.OnMeasurementsReceived -= nodeManager.DeviceMeasurementHandler;
            _ds.OnMetaDataUpdated -= nodeManager.DeviceMetaHandler;
            _ds = null;
        }

        public override void Dispose()
        {
            UnSubscribeTo(null);
        }
    }
}
