/*
 * Value converter that shows an element only when it is bound to a non-empty ObservableCollection
 * of ChannelData.
 */
namespace Peldenor.SmartSensor
{
    using Peldenor.UISupport;
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    [ValueConversion(typeof(ObservableCollection<ChannelData>), typeof(Visibility))]
    public class CountToVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // 0: hide, 1: show
            ObservableCollection<ChannelData> alarms = value as ObservableCollection<ChannelData>;
            // Null, an empty collection or any other type of value all give Collapsed.
            if (alarms != null && alarms.AsEnumerable().Count() > 0)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works in one direction only: Visibility is never mapped back to a
            // collection.
            throw new NotSupportedException();
        }
    }
}
