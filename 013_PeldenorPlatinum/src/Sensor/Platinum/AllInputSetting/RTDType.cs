/*
 * Pairs an RTD wire setting with an RTD type in one view model.
 */
using Peldenor.UISupport;

namespace Peldenor.Platinum
{
    public class RTDType : ViewModel
    {
        public RTD_Wires Wire { get; set; }
        public RTD_Type Type { get; set; }
    }
}
