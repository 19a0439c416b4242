/*
 * Lists sensor model types with implicit values, UWPC 0 through UWTC_MWTC 8.
 */
namespace Peldenor.Sensor
{
    public enum UWTCSensorType
    {
        UWPC,
        UWPH,
        UWRH,
        UWIR,
        OMEGASCOPE,
        UWRTD,
        DPG409,
        HHF1000,
        UWTC_MWTC,
    }
}
