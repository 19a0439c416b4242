using System.Collections.Generic;
using System.Linq;

namespace Peldenor.UISupport
{
    /// <summary>
    /// One live value of a device channel (input or output) as the status panel and the live-data list show it.
    /// </summary>
    public class ChannelData : ObjectBase
    {
        private string _name;
        private float _value;
        private string _strValue = "--";
        private string _units;

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        public float Value
        {
            get { return _value; }
            set
            {
                if (SetProperty(ref _value, value))
                    StrValue = float.IsNaN(value) ? "--" : value.ToString("F" + Precision);
            }
        }

        /// <summary>
        /// The text shown for Value ("--" until a value is read).
        /// </summary>
        public string StrValue
        {
            get { return _strValue; }
            set { SetProperty(ref _strValue, value); }
        }

        public string Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        public int Precision { get; set; } = 2;

        /// <summary>
        /// Measurement or output type name.
        /// </summary>
        public string Type { get; set; }

        public int Flag { get; set; }

        public int SensorIndex { get; set; }

        /// <summary>
        /// The status text (alarms) of the channel, and whether the status can be cleared from the panel.
        /// </summary>
        public string StatusType { get; set; }

        public bool StatusClearVisible { get; set; }

        /// <summary>
        /// Clears the alarm of the sensor of that index on the device.
        /// </summary>
        public System.Action<int> ClearAlarm { get; set; }
    }

    public class DeviceAttributeItemViewModel : ViewModel
    {
        private string _value;

        public string Name { get; set; }

        public string Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        public int Flag { get; set; }
    }

    /// <summary>
    /// Live values recorded per channel while a device view model records (RecordingLive).
    /// </summary>
    public class DeviceLiveDataCollection : ObservableObjectCollection<LiveData>
    {
        public void AddChannelData(IEnumerable<ChannelData> channels, System.DateTime timeStamp)
        {
            foreach (var channel in channels)
            {
                var value = new LiveDataValue { Value = channel.Value, DataTimeStamp = timeStamp, ValueString = channel.StrValue };
                var live = this.FirstOrDefault(qq => qq.Name == channel.Name);
                if (live == null)
                    Add(LiveData.FromData(channel.Units, channel.Name, channel.UniqueId, value));
                else
                    live.LiveDataValue.Add(value);
            }
        }

        public void UpdateSensorName(string oldName, string newName)
        {
            foreach (var live in this.Where(qq => qq.Name == oldName))
                live.Name = newName;
        }
    }
}
