/*
 * Lists measurement channels from the MongoDB "Measurements_Meta" collection, with a point count
 * for each, and lets the user filter them, plot the chosen channels over a time range with OxyPlot
 * and delete whole channels. Outliers can be found in the plotted series either automatically or
 * by manual thresholds. They are removed from the plot at once, recorded in _outLiers and deleted
 * from the database only when saved. Each channel's points live in a collection named
 * Device_Source_Channel_Measurements, and that name also serves as the series title and the
 * _outLiers key. _outLiers is created in BtnApplyTime_Click, so a plot must be applied before
 * either detection handler or save runs.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// DataCleaningWin.xaml 的交互逻辑
    /// </summary>
    public partial class DataCleaningWin : Window
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public ObservableCollection<Measurement> DataPoints { get; set; }
        public string Path { get; set; }
        public PlotModel PModel { get; set; }
        public CollectionViewSource ItemsToShow = new CollectionViewSource();

        public List<Measurement> SelectedDataPoints;
        /// <summary>
        /// Maps a series title, which is a data collection name, to the points removed from that
        /// series. BtSave_Click deletes them from that collection by matching T against each
        /// point's X.
        /// </summary>
        private Dictionary<string, List<DataPoint>> _outLiers;
        public DataCleaningWin()
        {
            InitializeComponent();
            EndTime = DateTime.Now;
            // By default the plotted range is the 24 hours before the window opened.
            StartTime = EndTime - (new TimeSpan(24, 0, 0));
            PModel = new PlotModel();
            PModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Left });
            PModel.Axes.Add(new LinearAxis() { Position = AxisPosition.Bottom });
            PModel.PlotMargins = new OxyThickness(30, 0, 0, 0);
            // Bindings in the window's XAML resolve against this instance, so PModel, StartTime
            // and EndTime are reachable from it.
            DataContext = this;
            SelectedDataPoints = new List<Measurement>();
        }

        /// <summary>
        /// init time picker and plot
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Nothing is loaded unless the window was opened with an owner.
            if (Owner == null)
                return;
            // A label shows in place of the grid until the background load finishes.
            dataGrid.Visibility = Visibility.Collapsed;
            gdLabel.Visibility = Visibility.Visible;
            await UpdateDataPoints();
        }

        private async Task UpdateDataPoints()
        {
            var factory = new TaskFactory();
            // The database reads run on a pool thread. Control updates must go back through the
            // dispatcher below.
            await factory.StartNew(() =>
            {
                DataPoints = new ObservableCollection<Measurement>();
                // Reads every metadata document without _id and FirstTimeStamp. Each result is a
                // BsonDocument that is deserialized into a Measurement one at a time.
                var measCollection = MainWindow.MongoDB.GetCollection<Measurement>("Measurements_Meta").Find(new BsonDocument())
                 .Project(Builders<Measurement>.Projection.Exclude("_id").Exclude("FirstTimeStamp"));

                foreach (BsonDocument document in measCollection.ToList())
                {
                    Measurement item = BsonSerializer.Deserialize<Measurement>(document);
                    // LastTimeStamp holds UTC ticks. It is shown in local time using the general
                    // "G" date format.
                    var lastUpdate = new DateTime(item.LastTimeStamp, DateTimeKind.Utc);
                    item.LastUpdate = lastUpdate.ToLocalTime().ToString("G");
                    try
                    {
                        var dbc = MainWindow.MongoDB.GetCollection<BsonDocument>(item.Device + "_" + item.Source + "_" + item.Channel + "_Measurements");
                        // Counts every document in the channel's data collection. Any failure
                        // leaves the count at 0 instead of stopping the load.
                        item.TotalDataPoints = (int)dbc.CountDocuments(new BsonDocument());
                    }
                    catch
                    {
                        item.TotalDataPoints = 0;
                    }
                    DataPoints.Add(item);

                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    dataGrid.ItemsSource = DataPoints;
                    dataGrid.Visibility = Visibility.Visible;
                    gdLabel.Visibility = Visibility.Collapsed;
                });
            });

        }
        private void BtnSearch_Click(object sender, RoutedEventArgs e)
        {
            UpdateDisplayList();
        }
        private void UpdateDisplayList()
        {
            // An empty filter restores the full list.
            if (String.IsNullOrEmpty(tbFilter.Text))
            {
                dataGrid.ItemsSource = DataPoints;
                return;
            }
            // Contains is a case-sensitive substring test, so "abc" does not match a device named
            // "ABC".
            var searchList = DataPoints.Where(o => o.Device.Contains(tbFilter.Text) || o.Name.Contains(tbFilter.Text) || o.Type.Contains(tbFilter.Text));
            dataGrid.ItemsSource = new ObservableCollection<Measurement>(searchList);
        }

        private void BtnApplyTime_Click(object sender, RoutedEventArgs e)
        {
            // Only the channels selected now are plotted; earlier series are discarded.
            PModel.Series.Clear();
            foreach (var item in dataGrid.SelectedItems)
            {
                Measurement selectedData = item as Measurement;
                var seriesName = selectedData.Device + "_" + selectedData.Source + "_" + selectedData.Channel + "_Measurements";
                var coll = MainWindow.MongoDB.GetCollection<TimeValuePair>(seriesName);
                var builder = Builders<TimeValuePair>.Filter;
                // Both bounds are inclusive. The local picker times are converted to UTC ticks to
                // match how T is stored.
                var filter = builder.Gte(x => x.T, StartTime.ToUniversalTime().Ticks) &
                    builder.Lte(x => x.T, EndTime.ToUniversalTime().Ticks);
                var documents = coll.Find(filter).Project(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList();
                var sTemp = new LineSeries() { Title = seriesName };
                foreach (BsonDocument document in documents)
                {
                    TimeValuePair item2 = BsonSerializer.Deserialize<TimeValuePair>(document);
                    // The X axis is raw tick counts, which are the same values that T holds in the
                    // database.
                    sTemp.Points.Add(new DataPoint(item2.T, item2.V));
                }
                PModel.Series.Add(sTemp);
            }
            PModel.InvalidatePlot(true);
            // temp data for plotting, without data later to be cleaned.
            _outLiers = new Dictionary<string, List<DataPoint>>();
        }

        private void BtnDeleteDataPoints_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("The selected data will be permenantly deleted from database. Do you want to proceed?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            var metaColl = MainWindow.MongoDB.GetCollection<BsonDocument>("Measurements_Meta");
            var dataCollList = new List<Measurement>();
            // The selection is copied first, so removing items from DataPoints and resetting
            // ItemsSource below does not change the collection being looped over.
            foreach (var item in dataGrid.SelectedItems)
            {
                dataCollList.Add(item as Measurement);
            }
            foreach (Measurement item in dataCollList)
            {
                try
                {
                    // Drops the channel's entire data collection, then deletes its metadata entry
                    // matched on Device, Source and Channel. If either step throws, the message is
                    // shown and the item is still removed from the list.
                    MainWindow.MongoDB.DropCollection(item.Device + "_" + item.Source + "_" + item.Channel + "_Measurements");
                    var filter = Builders<BsonDocument>.Filter.Eq("Device", item.Device) & 
                        Builders<BsonDocument>.Filter.Eq("Source", item.Source) &
                        Builders<BsonDocument>.Filter.Eq("Channel", item.Channel);
                    metaColl.DeleteOne(filter);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                DataPoints.Remove(item);
                UpdateDisplayList();
            }
        }

        private void BtnRunAlg_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in PModel.Series)
            {
                LineSeries series = item as LineSeries;
                var count = series.Points.Count;
                var start = 0;
                // Points are checked in batches of 10. For example, with 25 points the two full
                // batches cover indices 0–19, leaving start at 20, and the tail batch copies
                // count-1-start = 4 points, indices 20–23. With 30 points start reaches 30 and no
                // tail batch runs.
                var batchDPCount = 10;
                var sets = count / batchDPCount;
                List<DataPoint> toBeRemoved = new List<DataPoint>();
                for (int i = 0; i < sets; i++)
                {
                    var valueList = new DataPoint[batchDPCount];
                    series.Points.CopyTo(start, valueList, 0, batchDPCount);
                    start += batchDPCount;
                    toBeRemoved.AddRange(DetectOutlier(valueList.ToList()));
                }
                if (start < count - 1)
                {
                    var valueList = new DataPoint[count - 1 - start];
                    series.Points.CopyTo(start, valueList, 0, count - 1 - start);
                    toBeRemoved.AddRange(DetectOutlier(valueList.ToList()));
                }
                foreach (var point in toBeRemoved)
                {
                    // Each flagged point is removed by the first point with the same X.
                    var index = series.Points.FindIndex(new Predicate<DataPoint>(o => o.X == point.X));
                    series.Points.RemoveAt(index);
                }
                // Results are appended, so repeated runs on the same plot keep adding to the
                // pending deletions.
                if (_outLiers.ContainsKey(series.Title))
                {
                    _outLiers[series.Title].AddRange(toBeRemoved);
                }
                else
                {
                    _outLiers.Add(series.Title, toBeRemoved);
                }
                PModel.InvalidatePlot(true);
            }
        }

        private void BtSave_Click(object sender, RoutedEventArgs e)
        {
            // Save has nothing to do until some detection has run since the last plot.
            if (_outLiers == null || _outLiers.Count == 0)
            {
                MessageBox.Show("No outliers detected, nothing to save.");
                return;
            }
            if (MessageBox.Show("Outliers will be deleted from database, you can't recover these data. Do you want to proceed?", "Confirm", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            foreach (string seriesName in _outLiers.Keys)
            {
                var dataColl = MainWindow.MongoDB.GetCollection<BsonDocument>(seriesName);
                var filter = Builders<BsonDocument>.Filter;
                foreach (var point in _outLiers[seriesName])
                {
                    // Each recorded point deletes at most one document whose T equals the point's
                    // X.
                    var filter2 = filter.Eq("T", point.X);
                    dataColl.DeleteOne(filter2);
                }
            }
            MessageBox.Show("Outliers removed.");
        }

        /// <summary>
        /// outlier detection against the set without its MAX and MIN.
        /// Outlier = abs(value - mean) > 10 * sigma
        /// Sigma is the standard deviation of the set
        /// after the MAX and MIN have been removed.
        /// </summary>
        /// <param name="valuePairs"></param>
        /// <returns></returns>
        public List<DataPoint> DetectOutlier(List<DataPoint> valuePairs)
        {
            List<double> valueList = new List<double>();
            List<DataPoint> outlierPairs = new List<DataPoint>();
            // Two or fewer points never yield outliers, since removing the maximum and minimum
            // would leave nothing.
            if (valuePairs.Count <= 2)
            {
                return outlierPairs;
            }
            foreach (var dp in valuePairs) { valueList.Add(dp.Y); }
            var min = valueList.Min();
            var max = valueList.Max();
            var outliers = new List<double>();
            // Only the first occurrence of the maximum and of the minimum is removed; any
            // duplicates stay in the set used for sigma.
            var maxIndex = valueList.FindIndex(o => o == max);
            valueList.RemoveAt(maxIndex);
            var minIndex = valueList.FindIndex(o => o == min);
            valueList.RemoveAt(minIndex);

            // Example: for values 10, 10, 11, 10, 50, 9, removing 50 and 9 leaves mean 10.25 and
            // sigma 0.5. The threshold is then 5.000005, and |50 − 10.25| = 39.75 exceeds it, so
            // 50 is flagged while |10.25 − 9| = 1.25 is not.
            var sigma = StandardDeviation(valueList);
            var mean = valueList.Average();

            // When the remaining values are all equal, sigma is 0 and nothing is flagged.
            if (sigma == 0)
            {
                return outlierPairs;
            }
            if (Math.Abs(max - mean) > (10 * sigma) + 0.000005)
            {
                outliers.Add(max);
            }
            if (Math.Abs(mean - min) > (10 * sigma) + 0.000005)
            {
                outliers.Add(min);
            }
            foreach (double val in valueList)
            {
                // Writes a diagnostic line to the console whenever the batch maximum exceeds 30.
                // It does not affect the result.
                if (max > 30)
                {
                    System.Console.WriteLine($"{max}, {min}, {val - mean}, {3 * sigma}");
                }
                if (Math.Abs(val - mean) > (10 * sigma) + 0.000005)
                {
                    outliers.Add(val);
                }
            }
            foreach (var val in outliers)
            {
                // Returns every point in the batch whose Y equals a flagged value, once for each
                // time that value was flagged.
                outlierPairs.AddRange(valuePairs.FindAll(o => o.Y == val));
            }
            return outlierPairs;
        }

        public double StandardDeviation(List<double> valueList)
        {
            // Uses Welford's running update: mean is refined with each item, and sum accumulates
            // the squared deviations.
            double mean = 0;
            double sum = 0;
            int i = 1;
            // running mean
            foreach (var item in valueList)
            {
                var delta = item - mean;
                mean += delta / i;
                sum += delta * (item - mean);
                i++;
            }
            // After the loop, i is n + 1, so dividing by i − 2 gives the sample variance over n −
            // 1. For a single value this is 0/0, which is NaN; every comparison in DetectOutlier
            // is then false, and no outlier is reported.
            return Math.Sqrt(sum / (i - 2));
        }

        private void BtnManualClea_Click(object sender, RoutedEventArgs e)
        {

            // The dialog is modal, so its Mode, Low and High values are read only after it closes.
            var getParam = new ManualCleanParamWin() { Owner=this };
            getParam.ShowDialog();
            // A null or false result means the user cancelled, and nothing is changed.
            if (!getParam.DialogResult.HasValue || !getParam.DialogResult.Value) // cancel by user
            {
                return;
            }
            foreach (var item in PModel.Series)
            {
                LineSeries series = item as LineSeries;
                // The same thresholds are applied to every plotted series.
                List<DataPoint> outliers = GetOutlierManual(series.Points, getParam.Mode, getParam.Low, getParam.High);
                foreach (var point in outliers)
                {
                    var index = series.Points.FindIndex(new Predicate<DataPoint>(o => o.X == point.X));
                    series.Points.RemoveAt(index);
                }
                if (_outLiers.ContainsKey(series.Title))
                {
                    _outLiers[series.Title].AddRange(outliers);
                }
                else
                {
                    _outLiers.Add(series.Title, outliers);
                }
            }
            PModel.InvalidatePlot(true);
        }
        private List<DataPoint> GetOutlierManual(List<DataPoint> series, Mode mode, double low, double high)
        {
            switch (mode)
            {
                case Mode.Above:
                    // Bounds are inclusive. For example, with low 0 and high 100, OutOfRange also
                    // removes points equal to 0 or 100.
                    return series.FindAll(o => o.Y >= high);
                case Mode.Below:
                    return series.FindAll(o => o.Y <= low);
                case Mode.OutOfRange:
                    return series.FindAll(o => o.Y <= low || o.Y >= high);
                default:
                    // Any other mode flags nothing.
                    return new List<DataPoint>();
            }
        }

    }
}
