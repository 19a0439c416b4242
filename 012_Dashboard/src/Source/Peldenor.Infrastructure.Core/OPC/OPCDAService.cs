/*
 * Publishes measurements and metadata from device services as items of an OPC DA server, and sends
 * client writes back to devices. Start passes the server identities to the OPC server library,
 * registers and starts the server, then creates the item manager and attaches its write and
 * acknowledge callbacks. Stop stops the server and removes its registration. SubscribeTo attaches
 * handlers to a named device service. Those handlers create an item the first time its ID is seen,
 * update its value and quality, and remove a deleted device's value items. Each handler returns
 * early while the shared manager field is still null, so events raised before Start creates it are
 * dropped.
 */
using Peldenor.LicensePack;
using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Generic;
using ufOpcSvrCustCoreNet;
using ufOpcSvrCustShared;

namespace Peldenor.Infrastructure.Core
{
    public class OPCDAService : PeldenorServiceBase, IDisposable
    {
        /// <summary>
        /// OPC server
        /// </summary>
        private IufOPCSvrCustMgr _opcDASrvMgr;

        public OPCDAService(string name) : base(name)
        {
        }

        /// <summary>
        /// Passes CLSIDs, descriptions and ProgIDs for the UA, HDA, DA and AE servers, plus startup
        /// options, to the OPC server library. Start calls this before RegisterServer and
        /// StartServer.
        /// </summary>
        public static void InitOPCDAServer()
        {
            Guid guidHDA = new Guid("143CFEA7-2E94-4153-DBC7-DAF09316AE4A"),
            guidDA = new Guid("F98B6895-CD66-45AC-D663-BDD914B05DAD"),
            guidPeldenorUA = new Guid("FB32F703-A8A4-48C7-D3DD-8CDC4FAA6AB6");

            ufOpcSvrCustCore.InitServer(guidPeldenorUA,			// Peldenor UA server CLSID
                "PeldenorEnterpriseGateway HDA OPC server",		// Peldenor HDA server Description
                "PeldenorEnterpriseGateway.HDAOPCServer",			// Peldenor HDA ProgID
                "PeldenorEnterpriseGateway.HDAOPCServer.1",			// Peldenor HDA version independent ProgID
                guidHDA,								// Peldenor HDA server CLSID
                "PeldenorEnterpriseGateway DA OPC server",		// Peldenor DA server Description
                "PeldenorEnterpriseGateway.DAOPCServer",			// Peldenor DA ProgID
                "PeldenorEnterpriseGateway.DAOPCServer.1",			// Peldenor DA version independent ProgID
                guidDA,								// Peldenor DA server CLSID
                "PeldenorEnterpriseGateway AE OPC server",		// Peldenor AE server Description
                "PeldenorEnterpriseGateway.AEOPCServer",			// Peldenor AE ProgID
                "PeldenorEnterpriseGateway.AEOPCServer.1",			// Peldenor AE version independent ProgID
                "PeldenorEnterpriseGateway",						// computer name
                true,                // isLocalServer
                0,                    // bootStrap
                0,                    // mfcTrace
                0,                    // mfcTraceFilePath ( 0 Means we don't want a file)
                0,                    // autoConnect 
                0,                    // showTraceDialog
                0,
                "Peldenor Enterprise Gateway OPC UA",                    // Name of the Supported OPC UA Server Class CLSID
                null);                // licensing
        }

        public override bool Reset()
        {
            return true;
        }

        /// <summary>
        /// Also runs through IDisposable.Dispose, so disposing the service stops and unregisters
        /// the server.
        /// </summary>
        public override bool Stop()
        {
            ufOpcSvrCustCore.StopServer();
            ufOpcSvrCustCore.UnregisterServer();
            return true;
        }

