/*
 * Supplies a numeric up-down editor for sensor parameters in the property grid. It takes the
 * limits, step and start value from the matching parameter and adds a TARE button for tare fields.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.SmartSensor
{
    public class PropertyGridNumericUpdown : ITypeEditor
    {

        /// <summary>
        /// The parameter is found by matching its Name to the property's display name. With no
        /// match, or when the instance isn't a SensorViewModel, a bare unbound up-down is returned.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            SingleUpDown SingleUpDown = new SingleUpDown
            {
                TextAlignment = TextAlignment.Left,
                Height = 30,
            };
            if (propertyItem.Instance is SensorViewModel)
            {
                Parameter param = (propertyItem.Instance as SensorViewModel)._parameters.Where(ss => ss.Name.Equals(propertyItem.DisplayName)).FirstOrDefault();
                if (param != null)
                {
                    SingleUpDown.Maximum = param.Max;
                    SingleUpDown.Minimum = param.Min;
                    SingleUpDown.Increment = param.Step;
                    SingleUpDown.Value = param.Value;

                    // Binds to the PropertyItem's Value so that edits flow back through the grid;
                    // read-only properties get a one-way binding.
                    Binding dataValueBinding = new Binding("Value") { Source = propertyItem, ValidatesOnExceptions = true, ValidatesOnDataErrors = true };
                    dataValueBinding.Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
                    BindingOperations.SetBinding(SingleUpDown, SingleUpDown.ValueProperty, dataValueBinding);

                    // The match ignores case but needs the trailing space: "Tare Offset" gets a
                    // button, while "Tare" alone does not.
                    if (propertyItem.DisplayName.ToLower().Contains("tare "))
                    {
                        var TAREbutton = new IconButton
                        {
                            Content = "TARE",
                            Height = 25,
                            Width = 80,
                            VerticalContentAlignment = VerticalAlignment.Center,
                            Margin = new System.Windows.Thickness(5, 2, 5, 2),
                            Padding = new System.Windows.Thickness(2, 0, 2, 0),
                        };
                        TAREbutton.Click += ApplyTAREClicked;
                        var stp = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Height = 30
                        };
                        SingleUpDown.Width = 100;
                        stp.Children.Add(SingleUpDown);
                        stp.Children.Add(TAREbutton);
                        return stp;
                    }
                }
            }
            return SingleUpDown;
        }

        /// <summary>
        /// Walks from the button to its parent panel and then to the panel's DataContext, expected
        /// to be the PropertyItem, which the panel doesn't set itself. Any missing link makes the
        /// click do nothing.
        /// </summary>
        private void ApplyTAREClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as IconButton;
            var dataContext = button?.Parent as StackPanel;
            var item = dataContext?.DataContext as PropertyItem;
            var vm = item?.Instance as SensorViewModel;
            vm?.ApplyTARE();
        }
    }
}
