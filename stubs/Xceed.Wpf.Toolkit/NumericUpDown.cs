// Stand-in for Xceed.Wpf.Toolkit.NumericUpDown<T>, IntegerUpDown and SingleUpDown: an up/down box whose Value is
// kept between Minimum and Maximum and stepped by Increment with the Up and Down keys.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Clamps Value to Minimum and Maximum whenever Value or a limit is set, and on Up or Down adds
    /// or subtracts Increment through double. Increment and the limits default to null here, so
    /// nothing is stepped or clamped until they are set, unlike Xceed's IntegerUpDown, which starts
    /// with Increment 1 and the int range as its limits.
    /// </summary>
    public class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            nameof(Increment), typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T), OnLimitChanged));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T), OnLimitChanged));

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        protected override T CoerceValueCore(T value)
        {
            if (value == null)
                return value;
            var comparer = Comparer<T>.Default;
            if (Minimum != null && comparer.Compare(value, Minimum) < 0)
                return Minimum;
            if (Maximum != null && comparer.Compare(value, Maximum) > 0)
                return Maximum;
            return value;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.Key == Key.Up || e.Key == Key.Down) && Increment != null && !IsReadOnly)
            {
                double current = Value == null ? 0 : Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                double step = Convert.ToDouble(Increment, CultureInfo.InvariantCulture);
                Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                Value = (T)Convert.ChangeType(e.Key == Key.Up ? current + step : current - step, type, CultureInfo.InvariantCulture);
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }

    public class IntegerUpDown : NumericUpDown<int?>
    {
    }

    public class SingleUpDown : NumericUpDown<float?>
    {
    }
}
