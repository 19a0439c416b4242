using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// What the workspace shows: the device screens, or the loading panel while devices are probed.
    /// </summary>
    public enum Mode
    {
        Device,
        Loading
    }

    /// <summary>
    /// The data-log extraction of the selected device: its extraction options, the running extraction and the plot of
    /// the data extracted (DeviceHistoricData).
    /// </summary>
    public class DataViewModel : ViewModel
    {
        private static DataViewModel _instance;
        private DeviceViewModel _device;
        private DataExtractViewModel _extractViewModel;
        private CancellationTokenSource _extractToken;
        private MyPlotModel _historicPlot;
        private int _plottedPoints;

        public static DataViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The extraction options of the selected device (null when it has no data log).
        /// </summary>
        public DataExtractViewModel ExtractViewModel
        {
            get { return _extractViewModel; }
            set { SetProperty(ref _extractViewModel, value); }
        }

        /// <summary>
        /// The extracted data of the selected device, a line per channel with the log's events (null until it has some).
        /// </summary>
        public MyPlotModel HistoricPlot
        {
            get { return _historicPlot; }
            set { SetProperty(ref _historicPlot, value); }
        }

        public bool IsExtracting
        {
            get { return _extractToken != null; }
        }

        public void SetDeviceViewModel(DeviceViewModel dvm)
        {
            if (ReferenceEquals(_device, dvm))
                return;

            StopExtract();
            _device = dvm;
            ExtractViewModel = dvm != null && dvm.SupportDataExtract ? dvm.GetDeviceDataExtractViewMode(StartExtract) : null;
            _plottedPoints = 0;
            HistoricPlot = null;
        }

        /// <summary>
        /// Plots the device's extracted data again when it has changed (the workspace calls it on every refresh, as an
        /// extraction fills DeviceHistoricData in the background).
        /// </summary>
        public void RefreshHistoricPlot()
        {
            var data = _device?.DeviceHistoricData?.ToList();
            int points = data?.Sum(qq => qq.Points.Count + qq.Annotations.Count) ?? 0;
            if (points == _plottedPoints)
                return;
            _plottedPoints = points;
            if (points == 0)
            {
                HistoricPlot = null;
                return;
            }

            var pm = new PlotModel();
            pm.Axes.Add(new DateTimeAxis { Position = AxisPosition.Bottom });
            pm.Axes.Add(new LinearAxis { Position = AxisPosition.Left });
            foreach (var collection in data)
            {
                var series = new LineSeries { Title = collection.Name };
                lock (collection)
                {
                    series.Points.AddRange(collection.Points);
                    foreach (var a in collection.Annotations)
                        pm.Annotations.Add(new PointAnnotation { X = a.X, Y = a.Y, Shape = a.Shape, StrokeThickness = a.StrokeThickness, Fill = a.Fill, ToolTip = a.ToolTip });
                }
                pm.Series.Add(series);
            }
            HistoricPlot = new MyPlotModel(pm) { YMin = data.Min(qq => qq.MinValue), YMax = data.Max(qq => qq.MaxValue) };
        }

        /// <summary>
        /// Runs the device's extraction with these settings (the extraction options call it).
        /// </summary>
        public void StartExtract(DataExtractionSetting setting)
        {
            var device = _device;
            if (device == null)
                return;

            StopExtract();
            var token = new CancellationTokenSource();
            _extractToken = token;
            OnPropertyChanged(nameof(IsExtracting));
            Task.Run(() =>
            {
                try
                {
                    device.ExtractData(setting, token.Token);
                }
                catch (Exception ex)
                {
                    device.UILogger?.LogError("ExtractData", ex.Message + "\r\n" + ex.StackTrace);
                }
                finally
                {
                    if (Interlocked.CompareExchange(ref _extractToken, null, token) == token)
                        OnPropertyChanged(nameof(IsExtracting));
                }
            });
        }

        public void StopExtract()
        {
            var token = Interlocked.Exchange(ref _extractToken, null);
            if (token == null)
                return;
            token.Cancel();
            OnPropertyChanged(nameof(IsExtracting));
        }
    }

    /// <summary>
    /// Knows the device the user works with and tells the previous one when another is selected.
    /// </summary>
    public class DeviceViewModelHelper
    {
        private static DeviceViewModelHelper _instance;

        public static DeviceViewModelHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceViewModelHelper();
                }
                return _instance;
            }
        }

        public DeviceViewModel ActiveDeviceViewModel { get; private set; }

        public void SetActiveDeviceViewModel(DeviceViewModel dvm)
        {
            var previous = ActiveDeviceViewModel;
            ActiveDeviceViewModel = dvm;
            if (previous != null && !ReferenceEquals(previous, dvm))
                previous.HandleDeselectEvent();
        }
    }
}
