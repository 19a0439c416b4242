/*
 * Backs the process input linearization window, where the user picks manual or live entry, sets
 * the point count and edits the points. The constructor reads the mode and point-count registers
 * and builds a DataPointList with the clamped count. DataPointList creates one DataPoint per
 * point, each with its own register pair. It shows them to the property grid as a custom type
 * descriptor, one read-only row per point. Each time the point count changes, the count is written
 * to the device and the whole list is rebuilt.
 */
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// The process input linearization window: manual or live entry (1792), number of points (1793) and the points
    /// (input and reading floats from 1794, 4 registers a point).
    /// </summary>
    public class ProcessInputLinearWindowViewModel : ConfigurableViewModel, IViewModelCollection
    {
        /// <summary>
        /// Upper bound of the point count in both the constructor clamp and the PointCount setter;
        /// the lower bound is a literal 2.
        /// </summary>
        internal const int MaxPoints = 10;
        private readonly Action _close;
        private ProcessMode _mode;
        private int _pointCount;

        public ProcessInputLinearWindowViewModel(DeviceViewModel dvm, int precision, Action close) : base(dvm)
        {
            Precision = precision;
            _close = close;
            ushort value;
            // The register holds 1 for live capture; every other value, including 0, is read as
            // manual.
            dvm.Proxy.Read(PlatinumRegisters.LINEARIZATION_MANUAL_LIVE, out value);
            _mode = value == 1 ? ProcessMode.LIVE : ProcessMode.MANUAL;
            dvm.Proxy.Read(PlatinumRegisters.LINEARIZATION_POINTS, out value);
            // Clamps the stored count into 2..10; for example, a device value of 0 becomes 2 and
            // 15 becomes 10. The clamped count is kept only here and is not written back.
            _pointCount = Math.Max(2, Math.Min(MaxPoints, (int)value));
            DataList = new DataPointList(dvm, precision, _pointCount);
        }

        [Browsable(false)]
        public override string Name { get; set; } = "Linearization";

        [Browsable(false)]
        public override bool IsEnabled { get; set; } = true;

        [PropertyOrder(0)]
        [DisplayName("Manual/Live")]
        [Description("Enter readings by hand, or capture the live input")]
        public ProcessMode Mode
        {
            get { return _mode; }
            set
            {
                // The register is written before the change notification goes out, so listeners
                // see the new mode only after the device has it.
                DeviceVM.Proxy.Write(PlatinumRegisters.LINEARIZATION_MANUAL_LIVE, (ushort)value);
                SetProperty(ref _mode, value);
            }
        }

        [PropertyOrder(1)]
        [DisplayName("Number of Points")]
        [Description("2 to 10")]
        public int PointCount
        {
            get { return _pointCount; }
            set
            {
                // Values outside 2..MaxPoints are dropped without notice, so the grid keeps
                // showing the old count.
                if (value < 2 || value > MaxPoints)
                    return;
                DeviceVM.Proxy.Write(PlatinumRegisters.LINEARIZATION_POINTS, (ushort)value);
                SetProperty(ref _pointCount, value);
                // The new list re-creates its points from the device registers for the new count.
                // Going through Points raises the change notification, because Points has no
                // storage of its own and its setter ignores the value.
                Points = DataList = new DataPointList(DeviceVM, Precision, value);
            }
        }

        [PropertyOrder(2)]
        [DisplayName("Points")]
        [Editor(typeof(PropertyGridCollection), typeof(PropertyGridCollection))]
        public DataPointList Points
        {
            get { return DataList; }
            set { OnPropertyChanged(); }
        }

        [Browsable(false)]
        public DataPointList DataList { get; private set; }

        public int GetSelectedIndex(string propName, string propValue)
        {
            return -1;
        }

        public void Close()
        {
            _close?.Invoke();
        }
    }

    /// <summary>
    /// The linearization points, shown by a property grid as one row per point.
    /// </summary>
    public class DataPointList : CustomTypeDescriptor
    {
        public DataPointList(DeviceViewModel dvm, int precision, int count)
        {
            // Each point takes 4 registers: the input value starts at base + 4i and the reading at
            // base + 4i + 2. For example, point index 2 uses base + 8 and base + 10.
            int baseRegister = (int)PlatinumRegisters.LINEARIZATION_POINT_BASE;
            Points = Enumerable.Range(0, count)
                .Select(ii => new DataPoint(dvm, precision, baseRegister + 4 * ii, baseRegister + 4 * ii + 2) { Index = ii })
                .ToList();
        }

        public List<DataPoint> Points { get; }

        public override PropertyDescriptorCollection GetProperties()
        {
            // Builds a fresh descriptor array on each call, so the grid always sees exactly the
            // current Points.
            return new PropertyDescriptorCollection(Points.Select(pp => (PropertyDescriptor)new PointDescriptor(pp)).ToArray());
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored; the same rows come back whatever attributes are
            // asked for.
            return GetProperties();
        }

        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        public override string ToString()
        {
            return Points.Count + " points";
        }

        private class PointDescriptor : PropertyDescriptor
        {
            private readonly DataPoint _point;

            /// <summary>
            /// The property name has no space ("Point1") and the display name has one ("Point 1");
            /// both are 1-based.
            /// </summary>
            public PointDescriptor(DataPoint point) : base("Point" + (point.Index + 1), null)
            {
                _point = point;
            }

            public override string DisplayName => "Point " + (_point.Index + 1);

            public override Type ComponentType => typeof(DataPointList);

            public override bool IsReadOnly => true;

            public override Type PropertyType => typeof(DataPoint);

            public override bool CanResetValue(object component) => false;

            /// <summary>
            /// Returns the captured point whatever component is passed, so the row hands the grid
            /// the DataPoint object itself.
            /// </summary>
            public override object GetValue(object component) => _point;

            public override void ResetValue(object component) { }

            /// <summary>
            /// Left empty because the row is read-only; edits happen inside the DataPoint, not by
            /// replacing it.
            /// </summary>
            public override void SetValue(object component, object value) { }

            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
