/*
 * Gathers an input scaling option, a list of input-to-reading scale points and a tare option into
 * one view model.
 */
using System.Collections.ObjectModel;
using Peldenor.Configuration.Platinum;
using Peldenor.UISupport;

namespace Peldenor.Platinum
{
    public class InputSettingViewModel : ViewModel
    {
        public InputScaleOption ScaleOption { get; set; }
        public ObservableCollection<ScalePoint> ScaleSetting { get; set; }
        public TAREOption TareOption { get; set; }

        public InputSettingViewModel()
        {
            // The list is created empty here, so callers can add points at once without a null
            // check.
            ScaleSetting = new ObservableCollection<ScalePoint>();
        }
    }

    public class ScalePoint : ViewModel
    {
        public float Input { get; set; }
        public float Reading { get; set; }
    }
}
