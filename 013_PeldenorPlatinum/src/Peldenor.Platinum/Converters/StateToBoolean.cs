namespace Peldenor.Platinum
{
    using System;
    using System.Windows.Data;

    /// <summary>
    /// The state to boolean.
    /// </summary>
    public class StateToBoolean : IValueConverter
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
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            string mode;

            // Both sides are compared as strings, so an enum value matches when its name equals
            // the converter parameter exactly. A null value or a null parameter throws here.
            mode = value.ToString();

            // String equality is ordinal and case-sensitive. With parameter "Run", a mode whose
            // name is "run" gives false.
            return mode == parameter.ToString();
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
        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Only a true value writes back. Unchecking a bound control gives false, and
            // Binding.DoNothing leaves the source unchanged, so only the newly checked control
            // sets the mode.
            if (!true.Equals(value))
            {
                return Binding.DoNothing;
            }

            // Enum.Parse is case-sensitive here and throws ArgumentException when no name matches.
            // A numeric string parses even if that number is not a defined Run_Modes member.
            return (Run_Modes)Enum.Parse(typeof(Run_Modes), parameter.ToString());
        }
    }
}
