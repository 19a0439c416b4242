/*
 * Backs a report-scheduling window. It lists measurement channels from MongoDB with each channel's
 * point count inside the StartTime to EndTime window, turns the chosen channels and form fields
 * into an ActionTrigger, and hands the whole ActionTriggers collection to ReportScheduler for
 * saving. The constructor reads device aliases from MainWindow.MongoDB, so that connection must
 * exist before the view model is built. UpdateDataPoints uses those aliases to name each channel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Windows;
using System.Threading.Tasks;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Peldenor.ZALVATIA.ApplicationLibrary;

namespace Peldenor.ZALVATIA.Datatool
{
	public class ReportSchedulerWinViewModel : ViewModel
	{
		private bool _isStarted;
		private bool _isAction = true;
		private bool _isRunReport = false;
		private string _dataGridMessage;
		private string _scheduleButtonLabel = "Add Schedule";
		private string _serviceMessage = "Report is running";
		private ScheduleTriggerType _schedule;
		private DateTime _startTime;
		private DateTime _endTime;
		private string _reportName;
		private DateTime _reportStartTime;
		private bool _scheduleEnabled = true;
		private string _reportRepository;
		private string _emails;
		private ObservableCollection<Measurement> _dataPoints;
		private ObservableCollection<ActionTrigger> _actionTriggers;
		/// <summary>
		/// These are plain fields rather than properties, so assigning them raises no change
		/// notification through SetProperty.
		/// </summary>
		public List<ActionTrigger> SelectedActionTriggers;
		public List<Measurement> SelectedDataPoints;

        public List<Peldenor.Sensor.DeviceAlias> DeviceAlias { get; set; }

        public ReportSchedulerWinViewModel()
		{
			EndTime = DateTime.Now;
			// The default window is the 24 hours ending at construction time. For example, at
			// 10:00 it runs from 10:00 the previous day to 10:00 today.
			StartTime = EndTime - new TimeSpan(24, 0, 0);
			ReportStartTime = DateTime.Now;
			SelectedDataPoints = new List<Measurement>();
			SelectedActionTriggers = new List<ActionTrigger>();
			ActionTriggers = new ObservableCollection<ActionTrigger>();
            // DeviceAlias is still null in a fresh instance, so the aliases are always loaded
            // here.
            if (DeviceAlias == null) DeviceAlias = Helpers.RetriveAlias(MainWindow.MongoDB);

        }

        public bool IsStarted
		{
			get => _isStarted;
			set => SetProperty(ref _isStarted, value);
		}

		public bool IsAction
		{
			get => _isAction;
			set => SetProperty(ref _isAction, value);
		}

		public bool IsRunReport
		{
			get => _isRunReport;
			set => SetProperty(ref _isRunReport, value);
		}

		public string DataGridMessage
		{
			get => _dataGridMessage;
			set => SetProperty(ref _dataGridMessage, value);
		}

		public string ScheduleButtonLabel
		{
			get => _scheduleButtonLabel;
			set => SetProperty(ref _scheduleButtonLabel, value);
		}

		public string ServiceMessage
		{
			get => _serviceMessage;
			set => SetProperty(ref _serviceMessage, value);
		}

		public ScheduleTriggerType Schedule
		{
			get => _schedule;
			set => SetProperty(ref _schedule, value);
		}

		public DateTime StartTime
		{
			get => _startTime;
			set => SetProperty(ref _startTime, value);
		}

		public DateTime EndTime
		{
			get => _endTime;
			set => SetProperty(ref _endTime, value);
		}

		public string ReportName
		{
			get => _reportName;
			set => SetProperty(ref _reportName, value);
		}

		public DateTime ReportStartTime
		{
			get => _reportStartTime;
			set => SetProperty(ref _reportStartTime, value);
		}

		public bool ScheduleEnabled
		{
			get => _scheduleEnabled;
			set => SetProperty(ref _scheduleEnabled, value);
		}

		[Required (ErrorMessage = "Required")]
		public string ReportRepository
		{
			get => _reportRepository;
			set => SetProperty(ref _reportRepository, value);
		}

		public string Emails
		{
			get => _emails;
			set => SetProperty(ref _emails, value);
		}

		public ObservableCollection<Measurement> DataPoints
		{
			get => _dataPoints;
			set => SetProperty(ref _dataPoints, value);
		}

		public ObservableCollection<ActionTrigger> ActionTriggers
		{
			get => _actionTriggers;
			set => SetProperty(ref _actionTriggers, value);
		}

		/// <summary>
		/// The work runs on a thread-pool task. Results go into a new local collection that is
		/// assigned to DataPoints in one step at the end, so bindings see a single replacement.
		/// </summary>
		public async Task UpdateDataPoints()
		{
			ObservableCollection<Measurement> dataPoints = new ObservableCollection<Measurement>();
			await Task.Run(() =>
			{
				FilterDefinitionBuilder<TimeValuePair> filterBuilder = Builders<TimeValuePair>.Filter;
				// The filter keeps documents whose T lies between the window bounds in UTC ticks,
				// with both ends included. It is built once and shared by every parallel
				// iteration.
				FilterDefinition<TimeValuePair> filter = filterBuilder.Gte("T", StartTime.ToUniversalTime().Ticks) & filterBuilder.Lte("T", EndTime.ToUniversalTime().Ticks);
				// All metadata documents are read, without _id and FirstTimeStamp, and each
				// channel is then handled in parallel.
				Parallel.ForEach(MainWindow.MongoDB.GetCollection<Measurement>("Measurements_Meta").Find(new BsonDocument()).Project(Builders<Measurement>.Projection.Exclude("_id").Exclude("FirstTimeStamp")).ToList(), mp =>
				{
					Measurement metaData = BsonSerializer.Deserialize<Measurement>(mp);
					// Each channel's readings sit in their own collection. For example, Device
					// "D1", Source "S" and Channel "2" give "D1_S_2_Measurements".
					string measurementCollection = metaData.Device + "_" + metaData.Source + "_" + metaData.Channel + "_Measurements";
					IMongoCollection<TimeValuePair> remoteMeasurements = MainWindow.MongoDB.GetCollection<TimeValuePair>(measurementCollection);
					if (remoteMeasurements == null) return;
					BsonDocument lastRecord = remoteMeasurements.Find(new BsonDocument()).Project(Builders<TimeValuePair>.Projection.Exclude("_id")).SortByDescending(o => o.T).Limit(1).SingleOrDefault();
					// A channel whose collection holds no readings is left out of the list.
					if (lastRecord == null) return;
					// T must be stored as a BSON double, because AsDouble throws for any other
					// type.
					double lastUpdateTicks = lastRecord.GetValue("T").AsDouble;
					// A channel whose newest reading is older than the window start is left out,
					// even if it has older data.
					if (lastUpdateTicks < StartTime.ToUniversalTime().Ticks) return;
					long totalDataPoints = remoteMeasurements.CountDocuments(filter);
					string alias = Helpers.FindAlias(metaData.Device, metaData.Source, DeviceAlias);
					// If no alias matches, the raw device id is shown as the name.
					if (alias != null) metaData.Name = alias;
					else metaData.Name = metaData.Device;
					DateTime lastUpdateDateTime = new DateTime((long)lastUpdateTicks, DateTimeKind.Utc);
					metaData.LastUpdate = lastUpdateDateTime.ToLocalTime().ToString("G");
					metaData.TotalDataPoints = (int)totalDataPoints;
					// Parallel.ForEach adds items from several threads and ObservableCollection is
					// not thread-safe, so each add is locked. Because of this, the order of the
					// items can differ between runs.
					lock (dataPoints)
					{
						dataPoints.Add(metaData);
					}
				});
			});
			DataPoints = dataPoints;
		}

		public void AddSchedule(IList<Measurement> datapoints)
		{
			ObjectCollection<ReportDevice> reportDevices = new ObjectCollection<ReportDevice>();
			Parallel.ForEach(datapoints, dp =>
			{
				reportDevices.Add(new ReportDevice
				{
					DeviceID = dp.Device, 
					Source = dp.Source, 
					Channel = dp.Channel, 
					DeviceAlias = dp.Name,
					MeasurementType = dp.Type,
					LastReadingDateTime = dp.LastUpdate,
					TotalDataPoints = dp.TotalDataPoints
				});
			});
			// The trigger copies the form fields as they stand at the moment of the call.
			ActionTriggers.Add(new ActionTrigger
			{
				ReportName = ReportName,
				ReportRepository = ReportRepository,
				Emails = Emails,
				TriggerType = ScheduleTriggerTypeConverted(Schedule),
				TriggerStartDateTime = ReportStartTime,
				Enabled = ScheduleEnabled,
				ReportDeviceList = reportDevices,
				CreatedAt = DateTime.Now
			});
            // The new trigger stays in ActionTriggers even if the save fails.
            if (SaveReportSchedule()) MessageBox.Show ("Schedule is created successfully", "Add Schedule", MessageBoxButton.OK);
			else MessageBox.Show ("Adding schedule failed", "Add Schedule", MessageBoxButton.OK);
		}

		/// <summary>
		/// This persists the whole ActionTriggers collection, so edits to triggers already in it
		/// are saved through this call.
		/// </summary>
		public void UpdateSchedule(IList<ActionTrigger> actionTriggers)
		{
			SaveReportSchedule();
		}

		public bool SaveSchedule()
		{
			return SaveReportSchedule();
		}

		private bool SaveReportSchedule()
		{
			return new ReportScheduler().SaveReportSchedule(ActionTriggers);
		}

		/// <summary>
		/// Any value not listed here falls back to OnetimeMonitor.
		/// </summary>
		private TriggerType ScheduleTriggerTypeConverted(ScheduleTriggerType type)
		{
			switch (type)
			{
				case ScheduleTriggerType.Onetime:
					return TriggerType.OnetimeMonitor;
				case ScheduleTriggerType.Daily:
					return TriggerType.DailyMonitor;
				case ScheduleTriggerType.Weekly:
					return TriggerType.WeeklyMonitor;
				case ScheduleTriggerType.Monthly:
					return TriggerType.MonthlyMonitor;
				default:
					return TriggerType.OnetimeMonitor;
			}
		}

		/// <summary>
		/// Loaded schedules are appended without clearing ActionTriggers first, so calling this
		/// twice lists every schedule twice.
		/// </summary>
		internal void LoadReportSchedule()
		{
			ReportScheduler scheduler = new ReportScheduler();
			scheduler.LoadReportSchedule();
			foreach (var actionTrigger in scheduler.Schedules)
			{
				ActionTriggers.Add(actionTrigger);
			}
		}
	}
}
