/*
 * Mirrors devices into an OPC UA address space. Add and delete events create or remove object
 * nodes under the devices folder, and measurement and metadata callbacks write values onto those
 * nodes or onto child nodes created on first sight. Every created node is kept under a dotted
 * string ID in a shared dictionary, which later callbacks use to find, reuse and prune nodes. Node
 * creation runs under one lock because it sets a shared prefix that New reads when giving child
 * nodes IDs. Coordinator devices get one child end-device node per key; other devices take values
 * on their own properties.
 */
using Opc.Ua;
using Opc.Ua.Server;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;


namespace Peldenor.Infrastructure.Core.PeldenorOPC
{
    public class PeldenorOPCNodeManager : NodeManagerBase, Core.IDeviceChangeListener
    {
        /// <summary>
        /// Index of the instance namespace; every node ID built in this class uses it.
        /// </summary>
        private ushort _namespaceIndex;

        /// <summary>
        /// Index of the type namespace URI in the server's namespace table.
        /// </summary>
        private ushort _typeNamespaceIndex;

        /// <summary>
        /// Counter behind the numeric IDs from New; it advances on every call, even when the prefix
        /// form is returned.
        /// </summary>
        private long _lastUsedID;

        /// <summary>
        /// Shared by the create methods and New; it is set to the name being created and not
        /// cleared afterwards, so it keeps the last created name.
        /// </summary>
        private string _nodeIDPrefix = string.Empty;

        /// <summary>
        /// Every created node by dotted ID, e.g. Dev1, Dev1.Temp, Dev1.Temp.0.Value; inserts use
        /// GetOrAdd, so on a duplicate key the first entry stays.
        /// </summary>
        private ConcurrentDictionary<string, BaseObjectState> _refNodesDictionary;

        /// <summary>
        /// Devices folder, looked up again for each added device.
        /// </summary>
        private NodeState _rootNode;

        /// <summary>
        /// Guards the prefix and node creation together.
        /// </summary>
        private object _syncObj;

        public PeldenorOPCNodeManager(IServerInternal server, ApplicationConfiguration configuration)
            : base(server)
        {
            // The first URI is the type namespace and the second the instance namespace; listing
            // both in NamespaceUris tells the base manager it owns them.
            List<string> namespaceUrlList = new List<string>();
            namespaceUrlList.Add(Namespaces.PeldenorOPC);
            namespaceUrlList.Add(Namespaces.PeldenorOPC + "/Instance");
            NamespaceUris = namespaceUrlList;

            // GetIndexOrAppend adds each URI to the server table if it is absent, so both indices
            // are valid from the first start.
            _typeNamespaceIndex = Server.NamespaceUris.GetIndexOrAppend(namespaceUrlList[0]);
            _namespaceIndex = Server.NamespaceUris.GetIndexOrAppend(namespaceUrlList[1]);
            _lastUsedID = 0;
            _refNodesDictionary = new ConcurrentDictionary<string, BaseObjectState>();
            _syncObj = new object();
        }

        /// <summary>
        /// Supplies IDs for child nodes when Create runs with assignNodeIds true. With a prefix
        /// set, a child with symbolic name Temperature under Dev1 gets Dev1.Temperature; with no
        /// prefix it gets the next counter value as a string, such as 1 or 2.
        /// </summary>
        public override NodeId New(ISystemContext context, NodeState node)
        {
            uint id = Utils.IncrementIdentifier(ref _lastUsedID);
            string strid = id.ToString();
            if (!string.IsNullOrEmpty(_nodeIDPrefix))
            {
                strid = string.Format("{0}.{1}", _nodeIDPrefix, node.SymbolicName);
            }
            return new NodeId(strid, _namespaceIndex);
        }

