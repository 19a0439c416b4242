/*
 * Creates an integer spinner with a step of 1, bound to the property item's Value: two-way
 * normally, one-way when the item is read-only. The range is 0 to 10 by default and 0 to 255 when
 * the instance is CommunicationSettings.
 */
using System.Windows;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    public class PropertyGridIntegralUpdown : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            IntegerUpDown integerUpDown = new()
            {
                TextAlignment = System.Windows.TextAlignment.Left
            };
            int max = 10;
            // -0 is simply 0, so the default range is 0 to 10.
            int min = -0;
            if (propertyItem.Instance is CommunicationSettings)
            {
                max = 255;
                min = 0;
            }
            integerUpDown.Increment = 1;
            integerUpDown.Maximum = max;
            integerUpDown.Minimum = min;
            // The item must be a CustomPropertyItem whose Value holds a boxed int, since unboxing
            // any other type throws.
            integerUpDown.Value = (int)((CustomPropertyItem)propertyItem).Value;
            Binding binding = new("Value");
            binding.Source = propertyItem;
            // Validation errors from the source surface on the spinner instead of being lost.
            binding.ValidatesOnExceptions = true;
            binding.ValidatesOnDataErrors = true;
            // Read-only items bind one-way, so spinner edits never reach the source.
            binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            BindingOperations.SetBinding(integerUpDown, IntegerUpDown.ValueProperty, binding);
            return integerUpDown;
        }
    }

}
