/*
 * Calibration methods backed by int, from None at 0 to ICEPoint at 3.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum CalibrationType : int
    {
        None = 0,
        SinglePoint,
        DualPoint,
        ICEPoint,
    }
}
