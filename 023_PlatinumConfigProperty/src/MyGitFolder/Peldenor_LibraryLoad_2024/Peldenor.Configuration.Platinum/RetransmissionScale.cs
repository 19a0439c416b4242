/*
 * Holds two reading/output pairs for retransmission scaling of one output, stored as floats at
 * offsets +10 (Reading1), +12 (Output1), +14 (Reading2) and +16 (Output2) from the base register
 * it shares with OutputViewModel. The constructor reads all four once. After that, each getter
 * returns the cached field passed through ToFloat with the precision, and each setter writes the
 * device before updating the field and raising change notification. Nothing here checks that the
 * two readings differ or that the outputs fall within any range.
 */
namespace Peldenor.Configuration.Platinum
{
    using Peldenor;
    using Peldenor.UISupport;
    using System.ComponentModel;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    [DisplayName("Retransmission Scale"), DefaultProperty("Reading1"), TypeConverter(typeof(ExpandableObjectConverter))]
    public class RetransmissionScale : ViewModel
    {
        private DeviceViewModel _dvm;
        private int _baseReg;
        private int _precision;
        private float _reading1;
        private float _reading2;
        private float _output1;
        private float _output2;

        /// <summary>
        /// All four values are read on construction, so each new instance reflects the device's
        /// current settings; OutputViewModel creates a new one whenever RETRANS is applied to an
        /// analog output.
        /// </summary>
        public RetransmissionScale(DeviceViewModel dvm, int precision, int baseRegister)
        {
            this._dvm = dvm;
            this._precision = precision;
            this._baseReg = baseRegister;
            // Readings and outputs are interleaved in register order, so Reading1 at +10 pairs
            // with Output1 at +12, and Reading2 at +14 with Output2 at +16.
            this._dvm.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 10), out this._reading1, 0, 0);
            this._dvm.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 14), out this._reading2, 0, 0);
            this._dvm.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 12), out this._output1, 0, 0);
            this._dvm.Proxy.Read<MB_Output_Registers, float>((MB_Output_Registers) (this._baseReg + 0x10), out this._output2, 0, 0);
        }

        /// <summary>
        /// Serves as the collapsed summary when this object is shown through
        /// ExpandableObjectConverter; the values come from the getters, so they appear after
        /// ToFloat.
        /// </summary>
        public override string ToString()
        {
            object[] args = new object[] { this.Reading1, this.Output1, this.Reading2, this.Output2 };
            return string.Format("Reading1: {0}, Output1: {1}, Reading2: {2}, Output2: {3}", args);
        }

        [Description("The output signal that corresponds to the process value Reading1"), PropertyOrder(3)]
        public float Output1
        {
            get
            {
                return this._output1.ToFloat(this._precision);
            }
            set
            {
                // Normalized with ToFloat before the write, so the device and the cached field
                // hold the same value; the other three setters follow the same pattern.
                value = value.ToFloat(this._precision);
                this._dvm.Proxy.Write<int, float>(this._baseReg + 12, value, 0);
                base.SetProperty<float>(ref this._output1, value, null);
            }
        }

        [Description("The output signal that corresponds to the process value Reading2"), PropertyOrder(4)]
        public float Output2
        {
            get
            {
                return this._output2.ToFloat(this._precision);
            }
            set
            {
                value = value.ToFloat(this._precision);
                this._dvm.Proxy.Write<int, float>(this._baseReg + 0x10, value, 0);
                base.SetProperty<float>(ref this._output2, value, null);
            }
        }

        [PropertyOrder(1), Description("Process reading1; the process reading that corresponds to the output signal Output1")]
        public float Reading1
        {
            get
            {
                return this._reading1.ToFloat(this._precision);
            }
            set
            {
                value = value.ToFloat(this._precision);
                // Writing the device before SetProperty means an exception from Write leaves the
                // cached reading unchanged.
                this._dvm.Proxy.Write<int, float>(this._baseReg + 10, value, 0);
                base.SetProperty<float>(ref this._reading1, value, null);
            }
        }

        [Description("Process reading2; the process reading that corresponds to the output signal Output2"), PropertyOrder(2)]
        public float Reading2
        {
            get
            {
                return this._reading2.ToFloat(this._precision);
            }
            set
            {
                value = value.ToFloat(this._precision);
                this._dvm.Proxy.Write<int, float>(this._baseReg + 14, value, 0);
                base.SetProperty<float>(ref this._reading2, value, null);
            }
        }
    }
}
