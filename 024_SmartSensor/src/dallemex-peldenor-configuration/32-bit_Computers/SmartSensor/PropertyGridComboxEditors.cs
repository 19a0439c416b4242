/*
 * Supplies two combo-box editors for an Xceed PropertyGrid that edit an OutputViewModel: one picks
 * an on/off value, the other picks the input an output is mapped to. Each editor stores the
 * PropertyItem passed to ResolveEditor. Its SelectionChanged handler reads that stored item and
 * writes the chosen entry's Code back to the view model. A handler therefore acts on whatever item
 * the most recent ResolveEditor call received.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.SmartSensor
{
    public class PropertyGridComboxOnOFF : ITypeEditor
    {
        /// <summary>
        /// Set by ResolveEditor and read by the selection handler, so the handler only sees the
        /// item from the latest ResolveEditor call.
        /// </summary>
        PropertyItem propertyItem;
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            this.propertyItem = propertyItem;
            ComboBox comboBoxEditorTextBlock = null;
            OutputViewModel objVM = propertyItem.Instance as OutputViewModel;
            if (objVM != null)
            {
                if (objVM.GetOutputType() == SmartSensor_Output_Types.ON_OFF_OUTPUT)
                {
                    var items = CollectionObjects.OnOFFOutputValues();
                    // Any positive output value preselects the entry with Code "1"; zero or a
                    // negative value preselects Code "0". For example, a value of 5 shows the "1"
                    // entry.
                    var item = (objVM.GetOutputValue() > 0) ? items.Where(qq => ((ObjectCodeName)qq).Code.Equals("1")).FirstOrDefault() :
                        items.Where(qq => ((ObjectCodeName)qq).Code.Equals("0")).FirstOrDefault();
                    comboBoxEditorTextBlock = new CustomComboBox<ObservableObjects>(items, "Name", "Code", "DataContext", item);
                    comboBoxEditorTextBlock.SelectionChanged += Combox_SelectionChanged;
                }
            }

            // Null, so no editor, when the instance is not an OutputViewModel or its output type
            // is not ON_OFF_OUTPUT.
            return comboBoxEditorTextBlock;
        }

        private void Combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var propertyItem = this.propertyItem;
            if (propertyItem != null)
            {
                // An event with nothing added and nothing removed is marked handled and ignored. A
                // null AddedItems makes the lifted comparison false, so it does not return here.
                if (e.AddedItems?.Count < 1)
                {
                    if (e.RemovedItems?.Count < 1)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                OutputViewModel objVM = propertyItem.Instance as OutputViewModel;
                if (objVM != null && e.AddedItems?.Count > 0)
                {
                    var addedItem = e.AddedItems[0] as ObjectCodeName;
                    objVM.ValueCollection = addedItem.Code;                    
                }
                // Marking the routed event handled stops it from reaching handlers further up the
                // element tree, even when no item was added.
                e.Handled = true;
            }
        }
    }

    public class PropertyGridComboxMappingInputs : ITypeEditor
    {
        PropertyItem propertyItem;
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            this.propertyItem = propertyItem;
            ComboBox comboBoxEditorTextBlock = null;
            OutputViewModel vm = propertyItem.Instance as OutputViewModel;
            if (vm!=null)
            {
                var items = vm.GetMappingInputs();
                // Picks the entry whose Code equals the current MappingItem and falls back to the
                // first entry when none matches.
                var item = items.Where(qq => ((ObjectCodeName)qq).Code.Equals(vm.MappingItem)).FirstOrDefault();
                if (item == null)
                {
                    item = items[0];
                }
                comboBoxEditorTextBlock = new CustomComboBox<ObservableObjects>(items, "Name", "Code", "DataContext", item);
                comboBoxEditorTextBlock.SelectionChanged += Combox_SelectionChanged;
                // The box is shown but not selectable unless OutputAvailableToMap returns true.
                comboBoxEditorTextBlock.IsEnabled = vm.OutputAvailableToMap() == true ? true : false;
            }
            return comboBoxEditorTextBlock;
        }

        private void Combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var propertyItem = this.propertyItem;
            if (propertyItem != null)
            {
                if (e.AddedItems?.Count < 1)
                {
                    if (e.RemovedItems?.Count < 1)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                OutputViewModel objVM = propertyItem.Instance as OutputViewModel;
                if (objVM != null && e.AddedItems?.Count > 0)
                {
                    var addedItem = e.AddedItems[0] as ObjectCodeName;
                    // Same guard as the on/off editor, but the chosen Code goes to MappingItem.
                    objVM.MappingItem = addedItem.Code;
                }
                e.Handled = true;
            }
        }

    }
}
