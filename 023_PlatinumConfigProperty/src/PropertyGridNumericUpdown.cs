/*
 * Creates a float spinner for rows whose instance is one of five view-model types implementing
 * INumericUpdownViewModel. For those rows the spinner is limited to -999.9 to 9999.9, or 0.1 to
 * 199.9 for CommunicationSettings. Its step comes from the view model's precision, its enabled
 * state from the view model, and it is bound to the item's Value, two-way unless read-only. For
 * any other instance the spinner is returned unbound, with no range, value or step set.
 */
using System.Windows;
using System.Windows.Data;
using Peldenor.UISupport;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    public class PropertyGridNumericUpdown : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            SingleUpDown singleUpDown = new()
            {
                TextAlignment = System.Windows.TextAlignment.Left
            };
            // Each cast tests the same instance, so any match yields that same object; the chain
            // only decides whether one of the five types applies.
            INumericUpdownViewModel numericUpdownViewModel = propertyItem.Instance as ScalePoint;
            float max = 9999.9f;
            float min = -999.9f;

            numericUpdownViewModel ??= propertyItem.Instance as DataPoint;
            numericUpdownViewModel ??= propertyItem.Instance as SetpointBase;
            numericUpdownViewModel ??= propertyItem.Instance as PropertyViewModelBase;
            numericUpdownViewModel ??= propertyItem.Instance as CommunicationSettings;

            // With no match, none of the configuration below runs.
            if (numericUpdownViewModel != null)
            {
                // Tests the resolved object itself, so subclasses of CommunicationSettings also
                // get the narrower range.
                if (numericUpdownViewModel is CommunicationSettings)
                {
                    max = 199.9f;
                    min = 0.1f;
                }
                singleUpDown.Height = 25;
                singleUpDown.Maximum = max;
                singleUpDown.Minimum = min;
                // The step follows the view model's precision instead of a fixed value.
                singleUpDown.Increment = numericUpdownViewModel.GetPrecision().ToGenericIncrement();
                singleUpDown.IsEnabled = numericUpdownViewModel.IsEnabled;
                // Value must be a boxed float; unboxing any other type throws.
                singleUpDown.Value = (float)((CustomPropertyItem)propertyItem).Value;
                Binding binding = new("Value");
                binding.Source = propertyItem;
                binding.ValidatesOnExceptions = true;
                binding.ValidatesOnDataErrors = true;
                // Read-only items bind one-way, so spinner edits never reach the source.
                binding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
                BindingOperations.SetBinding(singleUpDown, SingleUpDown.ValueProperty, binding);

            }
            return singleUpDown;
        }
    }
}
