/*
 * Input addresses: current value at 640, sensor settings consecutive from 642 to 647, and the
 * reading filter constant at 655.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumInput
    {
        CURRENT_INPUT_VALUE = 640, 
        INPUT_SENSOR = 642, 
        TC_TYPE = 643, 
        RTD_WIRE = 644,
        RTD_ACRV_OHM_TYPE = 645, 
        THERMISTOR_VALUE = 646, 
        PROCESS_RANGE = 647, 
        READING_FILTER_CONSTANT = 655 
    }
}
