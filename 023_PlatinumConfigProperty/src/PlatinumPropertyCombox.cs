/*
 * Builds combo-box editors for property grid rows whose instance is one of several view models
 * implementing IComboxCollectionViewModel, and writes the user's choice back. ResolveEditor asks
 * the view model for an option list and the current index, both keyed by the property name and the
 * current value as text, and builds the combo only when both are available. When the selection
 * changes, the handler finds the same view model again through the combo's DataContext.
 * SetProperty then uses the chosen item's Code to pick an enum type, and that enum type decides
 * which view-model property receives the item's Name.
 */
using Peldenor.UISupport;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    public class PlatinumPropertyCombox : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            return CreateInputsViewModelCombox(propertyItem);
        }

        /// <summary>
        /// Returns null when no view model matches, when the list is null, when the index is -1, or
        /// when building the control throws.
        /// </summary>
        private ComboBox CreateInputsViewModelCombox(PropertyItem propertyItem)
        {
            ComboBox result = null;
           ObservableObjects items = null;
            // -1 is the not-found sentinel; the combo is built only if the view model returns a
            // real index.
            int selectedIndex = -1;
            // Every cast tests the same instance, so any match yields that same object. The chain
            // only admits instances of these eleven types or their subclasses; anything else
            // leaves it null.
            IComboxCollectionViewModel comboBoxViewModel = propertyItem.Instance as InputsViewModel;
            comboBoxViewModel ??= propertyItem.Instance as AuxiliaryInput;

            comboBoxViewModel ??= propertyItem.Instance as ProcessInput;

            comboBoxViewModel ??= propertyItem.Instance as RTDType;
            comboBoxViewModel ??= propertyItem.Instance as SetpointBase;
            comboBoxViewModel ??= propertyItem.Instance as OutputViewModel;
            comboBoxViewModel ??= propertyItem.Instance as ExcitationSettings;
            comboBoxViewModel ??= propertyItem.Instance as DisplaySettings;
            comboBoxViewModel ??= propertyItem.Instance as SafetySettings;
            comboBoxViewModel ??= propertyItem.Instance as CommunicationSettings;
            comboBoxViewModel ??= propertyItem.Instance as SerialCommunicationSetting;
            if (comboBoxViewModel != null)
            {
                // The item must be a CustomPropertyItem. A null Value is passed as a null string,
                // and the same name and value pair feeds both the list and the index lookup, so
                // the two stay consistent.
                items = comboBoxViewModel.CreateObjectCollection(propertyItem.PropertyName, ((CustomPropertyItem)propertyItem).Value?.ToString());
                selectedIndex = comboBoxViewModel.GetSelectedIndex(propertyItem.PropertyName, ((CustomPropertyItem)propertyItem).Value?.ToString());
            }

            // Both checks must pass; a value missing from the list would otherwise start the combo
            // with no valid selection.
            if (items != null && selectedIndex != -1)
            {
                // Any exception while constructing the control is swallowed, so the row gets a
                // null editor instead of failing.
                try
                {
                    result = new CustomComboBox<ObservableObjects>(items, "Name", "Code", "DataContext", selectedIndex);
                    // Without this handler, selections would change the combo only and never reach
                    // the view model.
                    result.SelectionChanged += Combox_SelectionChanged;
                }
                catch { }
            }
            return result;
        }

        private void Combox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // The combo's DataContext is expected to be the PropertyItem itself; any other context
            // makes the handler do nothing.
            PropertyItem datacontext = (sender as ComboBox).DataContext as PropertyItem;

            if (datacontext != null)
            {
                // A change with no added item, such as a cleared selection, is marked handled with
                // no write-back, whatever RemovedItems holds.
                if (e.AddedItems?.Count < 1)
                {
                    if (e.RemovedItems?.Count < 1)
                    {
                        e.Handled = true;
                        return;
                    }
                    e.Handled = true;
                    return;
                }
                // Repeats the resolver's type chain, so only the same eleven types can receive a
                // write-back.
                IComboxCollectionViewModel comboBoxStyleLinearViewMode = datacontext.Instance as InputsViewModel;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as AuxiliaryInput;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as ProcessInput;

                comboBoxStyleLinearViewMode ??= datacontext.Instance as RTDType;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as SetpointBase;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as OutputViewModel;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as ExcitationSettings;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as DisplaySettings;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as SafetySettings;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as CommunicationSettings;
                comboBoxStyleLinearViewMode ??= datacontext.Instance as SerialCommunicationSetting;
                if (comboBoxStyleLinearViewMode != null)
                {
                    // Only the first added item is used, and list entries are expected to be
                    // ObjectCodeName.
                    ObjectCodeName objCodeMode = e.AddedItems[0] as ObjectCodeName;
                    SetProperty(comboBoxStyleLinearViewMode, objCodeMode);
                }
                // Marks the event handled whether or not a view model matched.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Tries the enums in fixed order and stops at the first one that both parses the Code and
        /// matches the view model's type. The target property depends only on the Code and the
        /// view-model type, not on which grid row was edited. Enum.TryParse also accepts numeric
        /// strings for any enum, so a numeric Code passes every parse, and the first matching type
        /// test decides; e.g. for DisplaySettings the DecimalPoint check comes before
        /// DisplayColors. If nothing matches, the method changes nothing.
        /// </summary>
        private void SetProperty(IComboxCollectionViewModel vm, ObjectCodeName obj)
        {
            if (System.Enum.TryParse(obj.Code, out ProcessInputTypes inputType))
            {
                // The display Name, not the Code, is what gets stored on the view model.
                if ((vm as InputsViewModel) is InputsViewModel inputsViewModel) { inputsViewModel.ProcessInputType = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out ThermistorType thermistorType))
            {
                if ((vm as InputsViewModel) is InputsViewModel inputsViewModel) { inputsViewModel.Thermistor = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out RTDWires rTDWires))
            {
                if ((vm as RTDType) is RTDType rTDType) { rTDType.Wire = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out RTDTypes rTDTypes))
            {
                if ((vm as RTDType) is RTDType rTDType) { rTDType.RTD = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out ProcessRange processRange))
            {
                if ((vm as ProcessInput) is ProcessInput processInput) { processInput.ProcessRange = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out RangeTypeOption rangeTypeOption))
            {
                if ((vm as ProcessInput) is ProcessInput processInput) { processInput.RangeSubType = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out AuxiliaryProcessRange auxiliaryProcessRange))
            {
                if ((vm as AuxiliaryInput) is AuxiliaryInput auxiliaryInput) { auxiliaryInput.AuxiliaryRange = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out Setpoint_Modes s_Mode))
            {
                if ((vm as SetpointBase) is SetpointBase setpointBase) { setpointBase.SetpointMode = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out OutputModes outputModes))
            {
                if ((vm as OutputViewModel) is OutputViewModel outputViewModel) { outputViewModel.OutputMode = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out ExcitationVoltage excitationVoltage))
            {
                if ((vm as ExcitationSettings) is ExcitationSettings excitationSettings) { excitationSettings.Excitation = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out DecimalPoint decimalpoint))
            {
                if ((vm as DisplaySettings) is DisplaySettings displaySettings) { displaySettings.DecimalPoint = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out DisplayColors displayColors))
            {
                if ((vm as DisplaySettings) is DisplaySettings displaySettings) { displaySettings.DisplayColor = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out OpenRunMode openRunMode))
            {
                if ((vm as SafetySettings) is SafetySettings safetySettings) { safetySettings.RunMode = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out Modbus_Modes modbus_Modes))
            {
                if ((vm as CommunicationSettings) is CommunicationSettings communicationSettings) { communicationSettings.ModbusMode = obj.Name; return; }
            }
            
            if (System.Enum.TryParse(obj.Code, out BaudRates baudRates))
            {
                if ((vm as SerialCommunicationSetting) is SerialCommunicationSetting serialCommunicationSetting) { serialCommunicationSetting.BaudRate = obj.Name; return; }
            }  
            if (System.Enum.TryParse(obj.Code, out StopBits stopBits))
            {
                if ((vm as SerialCommunicationSetting) is SerialCommunicationSetting serialCommunicationSetting) { serialCommunicationSetting.StopBits = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out Parity_Types parity_Types))
            {
                if ((vm as SerialCommunicationSetting) is SerialCommunicationSetting serialCommunicationSetting) { serialCommunicationSetting.Parity = obj.Name; return; }
            }

            if (System.Enum.TryParse(obj.Code, out DataBits dataBits))
            {
                if ((vm as SerialCommunicationSetting) is SerialCommunicationSetting serialCommunicationSetting) { serialCommunicationSetting.DataBits = obj.Name; return; }
            }
        }
    }
}
