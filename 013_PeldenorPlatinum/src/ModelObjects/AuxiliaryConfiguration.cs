/*
 * Holds sixteen float settings with no logic: four blocks share one layout of RD1, IN1, RD2 and
 * IN2, and differ only in the middle of each name.
 */
namespace Peldenor.Platinum
{
    public class AuxiliaryConfiguration
    {
        /// <summary>
        /// Each value is 0 until assigned, and nothing compares the 1 and 2 values, so any order or
        /// equal pair is kept as given.
        /// </summary>
        public float AUXILIARY_4_20_RD1 { get; set; }
        public float AUXILIARY_4_20_IN1 { get; set; }
        public float AUXILIARY_4_20_RD2 { get; set; }
        public float AUXILIARY_4_20_IN2 { get; set; }


        public float AUXILIARY_0_24_RD1 { get; set; }
        public float AUXILIARY_0_24_IN1 { get; set; }
        public float AUXILIARY_0_24_RD2 { get; set; }
        public float AUXILIARY_0_24_IN2 { get; set; }


        public float AUXILIARY_0_10_RD1 { get; set; }
        public float AUXILIARY_0_10_IN1 { get; set; }
        public float AUXILIARY_0_10_RD2 { get; set; }
        public float AUXILIARY_0_10_IN2 { get; set; }


        public float AUXILIARY_0_1_RD1 { get; set; }
        public float AUXILIARY_0_1_IN1 { get; set; }
        public float AUXILIARY_0_1_RD2 { get; set; }
        public float AUXILIARY_0_1_IN2 { get; set; }
    }
}
