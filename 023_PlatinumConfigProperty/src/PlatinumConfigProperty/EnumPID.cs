/*
 * PID setting addresses: enable and action at 672 and 673, then fields two apart from 674 to 690.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum EnumPID
    {
        PID_ADAPTIVE_CONTROL_ENABLE = 672,
        PID_ACTION = 673,
        PID_AUTOTUNE_TIMEOUT = 674,
        PID_P_ = 676,
        PID_I_ = 678,
        PID_D_ = 680,
        PID_PERCENT_LOW = 682,
        PID_PERCENT_HIGH = 684,
        PID_MAX_RATE = 686,
        PID_STABILITY_TIMEOUT = 688,
        PID_STABILITY_RATE = 690
    }
    
}
