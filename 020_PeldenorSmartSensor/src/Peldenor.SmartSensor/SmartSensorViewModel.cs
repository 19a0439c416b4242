/*
 * Provides two objects that a property grid shows as expandable groups of sensor settings. Scaling
 * keeps an apply flag, a gain and an offset. Each of its setters stores the value and forwards it
 * to the owning SensorViewModel, and gain or offset edits also switch that model's Lock on.
 * UpdateSetting goes through those setters. UpdateSettingNoTrigger writes only the fields, so
 * values are shown without calling the view model or touching Lock. Misc exposes three read-only
 * flags that only UpdateMisc can change, and each ToString supplies the collapsed summary text.
 */
using System.ComponentModel;
using Peldenor.Sensor;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows;
using Peldenor.Sensor.CommLib;
using Peldenor.UISupport;
using System.ComponentModel.Design.Serialization;
using System.Windows.Threading;
using Point = System.Windows.Point;
using OxyPlot.Series;
using Peldenor.Logger;
using System.Windows.Interop;


namespace Peldenor.Configuration.SmartSensor
{
    [DefaultProperty("Gain")]
    [DisplayName("Scaling")]
    [TypeConverter(typeof(ExpandableObjectConverter))]

    public class Scaling
    {
        /// <summary>
        /// Set only by the constructor, and every setter calls into it, so it must not be null once
        /// properties are edited.
        /// </summary>
        private SensorViewModel _vm;
        private bool _applyScaling;
        private float _gain;
        private float _offset;


        [DisplayName("Apply Scaling")]
        [Description("Enable or disable linear interpolation.")]
        [PropertyOrder(0)]
        public bool ApplyScaling
        {
            get
            {
                return _applyScaling;
            }
            set
            {
                _applyScaling = value;
                // Unlike Gain and Offset, toggling scaling leaves Lock unchanged.
                _vm.SetScaling(value);
            }
        }


        [Description("Gain of linear interpolation. Valid when apply scaling checked. ")]
        [PropertyOrder(1)]
        public float Gain
        {
            get
            {
                return _gain;
            }
            set
            {
                _gain = value;
                _vm.SetGain(value);
                // Lock is only ever set to true here and is never cleared by this class.
                if (!_vm.Lock)
                {
                    _vm.Lock = true;
                }
            }
        }

        [Description("Offset of linear interpolation. Valid when apply scaling checked. ")]
        [PropertyOrder(2)]
        public float Offset
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                _vm.SetOffset(value);
                if (!_vm.Lock)
                {
                    _vm.Lock = true;
                }
            }
        }



        public Scaling(SensorViewModel deviceVM)
        {
            _vm = deviceVM;
        }

        public override string ToString()
        {
            // For example, a gain of 2.5 and an offset of -1 show as "Gain:2.5, Offset:-1" under
            // the current culture's number format.
            return string.Format("Gain:{0}, Offset:{1}", Gain, Offset);
        }

        public void UpdateSettingNoTrigger(bool scaling, float gain, float offset)
        {
            // Fields only: no SetScaling, SetGain or SetOffset call and no change to Lock.
            _applyScaling = scaling;
            _gain = gain;
            _offset = offset;
        }
        public void UpdateSetting(bool scaling, float gain, float offset)
        {
            // The order of these setters is the order of the view-model calls: scaling, then gain
            // (which sets Lock), then offset.
            ApplyScaling = scaling;
            Gain = gain;
            Offset = offset;
        }

    }

    /// <summary>
    /// All three flags stay false until UpdateMisc is called, since the properties have no setters.
    /// </summary>
    public class Misc
    {
        private bool _isSmartSensor;
        private bool _isConfigurable;
        private bool _isAssigned;

        [DisplayName("Is Smart Sensor")]
        [PropertyOrder(0)]
        public bool IsSmartSensor
        {
            get
            {
                return _isSmartSensor;
            }
        }

        [DisplayName("Is Configurable")]
        [PropertyOrder(1)]
        public bool IsConfigurable
        {
            get
            {
                return _isConfigurable;
            }
        }

        [DisplayName("Assigned")]
        [PropertyOrder(2)]
        public bool IsAssigned
        {
            get
            {
                return _isAssigned;
            }
        }

        public override string ToString()
        {
            // The summary reflects only the smart-sensor flag and ignores the other two.
            if (_isSmartSensor)
            {
                return "Smart sensor";
            }
            else
            {
                return "Not smart sensor";
            }
        }

        public void UpdateMisc(bool smart, bool configureable, bool assigned)
        {
            _isSmartSensor = smart;
            _isConfigurable = configureable;
            _isAssigned = assigned;
        }
    }


}
