/*
 * Holds the auxiliary-input settings, two 16-bit values followed by seven floats, each behind a
 * plain get/set property. Nothing is derived from the values, and the class applies no ranges and
 * no relation between fields. No constructor is shown, so a new instance starts with every field
 * at zero. The layout matches the simulator-input class member for member.
 */
using System;

namespace Peldenor.Configuration.Platinum
{
    public class CSimulatorAuxInput
    {
        private UInt16 _sim_aux_input_mode;

        public UInt16 SIM_AUX_INPUT_MODE
        {
            get { return _sim_aux_input_mode; }
            set { _sim_aux_input_mode = value; }
        }

        private UInt16 _sim_aux_input_rate;

        public UInt16 SIM_AUX_INPUT_RATE
        {
            get { return _sim_aux_input_rate; }
            set { _sim_aux_input_rate = value; }
        }

        private float _sim_aux_input_adj;

        public float SIM_AUX_INPUT_ADJ
        {
            get { return _sim_aux_input_adj; }
            set { _sim_aux_input_adj = value; }
        }

        /// <summary>
        /// MAX and MIN are stored independently and their order is never checked, so a pair such as
        /// MAX 1.0 and MIN 5.0 is kept as written.
        /// </summary>
        private float _sim_aux_input_max;

        public float SIM_AUX_INPUT_MAX
        {
            get { return _sim_aux_input_max; }
            set { _sim_aux_input_max = value; }
        }

        private float _sim_aux_input_min;

        public float SIM_AUX_INPUT_MIN
        {
            get { return _sim_aux_input_min; }
            set { _sim_aux_input_min = value; }
        }

        /// <summary>
        /// The four floats C0 to C3 are separate fields; setting one leaves the others unchanged,
        /// and each keeps about seven significant digits.
        /// </summary>
        private float _sim_aux_input_c0;

        public float SIM_AUX_INPUT_C0
        {
            get { return _sim_aux_input_c0; }
            set { _sim_aux_input_c0 = value; }
        }

        private float _sim_aux_input_c1;

        public float SIM_AUX_INPUT_C1
        {
            get { return _sim_aux_input_c1; }
            set { _sim_aux_input_c1 = value; }
        }

        private float _sim_aux_input_c2;

        public float SIM_AUX_INPUT_C2
        {
            get { return _sim_aux_input_c2; }
            set { _sim_aux_input_c2 = value; }
        }

        private float _sim_aux_input_c3;

        public float SIM_AUX_INPUT_C3
        {
            get { return _sim_aux_input_c3; }
            set { _sim_aux_input_c3 = value; }
        }

    }
}
