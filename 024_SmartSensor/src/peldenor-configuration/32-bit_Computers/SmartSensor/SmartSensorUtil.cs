/*
 * Parses a sensor descriptor byte stream into a list of OptionDef sections and connects those
 * sections to property-grid properties. ReadNextSectionTillEnd walks the bytes recursively: bytes
 * of 0x80 or more are headers, and smaller bytes are characters of zero-terminated strings. A
 * header either starts a configuration-byte section, read by ConfigNameOptions and matched against
 * the config byte's low nibble, or gives the width and shift of a device-byte bit field, read by
 * DeviceNamedOptions. UpdateAvailableOptions, SetSelectedOptions and GetSensorConfig then pair
 * section i with the property name in options[i], so the list and the name array must stay in the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;

namespace Peldenor.Configuration.SmartSensor
{
    public class SmartSensorUtil
    {
        /// <summary>
        /// Casts the byte to its escape code; a byte that matches no named member still yields an
        /// enum holding that number.
        /// </summary>
        public static String_Escape_Codes DescriptorHeader(byte data)
        {
            try
            {
                return (String_Escape_Codes)data;
            }
            catch
            {
                return String_Escape_Codes.ENDOFLIST;
            }
        }

        /// <summary>
        /// Parses one section starting at index, adds it to listOfOptions when it qualifies, and
        /// recurses from the next header until index reaches data.Length. Recursion depth grows
        /// with the section count, and the method returns true whenever it returns. index must lie
        /// inside data on each call.
        /// </summary>
        public static bool ReadNextSectionTillEnd(byte[] data, int index, byte configbyte, byte deviceByte, ref List<OptionDef> listOfOptions)
        {
            String_Escape_Codes name = String_Escape_Codes.SENSOR_TYPE;
            OptionDef def = new OptionDef
            {
                FiledWidth = 0,
                FieldShift = 0,
                EscapeCode = name,
                SelectedIndex = 0,
                Options = new List<NameString>()
            };

            if (index > 0)
            {
                name = (String_Escape_Codes)data[index];
            }

            // Bit 0x80 marks a header. With bit 0x08 also set, the byte is an escape code and is
            // consumed here. With 0x08 clear, the byte is a width/shift descriptor and stays at
            // index for the field code below.
            if ((data[index] & 0x80) > 0)
            {
                if ((data[index] & 0x08) > 0)
                {
                    name = (String_Escape_Codes)data[index];
                    index++;
                }
                else
                {
                    // Only for the first byte: a leading header other than SENSOR_TYPE adds an
                    // unnamed placeholder with one empty option. This keeps list slot 0 present,
                    // which GetSensorConfig reads as the configuration nibble.
                    if (index == 0)
                    {
                        name = (String_Escape_Codes)data[index];
                        if (name != String_Escape_Codes.SENSOR_TYPE)
                        {
                            def.Name = string.Empty;
                            def.Options.Add(new NameString { Name = string.Empty, NameIndex = 0 });
                            listOfOptions.Add(def);
                        }
                    }

                    name = String_Escape_Codes.SHIFT_WIDTH_CODE;
                }
            }

            int fieldValue = 0, field_Increment = 0, selected_Device_Byte_Option = 0;

            // A fresh def replaces the first one, so the placeholder already in the list is not
            // changed by what follows.
            def = new OptionDef
            {
                FiledWidth = 0,
                FieldShift = 0,
                EscapeCode = name,
                SelectedIndex = 0,
                Options = new List<NameString>()
            };

            if (name == String_Escape_Codes.SHIFT_WIDTH_CODE)
            {
                def.FiledWidth = (data[index] & 0x70) >> 4;
                Convert_Width_Shift(data[index], def);
                // Example header 0xB2: width (bits 4–6) is 3 and shift (bits 0–2) is 2, giving
                // mask 0x1C and increment 4. A deviceByte of 0x0C then selects field value 0x0C &
                // 0x1C = 12.
                field_Increment = 1 << def.FieldShift;
                selected_Device_Byte_Option = deviceByte & def.FieldMask;

                index++; // shift it by 1 to make name escape character.

                DeviceNamedOptions(data, ref index, ref fieldValue, field_Increment, selected_Device_Byte_Option, def);
            }
            else
            {
                ConfigNameOptions(data, ref index, configbyte, def);
            }

            // Unnamed sections and DEVICE_NAME_STRING or CALIBRATIONLIST sections are still
            // parsed, so index advances past them, but they are not listed.
            if (!string.IsNullOrEmpty(def.Name) && def.EscapeCode != String_Escape_Codes.DEVICE_NAME_STRING && def.EscapeCode != String_Escape_Codes.CALIBRATIONLIST)
            {
                listOfOptions.Add(def);
            }

            if (index == data.Length)
            {
                return true;
            }

            return ReadNextSectionTillEnd(data, index, configbyte, deviceByte, ref listOfOptions);
        }

        /// <summary>
        /// The first non-empty zero-terminated string is the section name, and each later one is an
        /// option whose NameIndex is its slot's field value. Every terminator after the name adds
        /// field_Increment, empty strings included, so a lone zero byte skips a value. With
        /// increment 4, "Range\0Low\0\0High\0" gives Low=0 and High=8. A selected value of 8 gives
        /// SelectedIndex 1, because selectionCounter counts only added options.
        /// </summary>
        private static void DeviceNamedOptions(byte[] data, ref int index, ref int fieldValue, int field_Increment, int selected_Device_Byte_Option, OptionDef optionDef)
        {
            var sb = new StringBuilder();
            var nameCounter = 0;
            var selectionCounter = 0;

            while (index < data.Length && data[index] < 0x80)
            {
                if (data[index] != 0)
                {
                    sb.Append((char)data[index]);
                }

                if (data[index] == 0)
                {
                    if (sb.Length > 0 && !string.IsNullOrEmpty(sb.ToString()))
                    {
                        if (nameCounter == 0)
                        {
                            optionDef.Name = sb.ToString();
                            nameCounter++;
                            index++;
                            sb.Clear();
                            // The name's terminator is stepped over here, and continue skips the
                            // increment below, so the name uses no field value.
                            continue;
                        }
                        optionDef.Options.Add(new NameString { Name = sb.ToString(), NameIndex = fieldValue });
                        if (fieldValue == selected_Device_Byte_Option)
                        {
                            optionDef.SelectedIndex = selectionCounter;
                        }
                        selectionCounter++;
                        sb.Clear();
                    }
                    fieldValue += field_Increment;
                }
                index++;
            }
        }

        /// <summary>
        /// Option values are plain positions 0, 1, 2…, counted over every terminator including
        /// empty strings, and compared with configbyte's low nibble. For example, "Temp\0Flow\0"
        /// with configbyte 0x21 selects Flow, with value 1 and index 1.
        /// </summary>
        private static void ConfigNameOptions(byte[] data, ref int index, byte configbyte, OptionDef optionDef)
        {
            int fieldValue = 0, selected_Configurable_Byte = 0;

            // With no escape code at index, the section is named "Type". Otherwise the escape
            // code's enum member name becomes the section name, and the header byte is consumed.
            if (data[index] < 0x80)
                optionDef.Name = "Type";
            else
            {
                optionDef.Name = ((String_Escape_Codes)data[index]).ToString();
                index++;
            }

            var sb = new StringBuilder();
            var selectionCounter = 0;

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
                        optionDef.Options.Add(new NameString { Name = sb.ToString(), NameIndex = fieldValue });

                        if (fieldValue == (configbyte & 0x0f))
                        {
                            optionDef.SelectedIndex = selectionCounter;
                        }
                        sb.Clear();
                        selectionCounter++;
                    }
                    fieldValue++;
                }
                index++;
            }
        }

        /// <summary>
        /// Builds a mask of width one-bits from bits 4–6, then moves it left by the shift in bits
        /// 0–2. For example, width 3 gives 0b111, and a shift of 2 turns it into 0x1C. Width 0
        /// leaves the mask 0, so the field value read from any device byte is 0.
        /// </summary>
        private static void Convert_Width_Shift(byte data, OptionDef optionDef)
        {
            int value = (data & 0x70) >> 4;
            optionDef.FieldMask = 0;
            while (value > 0)
            {
                optionDef.FieldMask++;
                value--;
                if (value > 0)
                    optionDef.FieldMask <<= 1;
            }

            optionDef.FieldShift = data & 0x07;
            optionDef.FieldMask <<= optionDef.FieldShift;
        }

        public static string GetSelectedType(OptionDef def)
        {
            // Falls back to the first option, or to an empty string when there are none, only when
            // SelectedIndex is strictly greater than the option count. Otherwise the result comes
            // from SelectedOption.
            if (def.SelectedIndex > def.Options.Count)
            {
                if (def.Options.Count > 0)
                {
                    return def.Options[0].Name;
                }
                return string.Empty;
            }
            return def.SelectedOption;
        }

        public static string GetSelectedOption(OptionDef def, byte deviceByte)
        {
            // Output-type and sensor-type sections ignore SelectedIndex. They return the second
            // option when there is one, else the first, else an empty string.
            if (def.EscapeCode == String_Escape_Codes.OUTPUT_TYPE ||
                def.EscapeCode == String_Escape_Codes.SENSOR_TYPE)
            {
                if (def.Options.Count > 1)
                {
                    return def.Options[1].Name;
                }
                else if (def.Options.Count > 0)
                {
                    return def.Options[0].Name;
                }
                return string.Empty;
            }
            else if (def.SelectedIndex > def.Options.Count)
            {
                if (def.Options.Count > 0)
                {
                    return def.Options[0].Name;
                }
                return string.Empty;
            }
            return def.SelectedOption;
        }

        /// <summary>
        /// A property that is already browsable keeps its current display name. readOnly can set a
        /// property read-only but never clears that flag.
        /// </summary>
        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, string property, string displayName, bool readOnly = false)
        {
            var props = descripter.GetProperty(property);
            if (props == null)
            {
                return;
            }
            if (!props.IsBrowsable)
            {
                props.SetDisplayName(displayName);
                props.SetIsBrowsable(true);
            }
            if (readOnly)
            {
                props.SetIsReadOnly(readOnly);
            }
        }

        /// <summary>
        /// Unlike the overload above, this one always overwrites the display name, description and
        /// visibility.
        /// </summary>
        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, string property, string displayName, string description, bool browseable = true)
        {
            var prop = descripter.GetProperty(property);
            if (prop == null)
            {
                return;
            }
            prop.SetDisplayName(displayName);
            prop.SetIsBrowsable(browseable);
            prop.SetDescription(description);
        }


        public static void SetPropertyBrowsable(DynamicCustomTypeDescriptor descripter, string property, bool browseable = true)
        {
            var props = descripter?.GetProperty(property);
            if (props == null)
            {
                return;
            }
            props.SetIsBrowsable(browseable);
        }

        public static void SetPropertyEnable(DynamicCustomTypeDescriptor descripter, string property, bool browseable = true)
        {
            var props = descripter?.GetProperty(property);
            if (props == null)
            {
                return;
            }
            // The flag goes to SetIsReadOnly, so the default value of true makes the property
            // read-only.
            props.SetIsReadOnly(browseable);
        }


        /// <summary>
        /// Packs the choices into 16 bits. The high byte is config's high nibble plus the first
        /// section's NameIndex in the low nibble. The low byte ORs together the other sections'
        /// NameIndex values, which DeviceNamedOptions stored already shifted into their fields. A
        /// name with no match contributes 0. Example: config 0x35, a first value of 2 and device
        /// values 0x04 and 0x10 give 0x3214.
        /// </summary>
        public static ushort GetSensorConfig(List<OptionDef> listOfOptions, string[] options, byte config)
        {
            var configuration = (ushort)listOfOptions[0].Options.Where(qq => qq.Name.Equals(options[0])).Select(ss => ss.NameIndex).FirstOrDefault();
            configuration = (ushort)(config & 0xf0 | (byte)configuration);

            byte deviceSelect = 0;
            for (int i = 1; i < listOfOptions.Count; i++)
            {
                var selected = listOfOptions[i].Options.Where(qq => qq.Name.Equals(options[i])).Select(ss => ss.NameIndex).FirstOrDefault();
                deviceSelect |= (byte)selected;
            }
            configuration = (ushort)((configuration << 8) | deviceSelect);
            return configuration;
        }

        public static bool UpdateAvailableOptions(List<OptionDef> listOfOptions, UserDefinedItemSource[] itemSourceTypes, string[] options, DynamicCustomTypeDescriptor descripter)
        {
            // Returns false, changing nothing, when there are more sections than property names.
            // itemSourceTypes needs one entry per section.
            if (listOfOptions.Count > options.Length)
            {
                return false;
            }
            
            for (int i = 0; i < listOfOptions.Count; i++)
            {
                itemSourceTypes[i].Clear();
               
                foreach (var item in listOfOptions[i].Options)
                {
                    if (!string.IsNullOrEmpty(item.Name))
                    {
                        itemSourceTypes[i].AddItem(item.Name);
                    }
                }

                if (!string.IsNullOrEmpty(listOfOptions[i].Name))
                {
                    // A named section with only one option is shown read-only, since there is
                    // nothing to choose. Blank option names are never offered.
                    if (listOfOptions[i].Options.Count > 1)
                    {
                        SetPropertyDisplayName(descripter, options[i], listOfOptions[i].Name);
                    }
                    else
                    {
                        SetPropertyDisplayName(descripter, options[i], listOfOptions[i].Name, true);
                    }
                }
            }
            return true;
        }

        public static void SetSelectedOptions(List<OptionDef> listOfOptions, byte dataByte, params string[] options)
        {
            // Throws on a count mismatch. Otherwise it writes each section's selected option into
            // options in place, so a caller that passes an array sees the results there.
            if (listOfOptions.Count != options.Length)
            {
                throw new Exception("Unable update option list, input counts doesn't match");
            }

            for (int i = 0; i < listOfOptions.Count; i++)
            {
                options[i] = GetSelectedOption(listOfOptions[i], dataByte);
            }
        }

    }
}