        /// <summary>
        /// An unknown service name does nothing. Devices that already exist go through the add
        /// handler before the events are attached, so they are treated the same as devices added
        /// later.
        /// </summary>
        public override void SubscribeTo(string serviceName)
        {
            DeviceService ds = PeldenorCoreService.Instance.GetDeviceService(serviceName);

            if (ds != null)
            {
                foreach (var device in ds.Devices.Values)
                {
                    ds_OnDeviceAdded(ds.UniqueName, device);
                }

                ds.OnDeviceAdded += new EventHandler<IDevice>(ds_OnDeviceAdded);
                ds.OnDeviceDeleted += new EventHandler<IDevice>(ds_OnDeviceDeleted);
                ds.OnMeasurementsReceived += new MeasurementHandler(ds_OnMeasurementsReceived);
                ds.OnMetaDataUpdated += new MetaDataHandler(ds_OnMetaDataUpdated);
            }
        }

        /// <summary>
        /// Publishes each metadata entry as a string item. When the Professional license edition
        /// does not validate, the whole update is ignored.
        /// </summary>
        void ds_OnMetaDataUpdated(IDevice device, Dictionary<string, Dictionary<string, string>> deviceMetas)
        {
            if (_opcDASrvMgr == null)
            {
                return;
            }

            if (!PeldenorCoreService.Instance.ValidateLicense(PeldenorLicense.ENUM_LicenseEdition.Professional))
            {
                return;
            }

            foreach (var type in deviceMetas.Keys)
            {
                foreach (var key in deviceMetas[type].Keys)
                {
                    string itemID;

                    // Example: with node ID "a.b" and type "Info" holding keys "x" and "y", the
                    // IDs are "a_b.Info.x" and "a_b.Info.y". A type with one key gives just
                    // "a_b.Info". Dots in the node ID become underscores, so inside an item ID a
                    // dot only separates its parts.
                    if (deviceMetas[type].Count > 1)
                    {
                        itemID = string.Format("{0}.{1}.{2}", OPCUtils.GetDeviceNodeID(device).Replace('.', '_'), type, key);
                    }
                    else
                    {
                        itemID = string.Format("{0}.{1}", OPCUtils.GetDeviceNodeID(device).Replace('.', '_'), type);
                    }

                    OpcItem item = null;

                    try
                    {
                        // A lookup that throws counts as not found, so the item is created below.
                        item = _opcDASrvMgr.GetItem(itemID);
                    }
                    catch(Exception)
                    {
                    }

                    if (item == null)
                    {
                        item = new OpcItem
                        {
                            itemId = itemID,
                            quality = QualityEnum.OPC_QUALITY_GOOD                       
                        };
                        // String items (VT_BSTR) are added with good quality.
                        _opcDASrvMgr.AddItem(itemID, System.Runtime.InteropServices.VarEnum.VT_BSTR, item, QualityEnum.OPC_QUALITY_GOOD, true, false, 100, false);                        
                    }

                    item.value = deviceMetas[type][key].ToString();
                    item.time = DateTime.Now;
                    // An update failure is logged, and the loop goes on with the next key.
                    try
                    {
                        _opcDASrvMgr.UpdateItem(itemID, item.value, QualityEnum.OPC_QUALITY_GOOD);
                    }
                    catch(Exception ex)
                    {
                        PeldenorLogger.Instance.Error(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Publishes each measured value as a double item in the user's selected display unit. It
        /// needs the Professional edition, like the metadata handler.
        /// </summary>
        void ds_OnMeasurementsReceived(IDevice device, Dictionary<string, List<MeasuredValue>> measurements)
        {
            if (_opcDASrvMgr == null)
            {
                return;
            }

            if (!PeldenorCoreService.Instance.ValidateLicense(PeldenorLicense.ENUM_LicenseEdition.Professional))
            {
                return;
            }

            foreach (var type in measurements.Keys)
            {
                for (int i = 0; i < measurements[type].Count; i++)
                {
                    string itemID;

                    // Same naming as for metadata, but the suffix is the list index. Two values of
                    // type "Temp" give "a_b.Temp.0" and "a_b.Temp.1", and one value gives
                    // "a_b.Temp". The delete handler rebuilds these IDs the same way, so both must
                    // stay in step.
                    if (measurements[type].Count > 1)
                    {
                        itemID = string.Format("{0}.{1}.{2}", OPCUtils.GetDeviceNodeID(device).Replace('.', '_'), type, i);
                    }
                    else
                    {
                        itemID = string.Format("{0}.{1}", OPCUtils.GetDeviceNodeID(device).Replace('.', '_'), type);
                    }

                    OpcItem item = null;

                    try
                    {
                        item = _opcDASrvMgr.GetItem(itemID);
                    }
                    catch (Exception)
                    {
                    }

                    // An invalid reading is published with device-failure quality instead of good
                    // quality.
                    QualityEnum quality = measurements[type][i].IsValid ? QualityEnum.OPC_QUALITY_GOOD : QualityEnum.OPC_QUALITY_DEVICE_FAILURE;

                    if (item == null)
                    {
                        item = new OpcItem
                        {
                            itemId = itemID,
                            quality = quality
                        };
                        // The item is created before the NaN check, so a first reading of NaN
                        // still creates the item but sets no value.
                        _opcDASrvMgr.AddItem(itemID, System.Runtime.InteropServices.VarEnum.VT_R8, item, quality, true, true, 100, false);
                    }

                    // A NaN value leaves the item's last value and timestamp unchanged.
                    if (!float.IsNaN(measurements[type][i].Value))
                    {
                        // Finds the measurement category from the reading's unit and standard
                        // type. An empty result means no category is known.
                        string meastype = MeasurementUtil.Instance.FindMeasurementTypeByUnit(measurements[type][i].Meta.Units,
                                 MeasurementUtil.Instance.GetStandardMeasurementType(measurements[type][i].Meta.Type));

                        // toUnit is the unit chosen for the category in global settings. With no
                        // category it is the reading's own unit, so the raw value is published.
                        var toUnit = string.IsNullOrEmpty(meastype) ? measurements[type][i].Meta.Units :
                            PeldenorSFGlobalSettings.Instance.UnitSelections[meastype];

                        int digits = PeldenorSFGlobalSettings.Instance.DisplaySettings.Digits;

                        // With the same unit, the raw float is widened to double. With a different
                        // unit and a known category, the value is converted, with the configured
                        // display digit count passed along.
                        if (toUnit == measurements[type][i].Meta.Units)
                        {
                            item.value = (double)(measurements[type][i].Value);
                        }
                        else if (!string.IsNullOrEmpty(meastype))
                        {
                            item.value = MeasurementUtil.Instance.ConvertToSpecified(measurements[type][i].Value,
                                                         digits, meastype, toUnit, true);
                        }                        

                        // Timestamp is read as DateTime ticks.
                        item.time = new DateTime(measurements[type][i].Timestamp);

                        _opcDASrvMgr.UpdateItem(itemID, item.value, quality);
                    }

                    // Wireless-family devices get an extra integer item that holds the sequence
                    // number. Its ID is the value's item ID plus ".sequence", for example
                    // "a_b.Temp.sequence".
                    if (device.Settings.Family == "Wireless")
                    {
                        itemID += ".sequence";

                        OpcItem seqItem = null;

                        try
                        {
                            seqItem = _opcDASrvMgr.GetItem(itemID);
                        }
                        catch (Exception)
                        {
                        }

                        if (seqItem == null)
                        {
                            seqItem = new OpcItem
                            {
                                itemId = itemID,
                                quality = QualityEnum.OPC_QUALITY_GOOD
                            };
                            _opcDASrvMgr.AddItem(itemID, System.Runtime.InteropServices.VarEnum.VT_INT, seqItem, QualityEnum.OPC_QUALITY_GOOD, true, false, 100, false);
                        }

                        // The sequence number follows the same NaN rule as the value.
                        if (!float.IsNaN(measurements[type][i].Value))
                        {

                            seqItem.value = measurements[type][i].SequenceNumber;
                            seqItem.time = new DateTime(measurements[type][i].Timestamp);

                            _opcDASrvMgr.UpdateItem(itemID, seqItem.value, QualityEnum.OPC_QUALITY_GOOD);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes a deleted device's value items, rebuilding their IDs from its last measurements.
        /// Only Device instances that have recorded measurements are handled. Each failed removal
        /// is logged and does not stop the loop.
        /// </summary>
        void ds_OnDeviceDeleted(object sender, IDevice e)
        {
            Device device = e as Device;

            if (_opcDASrvMgr == null)
            {
                return;
            }

            if (device == null || device.LastMeasurements == null)
            {
                return;
            }

            foreach (var type in device.LastMeasurements.Keys)
            {
                for (int i = 0; i < device.LastMeasurements[type].Count; i++)
                {
                    string itemID;

                    if (device.LastMeasurements[type].Count > 1)
                    {
                        itemID = string.Format("{0}.{1}.{2}", OPCUtils.GetDeviceNodeID(e).Replace('.', '_'), type, i);
                    }
                    else
                    {
                        itemID = string.Format("{0}.{1}", OPCUtils.GetDeviceNodeID(e).Replace('.', '_'), type);
                    }

                    try
                    {
                        _opcDASrvMgr.RemoveItem(itemID);
                    }
                    catch (Exception)
                    {
                        PeldenorLogger.Instance.Error("Failed to remove OPC item : " + itemID);
                    }
                }
            }
        }

        void ds_OnDeviceAdded(object sender, IDevice e)
        {
        }

        /// <summary>
        /// Write callback for OPC clients. The item ID is split into a device GUID, a device name
        /// and a parameter type. The device is then looked up in the device service returned for a
        /// null name, and the value is parsed from its string form as a float and written as that
        /// parameter. Any exception returns E_FAIL. When no device matches, nothing is written and
        /// S_OK is returned.
        /// </summary>
        private static int OnWriteRequest(string itemId, object value)
        {
            try
            {
                string deviceName = string.Empty, paramType = string.Empty;
                string deviceGUID = OPCUtils.GetDeviceIDFromItemID(itemId, out deviceName, out paramType);

                DeviceService ds = PeldenorCoreService.Instance.GetDeviceService(null);

                if (ds != null && ds.Devices.ContainsKey(deviceGUID))
                {
                    IDevice dev = ds.Devices[deviceGUID];
                    var cmdValue = float.Parse(value.ToString());

                    dev.WriteDeviceParams<float>(deviceName, paramType, cmdValue);
                }

            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error("OPC Write Error: " + ex.Message);
                return unchecked((int)0x80004005); // E_FAIL
            }

            return OpcResultCodes.S_OK;
        }

        private static void OnConditionAcked(string source, string conditionName, string acknowledgerId, string comment)
        {
        }

        /// <summary>
        /// The server is configured, registered and started first. Only after that is the item
        /// manager created and its callbacks attached. An exception is logged and returns false; if
        /// it happens before the manager exists, the field stays null and the handlers stay
        /// inactive.
        /// </summary>
        public override bool Start()
        {
            try
            {
                PeldenorLogger.Instance.Info("Start OPC DA Service");
                InitOPCDAServer();

                ufOpcSvrCustCore.RegisterServer();
                ufOpcSvrCustCore.StartServer();
                _opcDASrvMgr = new ufOpcSvrCustCore();
                _opcDASrvMgr.OnItemWrite += OnWriteRequest;
                _opcDASrvMgr.OnConditionAcked += OnConditionAcked;

                return true;
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Explicit interface implementation: disposing stops the server and removes its
        /// registration.
        /// </summary>
        void IDisposable.Dispose()
        {
            Stop();
        }
    }
}
