/*
 * Property-grid item for one digital input's on delay, off delay and signal text. Each setter goes
 * through SetProperty for change notification, and grid order follows PropertyOrder 0 to 2.
 */
using Peldenor.UISupport;
using System.ComponentModel;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// ExpandableObjectConverter lets the grid expand this object as a nested row. ToString returns
    /// a single space, so the collapsed row shows no type name.
    /// </summary>
    [DisplayName("Digital Inputs")]
    [DefaultPropertyAttribute("OnDelay")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DigitalInput : Peldenor.UISupport.ViewModel
    {
        float _onDelay, _offDelay;
        string _signal;
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(0)]
        [DisplayName("On Delay")]
        [Description("Set the number of seconds to delay triggering the alarm (default: 0)")]
        public float OnDelay
        {
            get { return _onDelay; }
            set { SetProperty(ref _onDelay, value); }
        }
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(1)]
        [DisplayName("Off Delay")]
        [Description("Set the number of seconds to delay cancelling the alarm (default: 0)")]
        public float OffDelay
        {
            get { return _offDelay; }
            set { SetProperty(ref _offDelay, value); }
        }
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(2)]
        [DisplayName("Signal")]
        [Description("Digital input signal (latch reset, etc.), Positive at > 2.5V, ref. to ISO GND")]
        public string Signal
        {
            get { return _signal; }
            set { SetProperty(ref _signal, value); }
        }
        /// <summary>
        /// Neither argument is stored, so every property starts at its default: 0, 0 and null.
        /// </summary>
        public DigitalInput(DeviceViewModel dvm, int precision)
        {
        }
        public override string ToString()
        {
            return " ";
        }
    }
}
