/*
 * Lists every channel in Measurements_Meta, renamed to its alias where one exists, and lets the
 * user pick channels, a time range and a CSV path. The caller reads the public properties after a
 * true DialogResult. DeviceAlias has to be set before the window loads, because Window_Loaded uses
 * it to rename the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using MongoDB.Bson;
using MongoDB.Driver;
using Peldenor.Sensor;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// Chooses the channels, the time range and the CSV file of an export (in one-file-per-channel mode the files go to
    /// the folder of FileName). SelectedDataPoints stays null when cancelled.
    /// </summary>
    public partial class DataPointSelectionWin : Window
    {
        public List<DeviceAlias> DeviceAlias { get; set; }
        public List<Measurement> SelectedDataPoints { get; set; }
        public bool OneByOne { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string FileName { get; set; }

        public DataPointSelectionWin()
        {
            InitializeComponent();
            EndTime = DateTime.Now;
            // The default range is the 24 hours before the window opened: opened at 10:00, it runs
            // from 10:00 the previous day to 10:00.
            StartTime = EndTime - new TimeSpan(24, 0, 0);
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var list = MainWindow.MongoDB.GetCollection<Measurement>("Measurements_Meta").Find(new BsonDocument()).ToList();
            foreach (var item in list)
            {
                // FindAlias gives null when DeviceAlias is null or has no entry for this device,
                // and then the stored Name is kept.
                item.Name = Helpers.FindAlias(item.Device, item.Source, DeviceAlias) ?? item.Name;
                // LastTimeStamp holds UTC ticks, shown here as local time in the current culture's
                // general date and long time format.
                item.LastUpdate = new DateTime(item.LastTimeStamp, DateTimeKind.Utc).ToLocalTime().ToString("G");
            }
            dataGrid.ItemsSource = list;
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", DefaultExt = ".csv", FileName = "export.csv" };
            if (dlg.ShowDialog(this) == true)
                tbFileName.Text = dlg.FileName;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is set and the window stays open until at least one row and a file name are
            // given.
            if (dataGrid.SelectedItems.Count == 0 || string.IsNullOrWhiteSpace(FileName))
            {
                MessageBox.Show("Select the channels and the file to export to.", "Export");
                return;
            }
            SelectedDataPoints = dataGrid.SelectedItems.Cast<Measurement>().ToList();
            DialogResult = true;
        }
    }
}
