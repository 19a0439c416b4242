/*
 * Shows an element only when the bound value is an ObservableCollection of ChannelData holding at
 * least one item. Null, an empty collection or any other type gives Collapsed.
 */
using Peldenor.UISupport;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Peldenor.Configuration.SmartSensor
{
    public class CountToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ObservableCollection<ChannelData> collection)
            {
                if (collection.AsEnumerable().Count() > 0)
                    return Visibility.Visible;
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always throws.
            throw new NotSupportedException();
        }
    }
}
