// Stand-in for OxyPlot.Wpf.PlotView: a control showing an OxyPlot.Core PlotModel. It attaches itself to the model
// (so PlotModel.InvalidatePlot reaches it), updates the model and draws it with OxyPlot's own layout through a WPF
// drawing context (WpfRenderContext.cs). No tracker, zooming or panning with the mouse.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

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

        /// <summary>Updates the model (its series read their data again when updateData is true) and redraws.</summary>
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
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
            var model = (IPlotModel)Model;
            if (model == null || ActualWidth <= 0 || ActualHeight <= 0)
                return;
            var context = new WpfRenderContext(drawingContext, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            lock (Model.SyncRoot)
                model.Render(context, ClientArea);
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
