/*
 * Parses a raw output descriptor block into option sections, maps them onto property grid lists,
 * and turns the choices back into a packed configuration word. ReadNextSectionTillEnd walks the
 * bytes section by section; each section is headed by an escape or field byte, and its
 * zero-terminated names become an OptionDef with the current choice marked. UpdateAvailableOptions
 * copies those names into the grid's item sources and labels. GetSelectedType and
 * GetSelectedOption read the marked choices, and GetSensorConfig turns chosen names back into the
 * word written to the device.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Peldenor.SmartSensor
{
    public class SmartSensorUtil
    {
        #region Property Creator helpers

        /// <summary>
        /// Casts the raw byte directly to its escape code.
        /// </summary>
        public static String_Escape_Codes DescriptorHeader(byte data)
        {
            try
            {
                return (String_Escape_Codes)data;
            }
            catch {
                // no escape
                return String_Escape_Codes.NO_Escape;
            }
        }

        /// <summary>
        /// Parses one section at index, appends it when it is named and not numeric, then recurses
        /// on the rest until index reaches the end of data. A byte with bit 0x80 set starts a
        /// header: if bit 0x08 is also set it is an escape code and is consumed, otherwise it is a
        /// field byte for a device-byte range.
        /// </summary>
        public static bool ReadNextSectionTillEnd(byte[] data, int index, byte configbyte, byte deviceByte, ref List<OptionDef> listOfOptions)
        {
            var code = String_Escape_Codes.No_MoreData;
            if (index > 0)
            {
                code = (String_Escape_Codes)data[index];
            }
            if ((data[index] & 0x80) > 0)
            {
                if ((data[index] & 0x08) > 0)
                {
                    code = (String_Escape_Codes)data[index];
                    index++;
                }
                else {
                    code = String_Escape_Codes.Range_Escape;
                }
            }

            int fieldValue = 0;
            int field_Increment = 0;
            int selected_Device_Byte_Option = 0;

            OptionDef optionDef = new OptionDef()
            {
                FiledWidth = 0,
                FieldShift = 0,
                EscapeCode = code,
                SelectedIndex = 0,
                Options = new List<NameString>()
            };

            if (code == String_Escape_Codes.Range_Escape)
            {
                // Field byte layout: bits 4 to 6 give the width and bits 0 to 2 the shift. Example
                // 0xA2 gives width 2, shift 2, mask 0x0C and step 4.
                optionDef.FiledWidth = (data[index] & 0x70) >> 4;

                Convert_Width_Shift(data[index], optionDef);

                field_Increment = 1 << optionDef.FieldShift;
                // The device's current option is the device byte's bits under the mask, for
                // example 0x08 & 0x0C = 8.
                selected_Device_Byte_Option = deviceByte & optionDef.FieldMask;
                // Skips the field byte so that name parsing starts on text.
                index++;
                DeviceNamedOptions(data, ref index, ref fieldValue, field_Increment, selected_Device_Byte_Option, optionDef);
            }
            else
            {
                // Sections without a field byte select their option by the low nibble of the
                // config byte instead.
                ConfigNameOptions(data, ref index, configbyte, optionDef);
            }

            // Unnamed and numeric sections are still parsed, which moves index past them, but they
            // are not kept.
            if (!String.IsNullOrEmpty(optionDef.Name) 
                && optionDef.EscapeCode != String_Escape_Codes.Num_Decimal_Escape 
                && optionDef.EscapeCode != String_Escape_Codes.Num_Integer_Escape)
            {
                listOfOptions.Add(optionDef);
            }
            if (index == data.Length)
            {
                return true;
            }
            return ReadNextSectionTillEnd(data, index, configbyte, deviceByte, ref listOfOptions);
        }

        /// <summary>
        /// Reads zero-terminated strings until a byte of 0x80 or more, or the end of data. The
        /// first non-empty string is the section name. Each later string is an option whose field
        /// value starts at 0 and grows by the step at every terminator after the name, so empty
        /// strings still use up a value. With step 4 and device value 8, the options get 0, 4 and
        /// 8, and the third is marked selected.
        /// </summary>
        private static void DeviceNamedOptions(byte[] data, ref int index, ref int fieldValue, int field_Increment, int selected_Device_Byte_Option, OptionDef optionDef)
        {
            StringBuilder sb = new StringBuilder();
            int isName = 0;
            int selectedIndex = 0;

            while (index < data.Length && data[index] < 0x80)
            {
                if (data[index] != 0)
                {
                    sb.Append((char)data[index]);
                }
                if (data[index] == 0)
                {
                    if (sb.Length > 0 && !String.IsNullOrEmpty(sb.ToString()))
                    {
                        if (isName == 0)
                        {
                            optionDef.Name = sb.ToString();
                            isName++;
                            index++;
                            sb.Clear();
                            continue;
                        }
                        else
                        {
                            optionDef.Options.Add(new NameString()
                            {
                                Name = sb.ToString(),
                                NameIndex = fieldValue
                            });

                            if (fieldValue == selected_Device_Byte_Option)
                            {
                                optionDef.SelectedIndex = selectedIndex;
                            }
                            selectedIndex++;
                            sb.Clear();
                        }
                    }
                    fieldValue += field_Increment;
                }
                index++;
            }
        }

        /// <summary>
        /// A text byte at the start means there is no header, and the section is named Range; a
        /// header byte is consumed instead and its escape code name becomes the section name. Each
        /// zero terminator, empty strings included, advances the field value by one. The option
        /// whose value equals the config byte's low nibble is marked. Because selectedIndex counts
        /// only kept names, it falls behind the field value after an empty slot.
        /// </summary>
        private static void ConfigNameOptions(byte[] data, ref int index, byte configbyte, OptionDef optionDef)
        {
            int fieldValue = 0;
            int selectedIndex = 0;

            if (data[index] < 0x80)
            {
                optionDef.Name = "Range";
            }
            else
            {
                optionDef.Name = ((String_Escape_Codes)data[index]).ToString();
                index++;
            }

            StringBuilder sb = new StringBuilder();

            while (index < data.Length && data[index] < 0x80)
            {
                if (data[index] != 0)
                {
                    sb.Append((char)data[index]);
                }
                if (data[index] == 0)
                {
                    if (sb.Length > 0)
                    {
                        optionDef.Options.Add(new NameString()
                        {
                            Name = sb.ToString(),
                            NameIndex = fieldValue
                        });

                        if (fieldValue == (configbyte & 0x0f))
                        {
                            optionDef.SelectedIndex = selectedIndex;
                        }
                        sb.Clear();
                        selectedIndex++;
                    }
                    fieldValue++;
                }
                index++;
            }
        }

        /// <summary>
        /// Builds a run of width one-bits, then shifts it into place. Width 3 with shift 1 gives
        /// 0b111 &lt;&lt; 1 = 0x0E, and width 0 gives mask 0.
        /// </summary>
        private static void Convert_Width_Shift(byte data, OptionDef optionDef)
        {
            int filed = (data & 0x70) >> 4;
            optionDef.FieldMask = 0;
            while (filed > 0)
            {
                optionDef.FieldMask++;
                filed--;
                if (filed != 0)
                {
                    optionDef.FieldMask = optionDef.FieldMask << 1;
                }
            }

            optionDef.FieldShift = data & 0x07;
            optionDef.FieldMask = optionDef.FieldMask << optionDef.FieldShift;
        }
        /// <summary>
        /// When the stored index is greater than the option count, falls back to the first option's
        /// name, or to empty when there are no options.
        /// </summary>
        public static string GetSelectedType(OptionDef def)
        {
            if (def.SelectedIndex > def.Options.Count)
            {
                if (def.Options.Count > 0)
                    return def.Options[0].Name;
                else
                    return string.Empty;
            }
            return def.SelectedOption;
        }

        /// <summary>
        /// Numeric sections report their second option name if there is one, otherwise the first;
        /// the device byte is not used here.
        /// </summary>
        public static string GetSelectedOption(OptionDef def, byte deviceByte)
        {
            if (def.EscapeCode == String_Escape_Codes.Num_Integer_Escape || def.EscapeCode == String_Escape_Codes.Num_Decimal_Escape)
            {
                if (def.Options.Count > 1)
                    return def.Options[1].Name;
                else if (def.Options.Count > 0)
                    return def.Options[0].Name;
                return string.Empty;
            }
            if (def.SelectedIndex > def.Options.Count)
            {
                if (def.Options.Count > 0)
                    return def.Options[0].Name;
                else
                    return string.Empty;
            }
            return def.SelectedOption;
        }

        /// <summary>
        /// Only a hidden property is renamed and shown; a property that is already visible keeps
        /// its current name. An unknown property name does nothing.
        /// </summary>
        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, string property, string displayName)
        {
            CustomPropertyDescriptor propertyDescriptor = descripter.GetProperty(property);
            if (propertyDescriptor == null)
                return;
            if (!propertyDescriptor.IsBrowsable)
            {
                propertyDescriptor.SetDisplayName(displayName);
                propertyDescriptor.SetIsBrowsable(true);
            }
        }

        /// <summary>
        /// Always applies the name, visibility and description, so it can hide a property as well
        /// as show it.
        /// </summary>
        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, string property, string displayName, string description, bool browseable = true)
        {
            var propertyDescriptor = descripter.GetProperty(property);
            if (propertyDescriptor == null)
                return;
            propertyDescriptor.SetDisplayName(displayName);
            propertyDescriptor.SetIsBrowsable(browseable);
            propertyDescriptor.SetDescription(description);
        }

        #endregion Property Creator helpers

        /// <summary>
        /// The type section's chosen index becomes the low nibble of the high byte, next to
        /// config's upper nibble, and each option section's chosen field value is ORed into the low
        /// byte. Unmatched names add 0. Example: config 0x20, type index 1 and options 0x04 and
        /// 0x01 give 0x2105.
        /// </summary>
        public static ushort GetSensorConfig(List<OptionDef> listOfOptions, string[] options, byte config)
        {
            ushort data = (ushort)listOfOptions[0].Options.Where(qq => qq.Name.Equals(options[0])).Select(ss => ss.NameIndex).FirstOrDefault();

            ushort configField = (ushort)((config & 0xf0) | (byte)data);

            byte selectedOption = 0;

            for (int i = 1; i < listOfOptions.Count; i++)
            {
                var index = listOfOptions[i].Options.Where(qq => qq.Name.Equals(options[i])).Select(ss => ss.NameIndex).FirstOrDefault();
                selectedOption |= (byte)index;
            }

            configField = (ushort)(configField << 8 | selectedOption);
            return configField;
        }

        /// <summary>
        /// Returns false and changes nothing when there are more sections than property names.
        /// Otherwise section i refills item source i with its non-empty names and, if the section
        /// is named, labels and shows property i. Property slots beyond the section count are left
        /// as they are.
        /// </summary>
        public static bool UpdateAvailableOptions(List<OptionDef> listOfOptions,
            UserDefinedItemSource[] itemSourceTypes,
            string[] options,
            DynamicCustomTypeDescriptor descripter)
        {
            if (listOfOptions.Count > options.Length)
            {
                return false;
            }
            for (int i = 0; i < listOfOptions.Count; i++)
            {
                itemSourceTypes[i].Clear();
                foreach (var item in listOfOptions[i].Options)
                {
                    if (!String.IsNullOrEmpty(item.Name))
                        itemSourceTypes[i].AddItem(item.Name);
                }
                if (!String.IsNullOrEmpty(listOfOptions[i].Name))
                {
                    SetPropertyDisplayName(descripter, options[i], listOfOptions[i].Name);
                }
            }
            return true;
        }

        /// <summary>
        /// Overwrites the caller's options array in place with each section's current choice, and
        /// throws when the counts differ.
        /// </summary>
        public static void SetSelectedOptions(List<OptionDef> listOfOptions, byte dataByte, params string[] options)
        {
            if (listOfOptions.Count != options.Length)
            {
                throw new Exception("Unable update option list, input counts doesn't match");
            }
            for (int i = 0; i < listOfOptions.Count; i++)
            {
                options[i] = SmartSensorUtil.GetSelectedOption(listOfOptions[i], dataByte);
            }
        }
    }
}
