// Helpers of the Smart Sensor plug-in: byte/string/date formatting, the parser of the device's IO list (0xF0A0)
// and small collection operations.
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace Peldenor.Sensor.SmartSensor
{
    /// <summary>
    /// Field positions of the device's date registers (MANUFACTURED_DATE, CALIBRATION_DATE): day bits 0-4, month bits 5-8,
    /// year since 2000 bits 9-15.
    /// </summary>
    public static class SmartSensor
    {
        public const int MONTHFIELD_SHIFT = 5;
        public const int YEARFIELD_SHIFT = 9;
    }
}

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Reads the strings a Smart Sensor keeps in registers. The IO list at 0xF0A0 is: one byte, the model name up to
    /// 0xFC, then the input choices as NUL-separated "channel 1/channel 2" entries (the index of an entry is what goes
    /// into the high byte of LIST_INDEX_BLOCK_START), ended by 0xFF.
    /// </summary>
    public static class StringParser
    {
        private static readonly Encoding latin1 = Encoding.GetEncoding("iso-8859-1");

        public static string ToHexString(byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data).Replace("-", " ");
        }

        public static string ToEncodingString(byte[] data, int offset, int length, bool stopAtNull = true)
        {
            if (data == null || offset >= data.Length)
                return string.Empty;
            length = Math.Min(length < 0 ? data.Length : length, data.Length - offset);
            if (stopAtNull)
            {
                int end = Array.IndexOf(data, (byte)0, offset, length);
                if (end >= 0)
                    length = end - offset;
            }
            return latin1.GetString(data, offset, length);
        }

        public static string ByteArrayToString(byte[] data, int offset, byte terminator)
        {
            int end = Array.IndexOf(data, terminator, offset);
            return ToEncodingString(data, offset, (end < 0 ? data.Length : end) - offset);
        }

        public static void SmartSensorDeviceListByteArrayToChannelObjects(byte[] data, ObservableCollection<ObjectCodeName> channel1,
            ObservableCollection<ObjectCodeName> channel2, List<string> options)
        {
            options.Clear();
            foreach (var entry in ToEncodingString(data, 0, data.Length, false).Split('\0', '\xFF'))
            {
                if (string.IsNullOrWhiteSpace(entry))
                    continue;
                options.Add(entry);
                var names = entry.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                if (names.Length > 0 && !channel1.Any(qq => qq.Code == names[0]))
                    channel1.Add(new ObjectCodeName { Code = names[0], Name = names[0] });
                if (names.Length > 1 && !channel2.Any(qq => qq.Code == names[1]))
                    channel2.Add(new ObjectCodeName { Code = names[1], Name = names[1] });
            }
        }
    }

    public static class SmartSensorExtensions
    {
        public static string ToEncodingString(this byte[] data, int offset = 0, int length = -1)
        {
            return StringParser.ToEncodingString(data, offset, length);
        }

        public static string ToHexString(this byte[] data)
        {
            return StringParser.ToHexString(data);
        }

        public static string ByteArrayToHexString(this byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data).Replace("-", string.Empty);
        }

        public static string ToDateString(this DateTime time, string format)
        {
            return time.ToString(format);
        }

        public static string TimeToString(this uint seconds)
        {
            return ConvertUtil.TimeToString(seconds);
        }

        public static void Sort<T, TKey>(this SortableObservableCollection<T> collection, Func<T, TKey> key)
        {
            var sorted = collection.OrderBy(key).ToList();
            for (int i = 0; i < sorted.Count; i++)
                collection.Move(collection.IndexOf(sorted[i]), i);
        }

        /// <summary>
        /// The index of the device with the same network and device id, or -1.
        /// </summary>
        public static int FindItem(this ConnectedDeviceCollection devices, ConnectedDevices item)
        {
            for (int i = 0; i < devices.Count; i++)
            {
                if (devices[i].PanId == item.PanId && devices[i].DeviceId == item.DeviceId)
                    return i;
            }
            return -1;
        }

        public static void Update(this ConnectedDeviceCollection devices, ConnectedDevices item)
        {
            int index = devices.FindItem(item);
            if (index >= 0)
                devices[index] = item;
        }

        public static string GetSelectedType(this OptionDef def)
        {
            return SmartSensorUtil.GetSelectedType(def);
        }

        public static string GetSelectedOption(this OptionDef def, byte deviceByte)
        {
            return SmartSensorUtil.GetSelectedOption(def, deviceByte);
        }
    }
}
