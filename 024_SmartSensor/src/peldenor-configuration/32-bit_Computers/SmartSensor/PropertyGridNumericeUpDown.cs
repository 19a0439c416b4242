/*
 * Builds a numeric spin-box editor for SensorViewModel properties in an Xceed PropertyGrid. Its
 * limits and step come from the view model parameter whose Name equals the property's display
 * name, and its Value is bound to the PropertyItem's Value. A property whose display name contains
 * "tare " also gets a TARE button. The button's click handler finds the view model again through
 * the button's parent panel and calls ApplyTARE.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.SmartSensor
{
    public class PropertyGridNumericUpdown : ITypeEditor
    {

        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            SingleUpDown propertyValueEditorTextBlock = new SingleUpDown();
            propertyValueEditorTextBlock.TextAlignment = TextAlignment.Left;
            propertyValueEditorTextBlock.Height = 30;

            SensorViewModel objVM = propertyItem.Instance as SensorViewModel;

            if (objVM != null)
            {
                // The lookup is by display name, so a property with no matching parameter gets a
                // spinner with default limits and no binding.
                var param = objVM._parameters.Where(ss => ss.Name.Equals(propertyItem.DisplayName)).FirstOrDefault();
                if (param == null)
                {
                    return propertyValueEditorTextBlock;
                }

                propertyValueEditorTextBlock.Maximum = param.Max;
                propertyValueEditorTextBlock.Minimum = param.Min;
                propertyValueEditorTextBlock.Increment = param.Step;
                // Setting the binding below replaces this local value, and from then on the bound
                // PropertyItem.Value drives the spinner.
                propertyValueEditorTextBlock.Value = param.Value;

                Binding myBinding = new Binding("Value");
                myBinding.Source = propertyItem;
                myBinding.ValidatesOnExceptions = true;
                myBinding.ValidatesOnDataErrors = true;
                myBinding.Mode = propertyItem.IsReadOnly == true ? BindingMode.OneWay : BindingMode.TwoWay; //only two way if not readonly for front panel values

                BindingOperations.SetBinding(propertyValueEditorTextBlock, NumericUpDown<float?>.ValueProperty, myBinding);
                // Lower-casing makes the test case-insensitive, and the trailing space in "tare "
                // is part of what must match.
                if (propertyItem.DisplayName.ToLower().Contains("tare "))
                {
                    var buttonSet = new IconButton
                    {
                        Content = "TARE",
                        Height = 25,
                        Width = 80,
                        VerticalContentAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 2, 5, 2),
                        Padding = new Thickness(2, 0, 2, 0)
                    };
                    buttonSet.Click += ApplyTAREClicked;
                    var stackpanel = new StackPanel { Orientation = Orientation.Horizontal, Height = 30 };
                    // The spinner is narrowed only in this case, so it and the 80-wide button fit
                    // on one 30-high row.
                    propertyValueEditorTextBlock.Width = 100;
                    stackpanel.Children.Add(propertyValueEditorTextBlock);
                    stackpanel.Children.Add(buttonSet);
                    return stackpanel;
                }
            }
            return propertyValueEditorTextBlock;
        }

        private void ApplyTAREClicked(object sender, RoutedEventArgs e)
        {
            // The panel's DataContext is not assigned here; the handler relies on it being the
            // PropertyItem. If any link in this chain is missing or of another type, the click
            // does nothing.
            PropertyItem item = ((sender as IconButton)?.Parent as StackPanel)?.DataContext as PropertyItem;
            if (item?.Instance is SensorViewModel objVM)
            {
                objVM.ApplyTARE();
            }
        }
    }
}
