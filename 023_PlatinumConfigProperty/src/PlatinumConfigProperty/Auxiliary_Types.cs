/*
 * Same four range names and values as AuxiliaryProcessRange, as a separate type.
 */
namespace Peldenor.Configuration.Platinum
{
    public enum Auxiliary_Types
    {
        AUXILIARY_4_20_MA,
        AUXILIARY_0_24_MA,
        AUXILIARY_0_10_V,
        AUXILIARY_0_1_V
    }
}