        /// <summary>
        /// Reads the predefined node set embedded as a binary resource in this assembly; the
        /// resource name must match the embedded manifest name exactly.
        /// </summary>
        protected override NodeStateCollection LoadPredefinedNodes(ISystemContext context)
        {
            NodeStateCollection predefinedNodes = new NodeStateCollection();
            predefinedNodes.LoadFromBinaryResource(context,
                "Peldenor.Infrastructure.Core.PeldenorOPC.Peldenor.Infrastructure.Core.PeldenorOPC.PredefinedNodes.uanodes",
                null, true);
            return predefinedNodes;
        }

        /// <summary>
        /// Builds the device object through the factory, which picks its node type from the device,
        /// and gives it the string ID deviceName in the instance namespace. The lock covers setting
        /// the prefix and calling Create, so children of two concurrent creations cannot take each
        /// other's prefix.
        /// </summary>
        private PeldenorOPCDeviceState CreateDeviceNode(NodeState parent, Peldenor.Sensor.IDevice device, string deviceName)
        {
            lock (_syncObj)
            {
                var node = OPCDeviceNodeFactory.CreateOPCNode(SystemContext, parent, device);
                _nodeIDPrefix = deviceName;
                node.Create(SystemContext,
                    new NodeId(deviceName, _namespaceIndex),
                    new QualifiedName(deviceName, _namespaceIndex),
                    null,
                    true);

                // Links parent and node both ways: a forward Organizes reference from the parent
                // and the matching inverse one from the node, so browsing works in either
                // direction.
                parent.AddReference(ReferenceTypes.Organizes, false, node.NodeId);
                node.AddReference(ReferenceTypes.Organizes, true, parent.NodeId);

                AddDeviceNode(SystemContext, node);

                // Registers the node under its name; if the name is already present, the older
                // entry is kept.
                _refNodesDictionary.GetOrAdd(deviceName, node);

                // Add Type to TypeTree
                BaseTypeState t = Find(node.NodeId) as BaseTypeState;
                // Only a node found as a type node is added to the type tree; an object node casts
                // to null here and skips it.
                if (t != null)
                {
                    AddTypesToTypeTree(t);
                }
                return node;
            }
        }

        /// <summary>
        /// Same steps as CreateDeviceNode, but the node is of type T, built by reflection with the
        /// parent as the only constructor argument; T needs such a constructor, and a T that is not
        /// a BaseObjectState leaves node null.
        /// </summary>
        private BaseObjectState CreateNode<T>(NodeState parent, Peldenor.Sensor.IDevice device, string nodeName)
        {
            lock (_syncObj)
            {
                var node = Activator.CreateInstance(typeof(T), new object[] { parent }) as BaseObjectState;
                _nodeIDPrefix = nodeName;
                node.Create(SystemContext,
                    new NodeId(nodeName, _namespaceIndex),
                    new QualifiedName(nodeName, _namespaceIndex),
                    null,
                    true);

                parent.AddReference(ReferenceTypes.Organizes, false, node.NodeId);
                node.AddReference(ReferenceTypes.Organizes, true, parent.NodeId);

                AddDeviceNode(SystemContext, node);

                _refNodesDictionary.GetOrAdd(nodeName, node);

                // Add Type to TypeTree
                BaseTypeState t = Find(node.NodeId) as BaseTypeState;
                if (t != null)
                {
                    AddTypesToTypeTree(t);
                }
                return node;
            }
        }

        /// <summary>
        /// Resolves the devices folder from its expanded ID through the server's namespace table,
        /// then adds the device node under it with the ID from OPCUtils.
        /// </summary>
        public void DeviceAddedHandler(object sender, Sensor.IDevice device)
        {
            _rootNode = FindDeviceNode(ExpandedNodeId.ToNodeId(ObjectIds.PeldenorOPCDevices, Server.NamespaceUris), typeof(NodeState));
            string deviceID = OPCUtils.GetDeviceNodeID(device);
            CreateDeviceNode(_rootNode, device, deviceID);
        }

