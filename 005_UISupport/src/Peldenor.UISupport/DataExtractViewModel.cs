using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using Peldenor.Sensor.SmartSensor;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Peldenor.UISupport
{
    /// <summary>
    /// The data of one channel read from a device log: points (time, value) and event annotations.
    /// </summary>
    public class DataCollection
    {
        public string Name { get; set; }

        public string MeasurementType { get; set; }

        public List<DataPoint> Points { get; set; } = new List<DataPoint>();

        public List<PointAnnotation> Annotations { get; set; } = new List<PointAnnotation>();

        public double MaxValue { get; set; } = double.MinValue;

        public double MinValue { get; set; } = double.MaxValue;
    }

    /// <summary>
    /// Collects the data a device extracts from its log into DataCollections (one per channel), for the charts.
    /// Devices with a data log derive their extraction options from it.
    /// </summary>
    public class DataExtractViewModel : ViewModel
    {
        private static DataExtractViewModel _instance;
        private bool _showExtractOptions = true;

        private static readonly MarkerType[] shapes = { MarkerType.Plus, MarkerType.Circle, MarkerType.Square, MarkerType.Diamond, MarkerType.Cross, MarkerType.Triangle };
        private static readonly OxyColor[] colors = { OxyColors.Blue, OxyColors.Brown, OxyColors.CadetBlue, OxyColors.Red, OxyColors.DarkBlue, OxyColors.Black };

        public static DataExtractViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DataExtractViewModel();
                return _instance;
            }
        }

        /// <summary>
        /// The device whose log is extracted.
        /// </summary>
        public DeviceViewModel DeviceViewModel { get; set; }

        /// <summary>
        /// Sets the device up for an extraction and reads the range it offers.
        /// </summary>
        public virtual void PrepareExtraction()
        {
        }

        public bool ShowExtractOptions
        {
            get { return _showExtractOptions; }
            set { SetProperty(ref _showExtractOptions, value); }
        }

        /// <summary>
        /// Adds a value at a time to the channel of that name.
        /// </summary>
        public void SetDataPoint(ObservableCollection<DataCollection> data, string name, double value, DateTime time)
        {
            var collection = data?.FirstOrDefault(qq => qq.Name == name);
            if (collection == null || double.IsNaN(value))
                return;

            lock (collection)
            {
                collection.Points.Add(new DataPoint(DateTimeAxis.ToDouble(time), value));
                collection.MaxValue = Math.Max(collection.MaxValue, value);
                collection.MinValue = Math.Min(collection.MinValue, value);
            }
        }

        /// <summary>
        /// Marks a device event (a log record time, seconds since 2000) on every channel, with a marker shape and colour by index.
        /// </summary>
        public void PreparedAnnotation(ObservableCollection<DataCollection> data, uint time, string text, int shape, int color)
        {
            if (data == null)
                return;

            double x = DateTimeAxis.ToDouble(DateTime.Parse(SSUtil.ConvertValueToDateTime(time)));
            foreach (var collection in data)
            {
                lock (collection)
                {
                    double y = collection.Points.Count > 0 ? collection.Points.Last().Y : 0;
                    collection.Annotations.Add(new PointAnnotation
                    {
                        X = x,
                        Y = y,
                        Shape = shapes[shape % shapes.Length],
                        StrokeThickness = 1,
                        Fill = colors[color % colors.Length],
                        ToolTip = text
                    });
                }
            }
        }
    }
}
