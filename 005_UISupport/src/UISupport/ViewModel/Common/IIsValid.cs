/*
 * Requires implementers to supply an integer precision through one method.
 */
namespace Peldenor.UISupport
{
    public interface INumericUpdownViewModel
    {
        int GetPrecision();
    }

}