        public void DeviceDeletedHandler(object sender, IDevice device)
        {
            // Copies the keys first, so entries can be removed while walking the copy.
            List<string> deviceIdContainer = new List<string>();
            foreach (string k in _refNodesDictionary.Keys)
            {
                deviceIdContainer.Add(k);
            }
            string deviceID = OPCUtils.GetDeviceNodeID(device);
            foreach (string k in deviceIdContainer)
            {
                // Matches the device and every dotted descendant: for Dev1 it removes Dev1,
                // Dev1.Temp and Dev1.Temp.0.Value, but not Dev10, because the dot is required.
                if (k == deviceID || k.StartsWith(deviceID + "."))
                {
                    RemoveDeviceNode(this.SystemContext, _refNodesDictionary[k], null);
                    BaseObjectState s;
                    _refNodesDictionary.TryRemove(k, out s);
                }
            }
        }

        public void DeviceMeasurementHandler(IDevice device, Dictionary<string, List<MeasuredValue>> measurements)
        {
            // Measurements for a device with no node are dropped; DeviceAddedHandler must have
            // created the node first.
            if (!_refNodesDictionary.ContainsKey(OPCUtils.GetDeviceNodeID(device)))
            {
                return;
            }
            var deviceNode = _refNodesDictionary[OPCUtils.GetDeviceNodeID(device)];
            if (deviceNode != null)
            {
                PeldenorOPCDeviceState node = deviceNode as PeldenorOPCDeviceState;
                // A coordinator gets one child end-device node per measurement key, e.g.
                // Coord.Temp; the Wireless family selects the wireless node type.
                if (deviceNode is SensingCoordinatorState)
                {
                    foreach (string k in measurements.Keys)
                    {
                        string valueNodeId = string.Format("{0}.{1}", OPCUtils.GetDeviceNodeID(device), k);
                        if (!_refNodesDictionary.ContainsKey(valueNodeId))
                        {
                            BaseObjectState t = null;
                            if (device.Settings.Family == "Wireless")
                            {
                                t = CreateNode<WirelessSensingEndDeviceState>(node, device, valueNodeId);
                            }
                            else
                            {
                                t = CreateNode<SensingEndDeviceState>(node, device, valueNodeId);
                            }
                            if (!_refNodesDictionary.ContainsKey(valueNodeId))
                            {
                                _refNodesDictionary.GetOrAdd(valueNodeId, t);
                            }
                        }

                        // Each reading in the key's list becomes a value node under this child,
                        // named from the child's ID, e.g. Coord.Temp.0.Value.
                        PeldenorOPCDeviceState childNode = _refNodesDictionary[valueNodeId] as PeldenorOPCDeviceState;
                        UpdateValueNodes(childNode, device, valueNodeId, measurements[k]);
                        childNode.ClearChangeMasks(this.SystemContext, true);
                    }
                }
                else
                {
                    // Any other device takes the values onto its own typed properties.
                    UpdatePropertyValues(device, node, OPCUtils.GetDeviceNodeID(device), measurements);
                }
            }
        }

        /// <summary>
        /// Matches each measurement key by name to a public property of the node's runtime type.
        /// When that property is a variable node and readings exist, only the first reading is
        /// written, converted to the globally selected unit for its measurement type when one is
        /// found.
        /// </summary>
        public void UpdatePropertyValues(IDevice device, PeldenorOPCDeviceState node, string deviceName,
            Dictionary<string, List<MeasuredValue>> measurements)
        {
            foreach (string k in measurements.Keys)
            {
                var prop = node.GetType().GetProperty(k);
                if (prop != null)
                {
                    var nodeValue = prop.GetValue(node, null) as BaseVariableState;
                    if (nodeValue != null && measurements[k].Count > 0)
                    {
                        string unit = string.Empty;
                        MeasuredValue v = ObjectUtil.Clone<MeasuredValue>(measurements[k].FirstOrDefault());
                        var type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(v.Meta.Units,
                            MeasurementUtil.Instance.GetStandardMeasurementType(v.Meta.Type));
                        if (!string.IsNullOrEmpty(type))
                        {
                            unit = PeldenorSFGlobalSettings.Instance.UnitSelections[type];
                            MeasurementUtil.Instance.ConvertToSpecified(ref v, unit);
                        }
                        nodeValue.Value = v.Value;
                        nodeValue.ClearChangeMasks(SystemContext, true);
                    }
                }
                else
                {
                    // Passes the whole dictionary, so every key, matched or not, gets or refreshes
                    // a deviceName.key value node, once for each key without a matching property.
                    UpdateValueNodes(node, device, deviceName, measurements);
                }
                node.ClearChangeMasks(this.SystemContext, true);
            }
        }

