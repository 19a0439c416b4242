/*
 * Groups a series of timestamped values under a name and a unit, and renders the series as text.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Peldenor.UISupport
{
    public class LiveData : ObjectBase
    {
        public string Unit { get; set; }

        /// <summary>
        /// Name is used for group all the historical data.
        /// </summary>
        public string Name { get; set; }

        public IList<LiveDataValue> LiveDataValue { get; set; }

        /// <summary>
        /// Starts a series whose new list holds just the given value; unit, name and id are stored
        /// as given.
        /// </summary>
        public static LiveData FromData(string unit, string name, Guid? id, LiveDataValue data)
        {
            IList<LiveDataValue> liveDataValue = new List<LiveDataValue>();
            liveDataValue.Add(data);

            return new LiveData
            {
                Unit = unit,
                Name = name,
                UniqueId = id,
                LiveDataValue = liveDataValue
            };
        }

        /// <summary>
        /// Writes one line per value using LiveDataValue.ToString, so each line is a timestamp and
        /// value pair. An empty list gives an empty string, and a null list throws.
        /// </summary>
        public override string ToString()
        {
            var strBuilder = new StringBuilder();

            foreach (var livedata in this.LiveDataValue)
            {
                strBuilder.AppendLine(livedata.ToString());
            }

            return strBuilder.ToString();
        }
    }
}
