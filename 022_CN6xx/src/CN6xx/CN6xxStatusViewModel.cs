/*
 * Ties the device view model to the shared status base class; Refresh has an empty body and does
 * not call the base.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.CN6xx
{
    public class CN6xxStatusViewModel : StatusViewModel
    {
        public CN6xxStatusViewModel(CN6xxDeviceViewModel vm) : base(vm)
        {
        }

        public override void Refresh()
        {
        }
    }
}
