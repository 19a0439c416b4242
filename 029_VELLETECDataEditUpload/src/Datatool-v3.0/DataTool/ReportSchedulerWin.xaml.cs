/*
 * Edits the report schedules kept by a ReportSchedulerWinViewModel, which is also the DataContext.
 * On load it reads the saved schedules and then, if a database is connected, the channels with
 * data. The add, remove and save buttons pass the grids' selections and edits to the view model.
 */
using System;
using System.Linq;
using System.Windows;
using Peldenor.ZALVATIA.ApplicationLibrary;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// The report schedules read by the gateway's reporting service: lists the channels with data in a time range,
    /// adds a schedule for the chosen ones, enables/disables or removes schedules.
    /// </summary>
    public partial class ReportSchedulerWin : Window
    {
        private readonly ReportSchedulerWinViewModel _vm = new ReportSchedulerWinViewModel();

        public ReportSchedulerWin()
        {
            InitializeComponent();
            cbSchedule.ItemsSource = Enum.GetValues(typeof(ScheduleTriggerType));
            DataContext = _vm;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Schedules are read first and need no database, so they still show when
            // RefreshDataPoints returns early.
            _vm.LoadReportSchedule();
            await RefreshDataPoints();
        }

        private async void BtnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await RefreshDataPoints();
        }

        private async System.Threading.Tasks.Task RefreshDataPoints()
        {
            if (!MainWindow.IsDBConnected)
                return;
            await _vm.UpdateDataPoints();
            // Assigned after the await, so the grid shows the list UpdateDataPoints built.
            dgDataPoints.ItemsSource = _vm.DataPoints;
        }

        private void BtnAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            // The selection is stored on the view model before it is checked, so an empty
            // selection still replaces the previous one.
            _vm.SelectedDataPoints = dgDataPoints.SelectedItems.Cast<Measurement>().ToList();
            if (_vm.SelectedDataPoints.Count == 0 || string.IsNullOrWhiteSpace(_vm.ReportName) || string.IsNullOrWhiteSpace(_vm.ReportRepository))
            {
                MessageBox.Show("Select the channels and enter the report name and folder.", "Add Schedule");
                return;
            }
            _vm.AddSchedule(_vm.SelectedDataPoints);
        }

        private void BtnRemove_Click(object sender, RoutedEventArgs e)
        {
            // A removal is written to the file at once through SaveSchedule, while edits wait for
            // the Save button.
            _vm.SelectedActionTriggers = dgSchedules.SelectedItems.Cast<ActionTrigger>().ToList();
            foreach (var trigger in _vm.SelectedActionTriggers)
                _vm.ActionTriggers.Remove(trigger);
            _vm.SaveSchedule();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Ends any cell or row still in edit, so its value is in the ActionTrigger before
            // UpdateSchedule reads the collection.
            dgSchedules.CommitEdit(System.Windows.Controls.DataGridEditingUnit.Row, true);
            _vm.UpdateSchedule(_vm.ActionTriggers);
        }
    }
}
