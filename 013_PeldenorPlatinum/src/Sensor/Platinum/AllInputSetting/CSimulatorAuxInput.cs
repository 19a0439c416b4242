/*
 * Stores the settings for a simulated auxiliary input: a mode and a rate as ushorts, and an
 * adjustment, a maximum, a minimum and four coefficients C0 to C3 as floats. The properties only
 * pass values to and from their fields, so the object is a settings container and runs no
 * simulation itself.
 */
namespace Peldenor.Platinum
{
    public class CSimulatorAuxInput
    {
        private ushort _sim_aux_input_mode;
        private ushort _sim_aux_input_rate;
        private float _sim_aux_input_adj;
        /// <summary>
        /// Maximum and minimum are stored independently, and nothing here checks that the minimum
        /// is below the maximum.
        /// </summary>
        private float _sim_aux_input_max;
        private float _sim_aux_input_min;
        /// <summary>
        /// The four coefficients are kept as separate fields rather than an array, and each starts
        /// at 0.0f.
        /// </summary>
        private float _sim_aux_input_c0;
        private float _sim_aux_input_c1;
        private float _sim_aux_input_c2;
        private float _sim_aux_input_c3;

        #region Public Methods
        public ushort SIM_AUX_INPUT_MODE
        {
            get { return _sim_aux_input_mode; }
            set { _sim_aux_input_mode = value; }
        }
        public ushort SIM_AUX_INPUT_RATE
        {
            get { return _sim_aux_input_rate; }
            set { _sim_aux_input_rate = value; }
        }
        public float SIM_AUX_INPUT_ADJ
        {
            get { return _sim_aux_input_adj; }
            set { _sim_aux_input_adj = value; }
        }
        public float SIM_AUX_INPUT_MAX
        {
            get { return _sim_aux_input_max; }
            set { _sim_aux_input_max = value; }
        }
        public float SIM_AUX_INPUT_MIN
        {
            get { return _sim_aux_input_min; }
            set { _sim_aux_input_min = value; }
        }
        public float SIM_AUX_INPUT_C0
        {
            get { return _sim_aux_input_c0; }
            set { _sim_aux_input_c0 = value; }
        }
        public float SIM_AUX_INPUT_C1
        {
            get { return _sim_aux_input_c1; }
            set { _sim_aux_input_c1 = value; }
        }
        public float SIM_AUX_INPUT_C2
        {
            get { return _sim_aux_input_c2; }
            set { _sim_aux_input_c2 = value; }
        }
        public float SIM_AUX_INPUT_C3
        {
            get { return _sim_aux_input_c3; }
            set { _sim_aux_input_c3 = value; }
        }
        #endregion
    }
}
