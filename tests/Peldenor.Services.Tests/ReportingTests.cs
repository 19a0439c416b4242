/*
 * Runs the reporting service against a local SMTP sink and a seeded MongoDB collection, then
 * checks the CSV report it writes and the mail it sends. SmtpSink listens on a loopback port and
 * records, per mail, the RCPT lines and then the DATA body in a queue that the tests read. xUnit
 * builds and disposes the test class once per test, so each test gets its own report directory,
 * schedule file, SMTP sink and three seeded readings, and Dispose removes them afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MongoDB.Bson;
using Peldenor.DataStore.Tests;
using Peldenor.Infrastructure.Core;
using Peldenor.Sensor.Utils;
using Peldenor.ZALVATIA.ApplicationLibrary;
using Xunit;

namespace Peldenor.Services.Tests
{
    /// <summary>
    /// An SMTP server that keeps each mail's recipients and data.
    /// </summary>
    internal sealed class SmtpSink : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, so parallel runs do not collide; the
        /// chosen port is read back through Port.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Each entry is one mail: its RCPT command lines followed by its DATA lines, one per line.
        /// </summary>
        public readonly ConcurrentQueue<string> Mails = new ConcurrentQueue<string>();

        public SmtpSink()
        {
            _listener.Start();
            // Clients are served one after another on this single background thread, so a second
            // connection waits until the first sends QUIT or closes.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        Serve(_listener.AcceptTcpClient());
                    }
                }
                catch (SocketException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// This is valid only after Start, which the constructor has already called.
        /// </summary>
        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        private void Serve(TcpClient client)
        {
            using (client)
            {
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                var mail = new StringBuilder();
                writer.WriteLine("220 sink");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only the first word decides the reply, so "RCPT TO:<x>" and "rcpt to:<x>"
                    // are both treated as RCPT.
                    var command = line.Split(' ')[0].ToUpperInvariant();
                    if (command == "DATA")
                    {
                        writer.WriteLine("354 go on");
                        // Body lines are kept exactly as received until a line holding only "."
                        // arrives or the stream ends.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            mail.AppendLine(line);
                        }
                        Mails.Enqueue(mail.ToString());
                        // Clearing the builder lets a second mail on the same connection start
                        // with only its own recipients.
                        mail.Clear();
                        writer.WriteLine("250 queued");
                    }
                    else if (command == "QUIT")
                    {
                        writer.WriteLine("221 bye");
                        return;
                    }
                    else
                    {
                        if (command == "RCPT")
                        {
                            mail.AppendLine(line);
                        }
                        // Every other command, such as EHLO or MAIL, gets a plain 250, which is
                        // enough for a client to continue.
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }

    public class ReportingTests : IClassFixture<MongoStandIn>, IDisposable
    {
        private readonly string _repository = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        private readonly SmtpSink _smtp = new SmtpSink();
        private readonly DateTime _first = DateTime.Now.AddMinutes(-10);

        public ReportingTests()
        {
            Directory.CreateDirectory(_repository);
            // The scheduler reads and writes its schedule file here, so each test keeps its
            // schedules in its own directory.
            ReportScheduler.FilePath = Path.Combine(_repository, "ReportSchedules.json");
            var settings = new DeviceServiceSettings();
            settings.NtfServerSettings.Server = "127.0.0.1";
            // Mail goes to the sink on loopback without SSL, cloud mail or a password.
            settings.NtfServerSettings.Port = _smtp.Port;
            settings.NtfServerSettings.UserName = "gateway@example.com";
            settings.NtfServerSettings.UseSSL = false;
            settings.NtfServerSettings.UseCloudEmail = false;
            settings.NtfServerSettings.Password = null;
            Assert.True(settings.Save());
            var collection = Peldenor.Infrastructure.Core.DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(Peldenor.Infrastructure.Core.DataStore.Instance.GetCollectionName("tank", "Temp", "0"));
            // Old documents are removed first, so the report sees only the three readings inserted
            // below.
            collection.DeleteMany(new BsonDocument());
            var values = new[] { 21.5, 22, 22.5 };
            for (int i = 0; i < values.Length; i++)
            {
                // Readings are one minute apart from _first: 21.5 at _first, 22 at +1 min and 22.5
                // at +2 min. T holds the UTC tick count as a double.
                collection.InsertOne(new BsonDocument { { "V", values[i] }, { "T", (double)_first.AddMinutes(i).ToUniversalTime().Ticks } });
            }
        }

        private ActionTrigger Trigger(DateTime start)
        {
            var trigger = new ActionTrigger
            {
                ReportName = "tank",
                ReportRepository = _repository,
                Emails = "ops@example.com, lab@example.com",
                TriggerType = TriggerType.OnetimeMonitor,
                TriggerStartDateTime = start,
                Enabled = true,
                CreatedAt = DateTime.Now
            };
            // The last reading time is set one minute before the first stored reading, so all
            // three readings are newer than it.
            trigger.ReportDeviceList.Add(new ReportDevice { DeviceID = "tank", Source = "Temp", Channel = "0", LastReadingDateTime = _first.AddMinutes(-1).ToString("G") });
            return trigger;
        }

        private string[] ReportLines()
        {
            // Exactly one CSV must exist; in the scheduled test this also shows that the trigger
            // due in 60 days produced no file.
            var file = Assert.Single(Directory.GetFiles(_repository, "*.csv"));
            Assert.StartsWith("ZALVATIA OnetimeMonitor Report - tank_", Path.GetFileName(file));
            return File.ReadAllLines(file);
        }

        [Fact]
        public void ScheduledReportHoldsTheStoredValuesAndIsMailed()
        {
            // a one-time report two months ahead waits beside it
            Assert.True(new ReportScheduler().SaveReportSchedule(new ObservableCollection<ActionTrigger> { Trigger(DateTime.Now.AddSeconds(1)), Trigger(DateTime.Now.AddDays(60)) }));
            var service = new ReportingService("Reporting");
            try
            {
                Assert.True(service.Start());
                var mail = MqttServiceTests.WaitFor(() => _smtp.Mails.FirstOrDefault(), m => m != null);
                Assert.NotNull(mail);
                Assert.Contains("ops@example.com", mail);
                Assert.Contains("lab@example.com", mail);
                Assert.Contains("ZALVATIA OnetimeMonitor Reporting Service", mail);
                Assert.Contains("ZALVATIA OnetimeMonitor Report - tank_", mail);
            }
            finally
            {
                // Disposing in finally stops the service even when a mail assertion fails.
                service.Dispose();
            }
            var lines = ReportLines();
            Assert.Equal("Timestamp,tank.Temp.0.Measurement", lines[0]);
            Assert.Equal(new[] { "21.5", "22", "22.5" }, lines.Skip(1).Select(l => l.Split(',').Last()));
            // The first row's timestamp must match _first in local "G" format, although it is
            // stored as UTC ticks.
            Assert.Equal(_first.ToString("G"), lines[1].Split(',')[0]);
        }

        [Fact]
        public void EmptyTimeRangeGivesAReportWithHeadersOnly()
        {
            var service = new ReportingService("Reporting");
            var trigger = Trigger(DateTime.Now);
            // SendReport is called directly here, so the device queue it reads is filled by hand
            // from the device list.
            trigger.ReportDeviceQueque = new ConcurrentQueue<ReportDevice>(trigger.ReportDeviceList);
            // The range runs from two days to one day before the first reading, so no stored
            // reading falls inside it.
            Assert.True(service.Reporting.SendReport(trigger, _first.AddDays(-2), _first.AddDays(-1)));
            service.Dispose();
            Assert.Equal(new[] { "Timestamp,tank.Temp.0.Measurement" }, ReportLines());
        }

        public void Dispose()
        {
            _smtp.Dispose();
            // The device service settings file next to the executable is deleted so that no later
            // test picks up these SMTP settings.
            File.Delete(Path.Combine(EnvUtil.GetCurrentExePath(), "deviceservice.json"));
            Directory.Delete(_repository, true);
        }
    }
}
