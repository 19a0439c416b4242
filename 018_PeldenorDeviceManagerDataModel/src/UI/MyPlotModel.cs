/*
 * Wraps an OxyPlot PlotModel for data binding. Setting YMin or YMax stores the value and copies it
 * to the axis at index 1, but only when a model is set and has at least two axes.
 */
using Peldenor.UISupport;
using OxyPlot;
using OxyPlot.Axes;

namespace Peldenor.DeviceManager
{
    public class MyPlotModel : ViewModel
    {
        private PlotModel _pm;

        private double _ymin;
        private double _ymax;
        public PlotModel PM
        {
            get
            {
                return _pm;
            }
            set
            {
                SetProperty(ref _pm, value);
            }
        }
        public double YMin
        {
            get
            {
                return _ymin;
            }
            set
            {
                SetProperty(ref _ymin, value);
                if (_pm != null && _pm.Axes.Count > 1)
                {
                    // Axes[1] is treated as the Y axis; with fewer axes the bound only stays in
                    // the field.
                    _pm.Axes[1].Minimum = value;
                }
            }
        }
        public double YMax
        {
            get
            {
                return _ymax;
            }
            set
            {
                SetProperty(ref _ymax, value);
                if (_pm != null && _pm.Axes.Count > 1)
                {
                    _pm.Axes[1].Maximum = value;
                }
            }
        }

        public MyPlotModel(PlotModel pm)
        {
            PM = pm;
        }

    }
}
