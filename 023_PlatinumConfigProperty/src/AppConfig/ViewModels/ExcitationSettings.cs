/*
 * Presents the excitation voltage as a property-grid entry whose value is an option Name, while
 * the device register holds the ExcitationVoltage enum value. Reading maps register → enum name →
 * option Code → option Name. Writing reverses this: Name → Code → enum parse → register. The two
 * IComboxCollectionViewModel methods give the combo editor the option list and the index of the
 * current name.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Peldenor.UISupport;
using Peldenor.Sensor;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Excitation Settings
    /// </summary>
    [DisplayName("Excitation")]
    [DefaultProperty("Excitation")]
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ExcitationSettings : ViewModel, IComboxCollectionViewModel
    {
        /// <summary>
        /// excitation voltage options
        /// </summary>
        internal ObservableObjects Excitations
        {
            // A new option collection is created on every access, so each lookup below builds its
            // own list.
            get { return PlatinumUIHelper.CreateExcitationVoltage(); }
        }

        /// <summary>
        /// device viewmodel
        /// </summary>
        private DeviceViewModel _dvm;

        /// <summary>
        /// excitation configuration string
        /// </summary>
        private string _excitation;

        /// <summary>
        /// excitation configuration
        /// </summary>
        [DisplayName("Voltage")]
        [Description("5V, 10V, 12V, 24V, 0V(Excitation off)")]
        [Editor(typeof(PlatinumPropertyCombox), typeof(PlatinumPropertyCombox))]
        public string Excitation
        {
            get { return _excitation; }
            set
            {
                ExcitationVoltage eMode;
                // First() throws InvalidOperationException when the value matches no option Name.
                // A Code that doesn't parse as an ExcitationVoltage leaves both device and
                // property unchanged.
                if (Enum.TryParse(Excitations.Where(qq => ((ObjectCodeName)qq).Name.Equals(value))
                    .Select(ss => ((ObjectCodeName)ss).Code).First(), out eMode))
                {
                    _dvm.Proxy.Write<PlatinumRegisters, ushort>(PlatinumRegisters.EXCITATION_VOLTAGE, (ushort)eMode);
                    SetProperty(ref _excitation, value);
                }
            }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public ExcitationSettings(DeviceViewModel dvm)
        {
            _dvm = dvm;

            ushort e;
            // Reads the register with a length argument of 2. A value that isn't a defined enum
            // member gives a null name, and _excitation ends up null.
            _dvm.Proxy.Read<PlatinumRegisters, ushort>(PlatinumRegisters.EXCITATION_VOLTAGE, out e, 2);

            string Voltage = Enum.GetName(typeof(ExcitationVoltage), e);
            _excitation = Excitations.Where(qq => ((Peldenor.UISupport.ObjectCodeName)qq).Code.Equals(Voltage))
                .Select(ss => ((Peldenor.UISupport.ObjectCodeName)ss).Name).FirstOrDefault();
        }

        /// <summary>
        /// return combo index
        /// </summary>
        public int GetSelectedIndex(string propName, string propValue)
        {
            if (propName.Equals("Excitation"))
            {
                // An unknown value passes null to FindObject. The result for that case depends on
                // FindObject; any other property name returns -1.
                var collection = Excitations.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                    .FirstOrDefault() as ObjectCodeName;
                return Excitations.FindObject(collection);
            }
            return -1;
        }

        /// <summary>
        /// create object
        /// </summary>
        public ObservableObjects CreateObjectCollection(string propName, string propValue)
        {
            // The list is returned only for the Excitation property and only when the value is an
            // existing option Name; otherwise the result is null.
            if (propName.Equals("Excitation") && Excitations.Where(qq => ((ObjectCodeName)qq).Name.Equals(propValue))
                .FirstOrDefault() != null)
            {
                return Excitations;
            }

            return null;
        }

        /// <summary>
        /// ToString override
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