        /// <summary>
        /// Keeps one value node per key at deviceName.key, created on first sight, and writes only
        /// the first reading; an empty list leaves an existing node unchanged.
        /// </summary>
        public void UpdateValueNodes(PeldenorOPCDeviceState parent, IDevice device, string deviceName,
            Dictionary<string, List<MeasuredValue>> measurements)
        {
            foreach (string k in measurements.Keys)
            {
                string valueNodeId = string.Format("{0}.{1}", deviceName, k);
                SensingValueState node;
                if (!_refNodesDictionary.ContainsKey(valueNodeId))
                {
                    node = CreateNode<SensingValueState>(parent, device, valueNodeId) as SensingValueState;
                    if (!_refNodesDictionary.ContainsKey(valueNodeId))
                    {
                        _refNodesDictionary.GetOrAdd(valueNodeId, node);
                    }
                }
                else
                {
                    node = _refNodesDictionary[valueNodeId] as SensingValueState;
                }
                if (measurements[k].Count > 0)
                {
                    // Timestamp is read as ticks; the resulting DateTime has Unspecified kind,
                    // which ToLocalTime treats as UTC.
                    DateTime time = new DateTime(measurements[k].FirstOrDefault().Timestamp).ToLocalTime();
                    node.Name.Value = k;
                    string unit = string.Empty;
                    MeasuredValue v = ObjectUtil.Clone<MeasuredValue>(measurements[k].FirstOrDefault());
                    // This lookup is keyed by the raw meta type, with null mapped to an empty key;
                    // without a selection the value keeps its own unit.
                    if (PeldenorSFGlobalSettings.Instance.UnitSelections.TryGetValue(v.Meta.Type ?? string.Empty, out unit))
                        MeasurementUtil.Instance.ConvertToSpecified(ref v, unit);
                    else
                        unit = v.Meta.Units;
                    node.Value.Value = v.Value;
                    node.Unit.Value = unit;
                    // The round-trip format o gives an ISO 8601 string.
                    node.LastReadingTime.Value = time.ToString("o");
                    node.ClearChangeMasks(this.SystemContext, true);
                }
            }
        }

