/*
 * Supplies the property grid editor for an output's ValueCollection: a combo box of On/Off choices
 * whose selection is written back to the output.
 */
using Peldenor.UISupport;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.SmartSensor
{
    public class PropertyGridComboxOnOFF : ITypeEditor
    {
        PropertyItem propertyItem;
        /// <summary>
        /// Returns a combo box only for On/Off setpoint outputs; for any other output type or
        /// instance the result is null. The property item is kept so the selection handler can
        /// reach the output later.
        /// </summary>
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            this.propertyItem = propertyItem;
            ComboBox comboBox = null;
            if (propertyItem.Instance is OutputViewModel)
            {
                OutputViewModel outputViewModel = propertyItem.Instance as OutputViewModel;
                Sensor.SmartSensor.SmartSensor_Output_Types outputType = outputViewModel.GetOutputType();
                // On/OFF output
                if (outputType == Sensor.SmartSensor.SmartSensor_Output_Types.OnOff_Setpoint)
                {
                    ObservableObjects onOff = CollectionObjects.OnOFFOutputValues();
                    // The starting choice comes from the live device value: anything above 0
                    // selects code 1, otherwise code 0.
                    ObjectBase initialValue = outputViewModel.GetOutputValue() > 0 ? onOff.Where(qq => ((ObjectCodeName)qq).Code.Equals("1")).FirstOrDefault()
                                                                                    : onOff.Where(qq => ((ObjectCodeName)qq).Code.Equals("0")).FirstOrDefault();
                    comboBox = new CustomComboBox<ObservableObjects>(onOff, "Name", "Code", "DataContext", initialValue);
                }
                if (comboBox != null) comboBox.SelectionChanged += Combox_SelectionChanged;
            }
            return comboBox;
        }

        /// <summary>
        /// Empty selections are ignored. Otherwise the chosen item's code is passed to
        /// ValueCollection, which range-checks it and writes it to the device; in both cases the
        /// event is marked handled.
        /// </summary>
        void Combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (propertyItem == null)
            {
                return;
            }
            if (e.AddedItems == null || e.AddedItems.Count < 1)
            {
                e.Handled = true;
                return;
            }

            OutputViewModel outputViewModel = propertyItem.Instance as OutputViewModel;
            if (outputViewModel != null)
            {
                ObjectCodeName value = (ObjectCodeName)(e.AddedItems[0] as ObjectCodeName);
                outputViewModel.ValueCollection = value.Code;
            }
            e.Handled = true;
        }
    }
}
