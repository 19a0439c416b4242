/*
 * Contract for a view model with an enable flag and a GetPrecision result.
 */
namespace Peldenor.Configuration.Platinum
{
    public interface INumericUpdownViewModel
    {
        bool IsEnabled { get; set; }
        int GetPrecision();
    }
}