        /// <summary>
        /// Writes every reading in order to its own node deviceName.i.Value, e.g.
        /// Coord.Temp.0.Value and Coord.Temp.1.Value for two readings; each node's Name is set to
        /// that full ID.
        /// </summary>
        public void UpdateValueNodes(PeldenorOPCDeviceState parent, IDevice device, string deviceName,
            List<MeasuredValue> measurements)
        {
            for (int i = 0; i < measurements.Count; i++)
            {
                string valueNodeId = string.Format("{0}.{1}.Value", deviceName, i);
                SensingValueState node;
                if (!_refNodesDictionary.ContainsKey(valueNodeId))
                {
                    node = CreateNode<SensingValueState>(parent, device, valueNodeId) as SensingValueState;
                }
                else
                {
                    node = _refNodesDictionary[valueNodeId] as SensingValueState;
                }
                DateTime time = new DateTime(measurements[i].Timestamp).ToLocalTime();
                node.Name.Value = valueNodeId;
                MeasuredValue v = ObjectUtil.Clone<MeasuredValue>(measurements[i]);
                // The measurement type is derived from the unit and the standard type; when none
                // is found, the reading keeps its original unit.
                string type = MeasurementUtil.Instance.FindMeasurementTypeByUnit(v.Meta.Units,
                    MeasurementUtil.Instance.GetStandardMeasurementType(v.Meta.Type));
                string unit = string.Empty;
                if (!string.IsNullOrEmpty(type))
                {
                    unit = PeldenorSFGlobalSettings.Instance.UnitSelections[type];
                    MeasurementUtil.Instance.ConvertToSpecified(ref v, unit);
                }
                node.Value.Value = v.Value;
                node.Unit.Value = string.IsNullOrEmpty(unit) ? v.Meta.Units: unit;
                node.LastReadingTime.Value = time.ToString("o");
                StatusCode statusCode;
                // Invalid readings are marked UncertainDataSubNormal instead of Good, and the
                // status carries the reading time.
                if (measurements[i].IsValid)
                {
                    statusCode = new StatusCode(StatusCodes.Good);
                }
                else
                {
                    statusCode = new StatusCode(StatusCodes.UncertainDataSubNormal);
                }
                node.SetStatusCode(SystemContext, statusCode, time);
                node.ClearChangeMasks(SystemContext, true);
            }
        }

        /// <summary>
        /// Applies metadata as child values found by browse name; metadata for a device with no
        /// node is ignored.
        /// </summary>
        public void DeviceMetaHandler(IDevice device, Dictionary<string, Dictionary<string, string>> deviceMetas)
        {
            if (!_refNodesDictionary.ContainsKey(OPCUtils.GetDeviceNodeID(device)))
            {
                return;
            }
            var deviceNode = _refNodesDictionary[OPCUtils.GetDeviceNodeID(device)];
            if (deviceNode != null)
            {
                PeldenorOPCDeviceState node = deviceNode as PeldenorOPCDeviceState;
                if (deviceNode is SensingCoordinatorState)
                {
                    foreach (string k in deviceMetas.Keys)
                    {
                        string deviceId = OPCUtils.GetDeviceNodeID(device);
                        // A key equal to the device ID targets the coordinator node itself; any
                        // other key maps to the child deviceID.key, created as an end device if
                        // absent.
                        string valueNodeId = deviceId == k ? deviceId: string.Format("{0}.{1}", OPCUtils.GetDeviceNodeID(device), k);
                        if (!_refNodesDictionary.ContainsKey(valueNodeId))
                        {
                            BaseObjectState t = null;
                            if (device.Settings.Family == "Wireless")
                            {
                                t = CreateNode<WirelessSensingEndDeviceState>(node, device, valueNodeId);
                            }
                            else
                            {
                                t = CreateNode<SensingEndDeviceState>(node, device, valueNodeId);
                            }
                            _refNodesDictionary.GetOrAdd(valueNodeId, t);
                        }

                        var childNode = _refNodesDictionary[valueNodeId] as PeldenorOPCDeviceState;
                        foreach (string prop in deviceMetas[k].Keys)
                        {
                            // Each entry sets the child with that browse name; a QualifiedName
                            // built from a string alone uses namespace index 0.
                            childNode.SetChildValue(SystemContext, new QualifiedName(prop), deviceMetas[k][prop], true);
                            childNode.ClearChangeMasks(this.SystemContext, true);
                        }
                    }
                }
                else
                {
                    // A non-coordinator gets every group flattened onto its own node; a property
                    // name present in several groups ends with the value from the last group
                    // enumerated.
                    foreach (string k in deviceMetas.Keys)
                    {
                        foreach (string meta in deviceMetas[k].Keys)
                        {
                            node.SetChildValue(SystemContext, new QualifiedName(meta), deviceMetas[k][meta], true);
                            node.ClearChangeMasks(this.SystemContext, true);
                        }
                    }
                }
            }
        }
    }
}
