// The OPC UA model classes of the PeldenorOPC namespace that PeldenorOPCNodeManager and OPCDeviceNodeFactory use, in the
// form the model compiler gives them beside Constants.cs: the node ids of the objects and one state class per object type.
// Each child variable is a PropertyState held as a child of its node, with a browse name in namespace 0 (as
// DeviceMetaHandler looks the children up by name).
using Opc.Ua;

namespace Peldenor.Infrastructure.Core.PeldenorOPC
{
    /// <summary>
    /// The identifiers of the Objects in the Model Design.
    /// </summary>
    public static class ObjectIds
    {
        public static readonly ExpandedNodeId PeldenorOPCDevices = new ExpandedNodeId(Objects.PeldenorOPCDevices, Namespaces.PeldenorOPC);
    }

    /// <summary>
    /// A device: Model, Family, Firmware and Hardware.
    /// </summary>
    public class PeldenorOPCDeviceState : BaseObjectState
    {
        private PropertyState<string> _model, _family, _firmware, _hardware;

        public PeldenorOPCDeviceState(NodeState parent) : base(parent)
        {
        }

        public PropertyState<string> Model
        {
            get { return _model; }
            set { _model = Replace(_model, value, BrowseNames.Model); }
        }

        public PropertyState<string> Family
        {
            get { return _family; }
            set { _family = Replace(_family, value, BrowseNames.Family); }
        }

        public PropertyState<string> Firmware
        {
            get { return _firmware; }
            set { _firmware = Replace(_firmware, value, BrowseNames.Firmware); }
        }

        public PropertyState<string> Hardware
        {
            get { return _hardware; }
            set { _hardware = Replace(_hardware, value, BrowseNames.Hardware); }
        }

        /// <summary>
        /// Puts the property in the place of the old one among the children, named browseName.
        /// </summary>
        protected T Replace<T>(T old, T value, string browseName) where T : BaseInstanceState
        {
            if (old != null)
            {
                RemoveChild(old);
            }
            if (value != null)
            {
                value.BrowseName = new QualifiedName(browseName);
                value.SymbolicName = browseName;
                AddChild(value);
            }
            return value;
        }
    }

    /// <summary>
    /// A device that gathers end devices (one child node per end device).
    /// </summary>
    public class SensingCoordinatorState : PeldenorOPCDeviceState
    {
        public SensingCoordinatorState(NodeState parent) : base(parent)
        {
        }
    }

    /// <summary>
    /// A device whose readings are SensingValueState children.
    /// </summary>
    public class SensingEndDeviceState : PeldenorOPCDeviceState
    {
        public SensingEndDeviceState(NodeState parent) : base(parent)
        {
        }
    }

    /// <summary>
    /// A wireless end device: also BatteryLevel, SignalStrength and SleepTime.
    /// </summary>
    public class WirelessSensingEndDeviceState : SensingEndDeviceState
    {
        public WirelessSensingEndDeviceState(NodeState parent) : base(parent)
        {
            BatteryLevel = Replace(null, new PropertyState<float>(this), BrowseNames.BatteryLevel);
            SignalStrength = Replace(null, new PropertyState<float>(this), BrowseNames.SignalStrength);
            SleepTime = Replace(null, new PropertyState<float>(this), BrowseNames.SleepTime);
        }

        public PropertyState<float> BatteryLevel { get; private set; }

        public PropertyState<float> SignalStrength { get; private set; }

        public PropertyState<float> SleepTime { get; private set; }
    }

    /// <summary>
    /// One reading: Name, Value, Unit and LastReadingTime.
    /// </summary>
    public class SensingValueState : BaseObjectState
    {
        public SensingValueState(NodeState parent) : base(parent)
        {
            Name = Add(new PropertyState<string>(this), BrowseNames.Name);
            Value = Add(new PropertyState<float>(this), BrowseNames.Value);
            Unit = Add(new PropertyState<string>(this), BrowseNames.Unit);
            LastReadingTime = Add(new PropertyState<string>(this), BrowseNames.LastReadingTime);
        }

        public PropertyState<string> Name { get; private set; }

        public PropertyState<float> Value { get; private set; }

        public PropertyState<string> Unit { get; private set; }

        public PropertyState<string> LastReadingTime { get; private set; }

        private T Add<T>(T child, string browseName) where T : BaseInstanceState
        {
            child.BrowseName = new QualifiedName(browseName);
            child.SymbolicName = browseName;
            AddChild(child);
            return child;
        }
    }
}
