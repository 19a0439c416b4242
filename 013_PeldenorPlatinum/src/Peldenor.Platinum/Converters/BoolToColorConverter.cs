namespace Peldenor.Platinum
{
    using System;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// The bool to color converter.
    /// </summary>
    public class BoolToColorConverter : IValueConverter
    {
        /// <summary>
        /// The convert.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        public object Convert
            (
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
            )
        {
            bool isOpen;
            // Unboxing needs value to be a boxed bool. A null value throws NullReferenceException,
            // and any other type, including a string such as "True", throws InvalidCastException.
            isOpen = (bool)value;
            if (isOpen == true)
            {
                // A new brush is created on every call, so no two bound elements ever share one
                // brush instance.
                return new SolidColorBrush(Colors.Red);
            }
            else
            {
                // Transparent is returned rather than null, so the target still gets a brush. In
                // WPF a transparent background also keeps the element hit-testable.
                return new SolidColorBrush(Colors.Transparent);
            }
        }

        /// <summary>
        /// The convert back.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="targetType">
        /// The target type.
        /// </param>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="culture">
        /// The culture.
        /// </param>
        /// <returns>
        /// The System.Object.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// Not implemented exception
        /// </exception>
        public object ConvertBack
            (
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture
            )
        {
            throw new NotImplementedException();
        }
    }
}
