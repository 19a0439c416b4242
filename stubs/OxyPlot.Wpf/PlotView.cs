// Stand-in for OxyPlot.Wpf.PlotView: a plain control holding an OxyPlot.Core PlotModel. It attaches itself to the
// model (so PlotModel.InvalidatePlot reaches it) and updates the model; it draws nothing (no renderer, tracker,
// zooming or panning).
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control, IPlotView
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView),
            new PropertyMetadata(null, (d, e) => ((PlotView)d).OnModelChanged((PlotModel)e.OldValue, (PlotModel)e.NewValue)));

        private readonly PlotController _controller = new PlotController();

        public PlotModel Model
        {
            get { return (PlotModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public PlotModel ActualModel => Model;

        Model IView.ActualModel => Model;

        public IController ActualController => _controller;

        public OxyRect ClientArea => new OxyRect(0, 0, ActualWidth, ActualHeight);

        private void OnModelChanged(PlotModel oldModel, PlotModel newModel)
        {
            ((IPlotModel)oldModel)?.AttachPlotView(null);
            ((IPlotModel)newModel)?.AttachPlotView(this);
            InvalidatePlot(true);
        }

        /// <summary>Updates the model (its series read their data again when updateData is true).</summary>
        public void InvalidatePlot(bool updateData = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new System.Action(() => InvalidatePlot(updateData)));
                return;
            }
            var model = (IPlotModel)Model;
            if (model != null)
            {
                lock (Model.SyncRoot)
                    model.Update(updateData);
            }
        }

        public void HideTracker()
        {
        }

        public void ShowTracker(TrackerHitResult trackerHitResult)
        {
        }

        public void HideZoomRectangle()
        {
        }

        public void ShowZoomRectangle(OxyRect rectangle)
        {
        }

        public void SetCursorType(CursorType cursorType)
        {
        }

        public void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
