/*
 * Turns a packed byte description of sensor options into OptionDef entries, then converts between
 * device bytes and option texts. ReadNextSectionTillEnd yields each entry's name, option texts and
 * bit field; the Get and Set methods decode bytes through those fields and GetSensorConfig encodes
 * chosen texts back. The remaining methods push names and choices into a
 * DynamicCustomTypeDescriptor and item sources.
 */
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Peldenor.SmartSensor
{
    public class OptionUtil
    {
        /// <summary>
        /// Parses the section at index, keeps it unless it is END_OF_OPTION_LIST, and recurses once
        /// per section until data ends; it never returns false. Each call consumes a byte or more,
        /// so recursion ends. Text lacking a closing NUL is dropped.
        /// </summary>
        public static bool ReadNextSectionTillEnd(byte[] data, int index, ref List<OptionDef> listOfOptions)
        {
            String_Escape_Codes escapeCode = (String_Escape_Codes)data[index];
            // High bit set and bit 3 clear marks a data-carrying header, whatever the enum cast
            // gave.
            byte check = (byte)(data[index] & 0x88);
            if (check == 0x80)
            {
                escapeCode = String_Escape_Codes.READ_NEXT_WITH_DATA;
            }


            int width = 3;
            int shift = 0;

            OptionDef optionDef = new OptionDef();
            optionDef.FiledWidth = width;
            optionDef.FieldShift = shift;
            optionDef.EscapeCode = escapeCode;

            if (escapeCode == String_Escape_Codes.READ_NEXT_WITH_DATA)
            {
                // Bits 4-6 are the width, bits 0-2 the shift: header 0xA2 gives width 2, shift 2.
                optionDef.FiledWidth = (data[index] >> 4) & 0x7;
                optionDef.FieldShift = (data[index]) & 0x7;
                index++;
                StringBuilder builder = new StringBuilder();
                int count = 0;
                // Reads text bytes up to the next header; the first NUL-terminated string names
                // the entry, later ones are options: 'Mode' 0 'A' 0 'B' 0 gives Name "Mode",
                // Options [A, B].
                for (; index < data.Length && data[index] < 0x80; index++)
                {
                    if (data[index] != 0)
                    {
                        builder.Append((char)data[index]);
                    }

                    if (data[index] == 0)
                    {

                        if (builder.Length > 0)
                        {
                            if (count == 0)
                            {
                                optionDef.Name = builder.ToString();
                            }
                            else
                            {
                                optionDef.Options.Add(builder.ToString());
                            }
                            builder.Clear();
                        }
                        else
                        {
                            // Back-to-back NULs add an empty placeholder so option positions match
                            // encoded values.
                            optionDef.Options.Add("");
                        }
                        ++count;
                    }
                }
            }
            else
            {
                // No header: the entry is named "Range" and this byte is read as text.
                if (data[index] < 0x80)
                {
                    optionDef.Name = "Range";
                }
                else
                {
                    optionDef.Name = ((String_Escape_Codes)data[index]).ToString();
                    index++;
                }
                StringBuilder builder = new StringBuilder();
                for (; index < data.Length && data[index] < 0x80; index++)
                {
                    if (data[index] != 0)
                    {
                        builder.Append((char)data[index]);
                    }

                    if (data[index] == 0)
                    {

                        if (builder.Length > 0)
                        {
                            optionDef.Options.Add(builder.ToString());
                            builder.Clear();
                        }
                        else
                        {
                            optionDef.Options.Add("");
                        }
                    }
                }
            }


            if (optionDef.EscapeCode != String_Escape_Codes.END_OF_OPTION_LIST)
            {
                listOfOptions.Add(optionDef);
            }

            if (index == data.Length)
            {
                return true;
            }
            else
            {
                return ReadNextSectionTillEnd(data, index, ref listOfOptions);
            }
        }

        /// <summary>
        /// Low nibble indexes Options directly: 0x32 selects Options[2]; out of range gives an
        /// empty string.
        /// </summary>
        public static string GetSelectedType(OptionDef def, byte configByte)
        {
            var index = configByte & 0x0f;
            if (index < def.Options.Count)
            {
                return def.Options[index];
            }
            return "";
        }

        public static string GetSelectedOption(OptionDef def, byte deviceByte)
        {

            // These codes ignore deviceByte and always give the second option.
            if (def.EscapeCode == String_Escape_Codes.READ_N_BYTE || def.EscapeCode == String_Escape_Codes.READ_N_BYTE_FIXED_2)
            {

                return def.Options[1];

            }

            // Shift right by FieldShift, then keep FiledWidth bits: width 2, shift 2 turns 0x0C
            // into 3; unmatched values fall back to Options[0].
            byte value = deviceByte;
            value >>= (byte)def.FieldShift;
            byte mask = (byte)(0xFF >> (8 - (int)def.FiledWidth));
            value &= (byte)mask;

            if (value < def.Options.Count)
            {
                return def.Options[value];
            }
            else
            {
                return def.Options[0];
            }


        }

        public static void ShowProperty(DynamicCustomTypeDescriptor descripter, String property, bool show)
        {
            var client = descripter.GetProperty(property);
            client.SetIsBrowsable(show);
        }

        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, String property, String displayName)
        {
            var client = descripter.GetProperty(property);
            // Unknown names are ignored; found ones are renamed and made browsable.
            if (client == null) return;
            client.SetDisplayName(displayName);
            client.SetIsBrowsable(true);
        }

        /// <summary>
        /// Inverse of the decoders: high byte is config's upper nibble plus the index of
        /// options[0]; low byte ORs later indexes shifted by FieldShift. Config 0x50, indexes 2, 1
        /// (shift 0), 3 (shift 2) give 0x520D.
        /// </summary>
        public static UInt16 GetSensorConfig(List<OptionDef> listOfOptions, string[] options, byte config)
        {
            UInt16 bfData = (UInt16)listOfOptions[0].Options.IndexOf(options[0]);

            bfData = (UInt16)((config & 0xf0) | (byte)bfData);

            byte commData = 0;
            for (int i = 1; i < listOfOptions.Count; ++i)
            {
                var index = listOfOptions[i].Options.IndexOf(options[i]);
                commData |= (byte)(index << listOfOptions[i].FieldShift);
            }

            bfData = (UInt16)(bfData << 8 | commData);

            return bfData;
        }

        /// <summary>
        /// Allows extra property names but needs an item source per definition.
        /// </summary>
        public static void UpdateAvailableOptions(List<OptionDef> listOfOptions, UserDefinedItemSource[] itemSourceTypes, string[] options, DynamicCustomTypeDescriptor descripter)
        {
            if (listOfOptions.Count > options.Length)
            {
                throw new Exception("Unable update option list, input counts doesn't match");
            }

            for (int i = 0; i < listOfOptions.Count; ++i)
            {
                itemSourceTypes[i].Clear();

                foreach (var item in listOfOptions[i].Options)
                {
                    // Placeholders are hidden here but keep their Options index, which encoding
                    // relies on.
                    if (!String.IsNullOrEmpty(item))
                        itemSourceTypes[i].AddItem(item);
                }

                if (!String.IsNullOrEmpty(listOfOptions[i].Name))
                {
                    SetPropertyDisplayName(descripter, options[i], listOfOptions[i].Name);
                }
            }
        }

        public static void SetSelectedOptions(List<OptionDef> listOfOptions, byte dataByte, params String[] options)
        {
            if (listOfOptions.Count != options.Length)
            {
                throw new Exception("Unable update option list, input counts doesn't match");
            }

            for (int i = 0; i < listOfOptions.Count; ++i)
            {
                // Results go into the options array itself, so callers see them only by passing an
                // array.
                options[i] = GetSelectedOption(listOfOptions[i], dataByte);
            }
        }
    }
}
