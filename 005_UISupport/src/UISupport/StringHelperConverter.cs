/*
 * Type converters that make the property grid show fixed drop-down lists. StringHelperConverter
 * picks its list from the name of the property being edited, and ParityConverter offers the Parity
 * values.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;


namespace Peldenor.UISupport
{
    public class StringHelperConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Exclusive standard values limit the grid to the listed entries, so free text cannot be
        /// typed in.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // DeviceAddress lists the serial ports present now, with duplicates removed. Any other
            // property name gets null, meaning no list.
            switch (context.PropertyDescriptor.Name)
            {
                case "DeviceAddress":
                    return new StandardValuesCollection(SerialPort.GetPortNames().Distinct().ToList());
                case "EndPointAddress":
                    return new StandardValuesCollection(Predefinitions.DefaultEndPoints.ToArray());
                case "BaudRate":
                    return new StandardValuesCollection(Predefinitions.BaudRate.ToArray());
                default:
                    return null; 
            }
        }
    }


    public class ParityConverter : TypeConverter
    {


        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Lists every Parity member except Space.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(Enum.GetValues(typeof(Parity))
                                                                      .Cast<Parity>()
                                                                      .Where(qq => !(qq.Equals(Parity.Space)))
                                                                      .Select(v => v).ToList());
        }
    }
}
