/*
 * Builds CSV reports of sensor readings taken from MongoDB and mails a notice for each finished
 * report. SendReport and SendReportAsync run report generation under a shared lock, and
 * SendReportStateAsync runs it without one. All three reach the same CreateSendReport overload,
 * which reconnects the data store if needed, chooses the time window by trigger type, and drains
 * the trigger's device queue into one reading list per channel. It then writes one column per
 * channel and one row per distinct timestamp, and passes the file path to SendMail. SendMail sends
 * through an HTTP cloud endpoint or through SMTP with the file attached, depending on the loaded
 * notification settings.
 */
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Core.Clusters;
using MongoDB.Driver.Core.Servers;
using MongoDB.Driver.Linq;
using Newtonsoft.Json;
using Peldenor.Logger;
using Peldenor.ZALVATIA.ApplicationLibrary;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using log4net;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Security;
using System.Threading;
using System.Net.Http.Headers;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// With a single instance and multiple concurrency, one object serves every client call at
    /// once, so report generation is serialised through lockObj.
    /// </summary>
    [ServiceBehavior(Namespace = "http://ZALVATIAReporting.vendor.example",
                                ConcurrencyMode = ConcurrencyMode.Multiple,
                                InstanceContextMode = InstanceContextMode.Single,
                                Name = "PeldenorReportingService")]
    public class Reporting : IReportingService, IDisposable
    {
        /// <summary>
        /// Set by Dispose(bool) on its first call; only Dispose(bool) reads it.
        /// </summary>
        private bool disposedValue;
        /// <summary>
        /// Its Instance is the logger used everywhere below; several error paths dereference
        /// Instance without a null check, so Instance must be non-null for those paths to log
        /// rather than throw.
        /// </summary>
        internal PeldenorReportLogger FileLogger { get; set; }
        internal EventLogger EventLogger { get; set; }
        /// <summary>
        /// Taken by SendReport, SendReportAsync and GetDataBeginDatetime, so on this single service
        /// instance only one of them works at a time.
        /// </summary>
        private object lockObj = new object();

        #region Constructor

        /// <summary>
        /// Internal, so only code in this assembly can create the service object.
        /// </summary>
        internal Reporting()
        {
        }

        #endregion Constructor

        #region Functions

        /// <summary>
        /// Generates and sends one report synchronously for the given window and returns false on
        /// any failure instead of throwing. CreateSendReport replaces the begin of the window for
        /// daily, weekly and monthly triggers.
        /// </summary>
        public bool SendReport(ActionTrigger actionTrigger, DateTime beginDateTime, DateTime endDateTime)
        {
            try
            {
                bool done = false;
                var fileLogger = this.FileLogger.Instance;
                if (fileLogger != null)
                {
                    fileLogger.Info(string.Format("Start sending report[{0}-{1}({2})]. Report data time range from Begin({3}) to End({4}) - at {5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, beginDateTime.ToLocalTime(), endDateTime.ToLocalTime(), DateTime.Now.ToLocalTime()));
                }
                // await is not allowed inside a lock, so the async work is blocked on with
                // GetAwaiter().GetResult(); the lock is therefore held until the mail step has
                // finished.
                lock (lockObj)
                {
                    done = CreateSendReport(actionTrigger, beginDateTime, endDateTime).GetAwaiter().GetResult();
                }
                return done;
            }
            catch (Exception ex)
            {
                this.FileLogger.Instance.Error("Exceptioin: SendReport-" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Does the same work as SendReport on a thread-pool thread so the caller can await it; the
        /// lock and the blocking wait both happen on that pool thread.
        /// </summary>
        public async Task<bool> SendReportAsync(ActionTrigger actionTrigger, DateTime beginDateTime, DateTime endDateTime)
        {
            return await Task.Run(() =>
            {
                try
                {
                    bool done = false;
                    var fileLogger = this.FileLogger.Instance;
                    if (fileLogger != null)
                    {
                        fileLogger.Info(string.Format("Start sending report[{0}-{1}({2})]. Report data time range from Begin({3}) to End({4}) - at {5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, beginDateTime.ToLocalTime(), endDateTime.ToLocalTime(), DateTime.Now.ToLocalTime()));
                    }
                    lock (lockObj)
                    {
                        done = CreateSendReport(actionTrigger, beginDateTime, endDateTime).GetAwaiter().GetResult();
                    }
                    return done;
                }
                catch (Exception ex)
                {
                    FileLogger.Instance.Error("Exception: SendReportAsync-" + ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Sends a report whose window comes from the trigger's TimerState and does not take
        /// lockObj, so these runs can overlap with each other and with locked runs. A cancellation
        /// requested before the work starts is returned as true rather than as a failure; other
        /// exceptions are logged and give false.
        /// </summary>
        public async Task<bool> SendReportStateAsync(ActionTrigger actionTrigger)
        {
            // The same token is handed to Task.Run, so a task that has not started yet can also be
            // cancelled.
            var cancellationToken = actionTrigger.TokenSource != null ? actionTrigger.TokenSource.Token : CancellationToken.None;
            return await Task.Run(async () =>
            {
                bool done = false;
                try
                {
                    if (actionTrigger.TokenSource != null)
                    {
                        if (actionTrigger.TokenSource.Token.IsCancellationRequested)
                        {
                            return done = true;
                        }
                    }

                    done = await CreateSendReport(actionTrigger);
                }
                catch (Exception ex)
                {
                    FileLogger.Instance.Error("Exception: SendReportAsync-" + ex.Message);
                }
                return done;
            }, cancellationToken);
        }

        /// <summary>
        /// Logs the timer window, then forwards TimerState.StartDateTime and EndDateTime as begin
        /// and end; the begin may still be recomputed for periodic trigger types.
        /// </summary>
        private async Task<bool> CreateSendReport(ActionTrigger actionTrigger)
        {
            FileLogger.Instance?.Info(string.Format("Start sending report[{0}-{1}({2})]. Report data time range from Begin({3}) to End({4}) - at {5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, actionTrigger.TimerState.StartDateTime.ToLocalTime(), actionTrigger.TimerState.EndDateTime.ToLocalTime(), DateTime.Now.ToLocalTime()));

            return await CreateSendReport(actionTrigger, actionTrigger.TimerState.StartDateTime, actionTrigger.TimerState.EndDateTime);
        }
        /// <summary>
        /// lastReadingDateTime and reportDateTime are the inclusive begin and end of the data
        /// window. The result is true only when the mail step reports success.
        /// </summary>
        private async Task<bool> CreateSendReport(ActionTrigger actionTrigger, DateTime lastReadingDateTime, DateTime reportDateTime)
        {
            // Connects lazily. A failure in Init is only logged, and the second check below
            // decides whether to go on.
            if (!DataStore.Instance.IsConnected)
            {
                try
                {
                    DataStore.Instance.Init();
                }
                catch (Exception ex)
                {
                    this.FileLogger.Instance.Error("Exceptioin: " + ex.Message);
                }
            }

            // Still disconnected after the retry, so the report is abandoned with false.
            if (!DataStore.Instance.IsConnected)
            {
                FileLogger.Instance.Error("Exception: CreateSendReport_Database is not connected.");
                return false;
            }

            // StartNew with an async lambda returns Task<Task<bool>>; the first await yields the
            // inner task and the second yields its bool.
            var sent = await await Task.Factory.StartNew(async () =>
            {
                // Periodic triggers discard the passed begin and look back from the end: 1 day for
                // daily, 7 days for weekly, and the length of the end's month for monthly. For
                // example, an end in a 31-day month starts 31 days earlier, and an end in a 28-day
                // February starts 28 days earlier. Other trigger types keep the passed begin.
                switch (actionTrigger.TriggerType)
                {
                    case TriggerType.DailyMonitor:
                        lastReadingDateTime = reportDateTime.Subtract(TimeSpan.FromDays(1));
                        break;
                    case TriggerType.WeeklyMonitor:
                        lastReadingDateTime = reportDateTime.Subtract(TimeSpan.FromDays(7));
                        break;
                    case TriggerType.MonthlyMonitor:
                        int days = DateTime.DaysInMonth(reportDateTime.Year, reportDateTime.Month);
                        lastReadingDateTime = reportDateTime.Subtract(TimeSpan.FromDays(days));
                        break;
                }
                FileLogger.Instance?.Info(string.Format("Sending report[{0}-{1}({2})] at {3}: ADJUSTED report data time from Begin({4}) to End({5})", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, DateTime.Now.ToLocalTime(), lastReadingDateTime.ToLocalTime(), reportDateTime.ToLocalTime()));

                ConcurrentDictionary<string, List<TimeValuePair>> deviceDataDictionary = new ConcurrentDictionary<string, List<TimeValuePair>>();

                var builder = Builders<TimeValuePair>.Filter;

                // Both bounds are converted to UTC ticks because the filter below compares them
                // with field T as tick values.
                var lastReadingTicks = lastReadingDateTime.ToUniversalTime().Ticks;
                var reportTicks = reportDateTime.ToUniversalTime().Ticks;

                // Start time of generation, used both for the row-writing timeout and for the
                // completion log.
                var startTimeGenerationTime = DateTime.Now;

                // Holds clones of the dequeued devices, used to look up measurement types after
                // the queue has been emptied.
                ArrayList devices = new ArrayList();
                try
                {
                    if (actionTrigger.TokenSource != null)
                    {
                        var cancelToken = actionTrigger.TokenSource.Token;
                        if (cancelToken.IsCancellationRequested)
                        {
                            return false;
                        }
                    }
                    // Inclusive on both ends: a reading exactly at the begin or end tick is
                    // included.
                    var filter = builder.Gte("T", lastReadingTicks) & builder.Lte("T", reportTicks);

                    ReportDevice sensor;
                    // Dequeuing consumes the trigger's device list, so a second run on the same
                    // trigger finds no devices unless the queue is refilled. Each device's
                    // ToString names its collection, and its readings are stored under the key
                    // DeviceID|Source|Channel|Measurement; for a duplicate key, GetOrAdd keeps the
                    // first list.
                    while (actionTrigger.ReportDeviceQueque.TryDequeue(out sensor))
                    {
                        // Null devices, and devices whose ToString is empty, are skipped because
                        // they name no collection.
                        if ((sensor == null) || string.IsNullOrEmpty(sensor.ToString())) { continue; }

                        devices.Add(ReportDevice.Clone(sensor));

                        var collectionNameMeasurement = sensor.ToString() + "_Measurements";

                        var rowDataId = sensor.DeviceID + "|" + sensor.Source + "|" + sensor.Channel + "|Measurement";
                        // Readings are fetched with _id excluded, so only the mapped TimeValuePair
                        // fields come back.
                        var list = DataStore.Instance.MongoDBInstance.GetCollection<TimeValuePair>(collectionNameMeasurement).Find(filter).Project<TimeValuePair>(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList();
                        deviceDataDictionary.GetOrAdd(rowDataId, list);
                    }

                    // The name combines trigger type, report name, and current ticks plus thread
                    // id, so it changes with time and thread.
                    var fileName = string.Format("ZALVATIA {0} Report - {1}_{2}.csv", actionTrigger.TriggerType, actionTrigger.ReportName, (DateTime.Now.Ticks + Thread.CurrentThread.ManagedThreadId).ToString());

                    var filePath = Path.Combine(actionTrigger.ReportRepository, fileName);
                    FileLogger.Instance?.Info(string.Format("Report[{0}-{1}({2})] writing to: ({3})", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, filePath));

                    // The using block disposes the writer even when row writing ends early through
                    // the timeout or an exception.
                    using (System.IO.StreamWriter file = new System.IO.StreamWriter(filePath))
                    {
                        var orderedKeys = new ArrayList();
                        ConcurrentDictionary<string, string> selectedTypes = new ConcurrentDictionary<string, string>();
                        // Holds one cell per channel key for the current row. SortedList and
                        // ArrayList.Sort both use the default comparer, so its key order matches
                        // the order of the header columns.
                        SortedList sortedValues = new SortedList();
                        try
                        {
                            List<string> headers = new List<string>();
                            headers.Add("Timestamp");

                            foreach (string key in deviceDataDictionary.Keys)
                            {
                                orderedKeys.Add(key);
                            }

                            orderedKeys.Sort();

                            foreach (string key in orderedKeys)
                            {
                                if (string.IsNullOrEmpty(key)) continue;

                                // Example: key D1|S2|C3|Measurement with measurement type Temp and
                                // unit degC becomes D1, S2, C3, Temp, degC, giving header
                                // D1.S2.C3.Temp.degC. With no known measurement type, the header
                                // stays D1.S2.C3.Measurement.
                                var rowKeys = key.Split(new char[] { '|' }).ToList();

                                ReportDevice rddevice = null;
                                string measurement = string.Empty;
                                // Finds the device clone matching the first three parts of the
                                // key; if none matches, measurement stays empty and the header
                                // keeps the literal Measurement.
                                foreach (var item in devices)
                                {
                                    rddevice = item as ReportDevice;
                                    if ((rddevice != null) && (rddevice.DeviceID.Equals(rowKeys[0]) && rddevice.Source.Equals(rowKeys[1]) && rddevice.Channel.Equals(rowKeys[2])))
                                    {
                                        measurement = rddevice.MeasurementType;
                                        break;
                                    };
                                }
                                if (!string.IsNullOrEmpty(measurement))
                                {
                                    string unit = string.Empty;
                                    try
                                    {
                                        // Unit selections are loaded on first use. Any failure
                                        // here leaves the unit empty, but the measurement type is
                                        // still applied to the header.
                                        if (PeldenorSFGlobalSettings.Instance.UnitSelections == null)
                                        {
                                            PeldenorSFGlobalSettings.Instance.LoadSettings();
                                        }

                                        if (PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(measurement))
                                        {
                                            unit = PeldenorSFGlobalSettings.Instance.UnitSelections[measurement];
                                        }
                                    }
                                    catch (Exception ex)
                                    {}
                                    rowKeys[3] = measurement;
                                    rowKeys.Add(unit);
                                    // Only keys recorded here get unit conversion and rounding
                                    // when rows are written.
                                    selectedTypes.GetOrAdd(key, measurement);
                                }

                                // If the device and source have an alias, it replaces the D1.S2.C3
                                // prefix of the header; for alias X, D1.S2.C3.Temp.degC becomes
                                // X.Temp.degC.
                                var targetDeviceId = DataAccess.FindDeviceAlias(rowKeys[0], rowKeys[1], DataStore.Instance.MongoDBInstance);
                                var headerName = string.Join(".", rowKeys);
                                if (!string.IsNullOrEmpty(targetDeviceId))
                                {
                                    var currentDeviceId = rowKeys[0] + "." + rowKeys[1] + "." + rowKeys[2];
                                    //Replace origin device ID with connected target device ID
                                    headerName = headerName.Replace(currentDeviceId, targetDeviceId);
                                }
                                headers.Add(headerName);
                            }

                            // Header row: Timestamp, then one column per channel in sorted key
                            // order.
                            file.WriteLine(string.Join(",", headers));

                            foreach (string key in deviceDataDictionary.Keys)
                            {
                                sortedValues.Add(key, key);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the header is logged, and row writing still
                            // runs.
                            FileLogger.Instance.Error(String.Format("Exception: Report[{0}-{1}({2})]-{3} Report header {4}\r\n{5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, "CreateSendReport", ex.Message, ex.StackTrace));
                        }

                        // A DateTime tick is 100 ns, so dividing T by 10,000,000 gives seconds,
                        // and multiplying back restores ticks.
                        int timeconstant = 10000000;

                        // Rows are the distinct scaled times across all channels, sorted
                        // ascending. For example, channels with times {10, 20} and {20, 30} give
                        // three rows: 10, 20 and 30.
                        ArrayList reportTimestamps = new ArrayList(deviceDataDictionary.Keys.SelectMany(key => deviceDataDictionary[key], (key, docItem) => docItem.T / timeconstant).Distinct().ToList());
                        reportTimestamps.Sort();

                        FileLogger.Instance?.Info(string.Format("Report[{0}-{1}({2})] Retrieving data completed.  Prepareing data to write......", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId));
                        FileLogger.Instance?.Info(string.Format("Report[{0}-{1}({2})] timestamped records: ({3})", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, reportTimestamps.Count));

                        foreach (var item in reportTimestamps)
                        {
                            // Only double entries produce a row. The timestamp is turned back into
                            // UTC ticks and printed in local time in the general format.
                            if (item is double timestamp)
                            {
                                var values = new List<string>();
                                //Get individual row
                                try
                                {
                                    var timeContext = new DateTime(((long)(timestamp * timeconstant)), DateTimeKind.Utc);
                                    values.Add(timeContext.ToLocalTime().ToString("G"));

                                    // For each channel, the first reading with exactly this scaled
                                    // time fills the cell. It is converted to the selected unit
                                    // with two decimals when a unit is chosen for its measurement
                                    // type, and otherwise rounded to two places. Channels with no
                                    // recorded type print the raw value, and channels with no
                                    // reading at this time get an empty cell.
                                    Parallel.ForEach(deviceDataDictionary.Keys, (kk) =>
                                    {
                                        var doc = deviceDataDictionary[kk].Where(qq => (qq.T / timeconstant) == timestamp).FirstOrDefault();

                                        if (doc != null)
                                        {
                                            if (selectedTypes.ContainsKey(kk))
                                            {
                                                var selectedType = selectedTypes[kk];
                                                var value = PeldenorSFGlobalSettings.Instance.UnitSelections.Keys.Contains(selectedType)
                                                    ? Peldenor.Sensor.Utils.MeasurementUtil.Instance.ConvertToSpecified((float)doc.V, 2, selectedType, PeldenorSFGlobalSettings.Instance.UnitSelections[selectedType], true)
                                                    : Math.Round(doc.V, 2);

                                                sortedValues[kk] = value.ToString();
                                            }
                                            else
                                            {
                                                sortedValues[kk] = doc.V.ToString();
                                            }
                                        }
                                        else
                                        {
                                            sortedValues[kk] = string.Empty;
                                        }
                                    });

                                    // Cells are appended in SortedList key order, which lines up
                                    // with the header columns.
                                    foreach (var item2 in sortedValues.Keys)
                                    {
                                        values.Add(sortedValues[item2].ToString());
                                    }

                                    file.WriteLine(String.Join(",", values));
                                }
                                catch (Exception ex)
                                {
                                    FileLogger.Instance.Error(String.Format("Exception: Report[{0}-{1}({2})]-{3} Report rows {4}\r\n{5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, "CreateSendReport", ex.Message, ex.StackTrace));
                                }

                                //Time elapse to break the looping
                                var elapsedMilliseconds = ((long)DateTime.Now.Subtract(startTimeGenerationTime).TotalMilliseconds);
                                // Period works as a millisecond budget for the whole generation.
                                // Once it is exceeded, the remaining rows are skipped and the
                                // partly written file is still mailed.
                                if (actionTrigger.Period < elapsedMilliseconds)
                                {
                                    FileLogger.Instance.Info(String.Format("{0} Timeout: Report[{1}-{2}({3})]-{4}", "CreateSendReport", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, TimeSpan.FromMilliseconds(elapsedMilliseconds).TotalMinutes));
                                    break;
                                }
                            }
                        }

                        file.Close();
                    }

                    var elapsedMS = ((long)DateTime.Now.Subtract(startTimeGenerationTime).TotalMilliseconds);
                    FileLogger.Instance.Info(String.Format("Report[{0}-{1}({2})] Total time of completion(ms): {3}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, TimeSpan.FromMilliseconds(elapsedMS).TotalMilliseconds));

                    // Recipients come from the trigger's Emails. An empty result ends the run with
                    // false after the file has already been written.
                    var recipient = DataAccess.GetFormattedEmails(actionTrigger.Emails);
                    if (string.IsNullOrEmpty(recipient))
                    {
                        FileLogger.Instance.Info(String.Format("{0}(Invalid email info): Report[{1}-{2}({3})]-No email was sent.", "CreateSendReport", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId));
                        return false;
                    }

                    // Description is passed in as the sensor list shown in the mail body.
                    return await SendMail(actionTrigger.TriggerType.ToString(), actionTrigger.Description, recipient, filePath);
                }
                catch (Exception ex)
                {
                    // Any failure while querying, writing or mailing is logged with its stack
                    // trace and gives false.
                    FileLogger.Instance.Error(String.Format("Exception: Report[{0}-{1}({2})]-{3}_{4}\r\n{5}", actionTrigger.TriggerType, actionTrigger.ReportName, Thread.CurrentThread.ManagedThreadId, "CreateSendReport", ex.Message, ex.StackTrace));
                    return false;
                }
            });

            return sent;
        }

        /// <summary>
        /// Sends a notice for a finished report file, using a new DeviceServiceSettings when
        /// loading fails. The body names the file and lists the sensors one per line: "a, b"
        /// becomes a and b on separate lines, with spaces removed. Exceptions, including those
        /// rethrown by SendCloudMail, leave the result false.
        /// </summary>
        private async Task<bool> SendMail(string reportType, string sensors, string recipients, string fileName)
        {
            var settings = LoadDeviceServiceSetting();
            if (settings == null)
            {
                settings = new DeviceServiceSettings();
            }

            var sensorsInfo = sensors.Replace(",", "\r\n").Replace(" ", "");
            string message = fileName + " is available in the report repository.  Sensor(s) included in the report:\r\n" + sensorsInfo;
            string subject = "ZALVATIA " + reportType + " Reporting Service";
            bool result = false;
            try
            {
                // The cloud path sends only the text notice; only the SMTP path attaches the
                // report file.
                if (settings.NtfServerSettings.UseCloudEmail)
                {
                    result = await SendCloudMail(subject, message, recipients);
                }
                else
                {
                    result = SendSMTPMail(subject, message, recipients, fileName, settings);
                }
            }
            catch (Exception ex)
            {
                FileLogger.Instance.Error("Exception: SendMail_" + ex.Message);

                return result;
            }
            FileLogger.Instance?.Info(string.Format("Report[{0}({1})] {2} sent successfully at {3}", reportType, Thread.CurrentThread.ManagedThreadId, fileName, DateTime.Now.ToLocalTime()));

            return result;
        }

        /// <summary>
        /// Posts the mail fields as JSON to the endpoint taken from SecureZone and treats any 2xx
        /// status as sent. Errors are rethrown with a prefixed message for SendMail to log.
        /// </summary>
        private async Task<bool> SendCloudMail(string subject, string message, string to)
        {
            try
            {
                var mail = new
                {
                    From = "zalvatia-message@vendor.example",
                    To = to,
                    Subject = subject,
                    TextBody = message,
                    ReplyTo = "no-reply@vendor.example"
                };
                var url = SecureZone.Instance.EmailURL;

                using (var client = new HttpClient())
                {
                    // ServicePointManager.SecurityProtocol is process-wide, so this setting also
                    // applies to other HTTP connections in the process.
                    System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    var response = await client.PostAsJsonAsync(url, mail);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("SendCloudMail_SendCloudMail_" + ex.Message);
            }
        }

        /// <summary>
        /// Sends the report file through the configured SMTP server as an octet-stream attachment.
        /// Credentials are set only when a password is present, and UserName also serves as the
        /// sender address, so it must parse as a mail address. Recipients are split on semicolons
        /// and entries without @ are dropped; if none remain, Send throws and the method returns
        /// false, as it does for any other failure.
        /// </summary>
        private bool SendSMTPMail(string subject, string message, string recipients, string fileName, DeviceServiceSettings settings)
        {
            try
            {
                using (SmtpClient smtpClient = new SmtpClient(settings.NtfServerSettings.Server, settings.NtfServerSettings.Port))
                {
                    smtpClient.EnableSsl = settings.NtfServerSettings.UseSSL;

                    if (!string.IsNullOrEmpty(settings.NtfServerSettings.Password) && settings.NtfServerSettings.Password.Length >= 0)
                    {
                        NetworkCredential authenticationCredential = new NetworkCredential(settings.NtfServerSettings.UserName, settings.NtfServerSettings.Password);
                        smtpClient.Credentials = authenticationCredential;
                    }

                    MailMessage mailMsg = new MailMessage();
                    mailMsg.From = new MailAddress(settings.NtfServerSettings.UserName);

                    mailMsg.Subject = subject;
                    mailMsg.Body = message;

                    System.Net.Mime.ContentType contentType = new System.Net.Mime.ContentType();
                    contentType.MediaType = System.Net.Mime.MediaTypeNames.Application.Octet;
                    contentType.Name = Path.GetFileName(fileName);

                    mailMsg.Attachments.Add(new Attachment(fileName, contentType));

                    // Recipient e-mail address.

                    var recipientsAddress = recipients.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in recipientsAddress)
                    {
                        if (item.Contains("@"))
                        {
                            mailMsg.To.Add(item);
                        }
                    }

                    smtpClient.Send(mailMsg);
                    smtpClient.Dispose();

                    return true;
                }
            }
            catch (Exception ex)
            {
                if (FileLogger.Instance != null)
                {
                    FileLogger.Instance.Info("Report sent mail failed." + ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns the next month number and wraps December to January: 12 gives 1, and 5 gives 6.
        /// </summary>
        private int GetNextMonth(int month)
        {
            if (month == 12)
            {
                return 1;
            }
            else
            {
                return (month + 1);
            }
        }

        /// <summary>
        /// Logs the error and returns null when loading throws; SendMail then falls back to default
        /// settings.
        /// </summary>
        private DeviceServiceSettings LoadDeviceServiceSetting()
        {
            try
            {
                var setting = DeviceServiceSettings.Load();
                return setting;
            }
            catch (Exception ex)
            {
                FileLogger.Instance.Info("Failed to access device setting." + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns the earliest LastReadingDateTime among the devices still queued, or
        /// DateTime.MinValue when the queue is empty or any value fails to parse. Enumerating the
        /// ConcurrentQueue reads a snapshot without dequeuing. Holding lockObj makes this wait
        /// while a locked report run is in progress.
        /// </summary>
        private DateTime GetDataBeginDatetime(ActionTrigger actionTrigger)
        {
            lock (lockObj)
            {
                try
                {
                    var lastReading = actionTrigger.ReportDeviceQueque.Select(qq => DateTime.Parse(qq.LastReadingDateTime)).OrderBy(o => o.Ticks);
                    return (lastReading.Count() > 0) ? lastReading.FirstOrDefault() : DateTime.MinValue;
                }
                catch (Exception)
                {
                    return DateTime.MinValue;
                }
            }
        }

        #endregion Functions

        #region IDisposable Support

        /// <summary>
        /// Records only that disposal happened, since the class releases nothing itself; repeated
        /// calls change nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support

    }
}
