/*
 * Plain holder for two int values and three float HW values, each 0 until assigned.
 */
namespace Peldenor.Platinum
{
    public class AnnunciatorConfiguration
    {
        public int Mode { get; set; }
        public int State { get; set; }
        public float HW_1 { get; set; }
        public float HW_2 { get; set; }
        public float HW_3 { get; set; }


    }
}
