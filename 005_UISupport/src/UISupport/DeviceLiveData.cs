/*
 * Carries one timestamped set of channel readings for a device.
 */
using System;
using System.Collections.Generic;

namespace Peldenor.UISupport
{
    public class DeviceLiveData : ObjectBase
    {
        public IList<ChannelData> ChannelDataList { get; set; }
        public DateTime DataTimeStamp { get; set; }

        /// <summary>
        /// The copy gets its own list holding the same ChannelData entries, so adding or removing
        /// entries in one list leaves the other unchanged; timestamp and UniqueId are copied as
        /// they are.
        /// </summary>
        public static DeviceLiveData FromData(DeviceLiveData data)
        {
            IList<ChannelData> channelData = new List<ChannelData>();
            channelData.AddRange(data.ChannelDataList);

            return new DeviceLiveData
            {
                DataTimeStamp = data.DataTimeStamp,
                ChannelDataList = channelData,
                UniqueId = data.UniqueId
            };
        }
    }
}
