/*
 * A WPF main window that connects to a MongoDB database through a dialog, then backs up every
 * collection to BSON files, imports such files back, and exports selected measurement series to
 * CSV. The static MongoClient, MongoDB and IsDBConnected properties are shared state: the
 * connection dialog sets them, and the connect handler reads IsDBConnected after the dialog closes
 * to enable the action buttons and load the device alias list. Backup, import and export run their
 * database and file work on thread-pool tasks and post progress lines to tbResults through the
 * dispatcher, because the text box belongs to the UI thread. Import picks a routine from the file
 * name, which is also the target collection name, and upserts each record on the fields that
 * identify it. Export either merges several series into one CSV aligned on whole seconds or writes
 * one CSV per series.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using Peldenor.Sensor;
using Peldenor.ZALVATIA.Datatool;
using MongoDB.Bson.Serialization;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace Peldenor.Datatool
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Global settings are loaded once when the window is created, so UnitSelections is filled
        /// before ExportData reads it for headings and unit conversion.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            PeldenorSFGlobalSettings.Instance.LoadSettings();
        }

        /// <summary>
        /// Alias list read from the database on each successful connect; it stays null until then.
        /// It is handed to the data-point dialog and used when building merged CSV headings.
        /// </summary>
        private List<DeviceAlias> _deviceAlias;

        /// <summary>
        /// Static so that other windows can set and read the shared connection. BtnConnectDB_Click
        /// enables the backup, cleaning, import and export buttons only when IsDBConnected is true.
        /// </summary>
        public static IMongoClient MongoClient { get; set; }
        public static IMongoDatabase MongoDB { get; set; }
        public static bool IsDBConnected { get; set; }
        /// <summary>
        /// The connection dialog is modal, so IsDBConnected is read only after it closes. On
        /// failure the buttons are left as they were and only the message changes.
        /// </summary>
        private void BtnConnectDB_Click(object sender, RoutedEventArgs e)
        {
            var dbConWin = new DBConnectionWin {Owner = this};
            dbConWin.ShowDialog();

            if (IsDBConnected)
            {
                btnBackup.IsEnabled = true;
                btnCleaning.IsEnabled = true;
                btnDataImport.IsEnabled = true;
                btnExport.IsEnabled = true;
                // Reconnecting reloads the alias list, so aliases changed by an import show up
                // after the next connect.
                _deviceAlias = Helpers.RetriveAlias(MongoDB);
                tbResults.Text = "Connected to ZALVATIA database.\r\n";
            }
            else
                tbResults.Text = "Failed to connect to ZALVATIA database.\r\n";

        }

        private void BtnCleaning_Click(object sender, RoutedEventArgs e)
        {
            var dcWin = new DataCleaningWin { Owner = this };
            dcWin.ShowDialog();
        }

        /// <summary>
        /// Each collection is written to "&lt;name&gt;.zalvatia" in the folder chosen in BackupWin.
        /// Collection names are listed on the UI thread before the task starts. An error in one
        /// collection is reported and the loop goes on to the next, so a run can leave a partial
        /// backup.
        /// </summary>
        private async void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new BackupWin {Owner = this};

            var dlgResult = dlg.ShowDialog();
            // A false dialog result means the user cancelled; the handler ends without touching
            // tbResults or the database.
            if (!dlgResult.Value)
            {
                return;
            }

            var collections = MongoDB.ListCollectionNames().ToList();

            tbResults.Text = "\r\n";
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                foreach (var colname in collections)
                {
                    
                    try
                    {
                        // The background task may not touch tbResults itself; Invoke runs the
                        // append on the UI thread and waits until it has finished.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbResults.AppendText("Backup " + colname + ". \r\n");
                        });

                        var builder = Builders<BsonDocument>.Filter;
                        FilterDefinition<BsonDocument> filter;

                        // Collections whose name ends with "_measurements" (ignoring case) are
                        // limited to the chosen time range unless RetrieveAll is set; every other
                        // collection is copied whole. For example "D1_S_C_Measurements" with
                        // RetrieveAll false gets the range filter, while "DeviceAlias" always gets
                        // the empty filter.
                        if (!colname.ToString().ToLower().EndsWith("_measurements") || dlg.RetrieveAll)
                        {
                            filter = new BsonDocument();

                        }
                        else
                        {
                            // T holds UTC ticks, so the dialog times are converted to UTC before
                            // taking Ticks. Both bounds are inclusive.
                            filter = builder.Gte("T", dlg.StartTime.ToUniversalTime().Ticks) & builder.Lte("T", dlg.EndTime.ToUniversalTime().Ticks);

                        }

                        // _id and _t are left out of the file, so the import routines match
                        // records on their own key fields such as T, Timestamp or DeviceID rather
                        // than on _id.
                        var list = MongoDB.GetCollection<BsonDocument>(colname.ToString())
                            .Find(filter)
                            .Project(Builders<BsonDocument>.Projection.Exclude("_id").Exclude("_t")).ToList();

                        // FileMode.Create replaces any earlier backup file of the same collection
                        // in that folder.
                        using (Stream sourceStream = new FileStream(Path.Combine(dlg.Path, colname + ".zalvatia"), FileMode.Create, FileAccess.Write))
                        {
                            // The records are wrapped under a property named "data"; every import
                            // routine reads deserialized.data, so this name links backup files to
                            // import.
                            var localvar = new { data = list };

                            // FixOldBinarySubTypeOnOutput writes values that use the old binary
                            // subtype with the current binary subtype.
                            var result = localvar.ToBson(localvar.GetType(), new BsonBinaryWriterSettings { FixOldBinarySubTypeOnOutput = true });

                            sourceStream.Write(result, 0, result.Length);
                        }



                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbResults.AppendText("Backup " + colname + " is done.\r\n");
                        });

                    }
                    catch (Exception ex)
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbResults.AppendText(ex.Message + ". \r\n");
                        });
                    }
                  
                   
                }
            });

        }
        /// <summary>
        /// The file name without its extension becomes the collection name, so
        /// "DeviceAlias.zalvatia" goes back into "DeviceAlias". The lower-cased name picks the
        /// routine: "measurements_meta", "deviceevents", "deviceexcpetions", "deviceproperties" and
        /// "devicealias" have their own handling, and any other name is treated as a measurement
        /// series of T/V points.
        /// </summary>
        private async Task ImportFile(string file)
        {
            string collectionName = Path.GetFileNameWithoutExtension(file);
          
            var collection = MongoDB.GetCollection<BsonDocument>(collectionName);
            if (collection == null)
            {
                MongoDB.CreateCollection(collectionName);
            }

            var indexKeysDefinition = Builders<BsonDocument>.IndexKeys;
            if (collectionName.ToLower() == "measurements_meta")
            {
                await ImportMeasurementMeta(file, collection);
            }
            else if (collectionName.ToLower() == "deviceevents" || collectionName.ToLower() == "deviceexcpetions" ||
                     collectionName.ToLower() == "deviceproperties")
            {

                // An ascending Timestamp index supports the per-record upsert filter on Timestamp;
                // asking MongoDB for an index that already exists with the same keys and options
                // leaves it as it is.
                var createIndex = new CreateIndexModel<BsonDocument>(indexKeysDefinition.Ascending("Timestamp"));
                await collection.Indexes.CreateOneAsync(createIndex).ConfigureAwait(false);

                await ImportDeviceEventsProperties(file, collection);
            }
            else if (collectionName.ToLower() == "devicealias")
            {
               
                await ImportDeviceAlias(file, collection);
            }
            else
            {
                // Same as above for T, the key that ImportMeasurement upserts on.
                var createIndex = new CreateIndexModel<BsonDocument>(indexKeysDefinition.Ascending("T"));
                await collection.Indexes.CreateOneAsync(createIndex).ConfigureAwait(false);
                await ImportMeasurement(file, collection);
            }

            
        }
        /// <summary>
        /// Reads lines of the form "value,ticks" and stops at the end of the file or at the first
        /// empty line. Lines starting with "V" are skipped as headers. The value is rounded to two
        /// decimals, so "12.3456,637500000000000000" stores V 12.35 with T 637500000000000000 held
        /// as a double.
        /// </summary>
        private void ImportMeasurementCSV(string file, IMongoCollection<BsonDocument> collection)
        {
            using (StreamReader sr = new StreamReader(file))
            {
                int nCounter = 0;
                string line = sr.ReadLine();
                while (string.IsNullOrEmpty(line) == false)
                {
                    if (!line.StartsWith("V"))
                    {
                        var fields = line.Split(',');
                        var data = Math.Round(float.Parse(fields[0]), 2);

                        double time = long.Parse(fields[1]);
                        var filter = Builders<BsonDocument>.Filter.Eq("T", time);
                        // Rows whose T is already stored are skipped, so existing values are never
                        // overwritten and a T repeated in the file is written and counted only
                        // once.
                        if (collection.Find(filter).ToList().Count == 0)
                        {
                            var bsonDocument = new BsonDocument { { "V", data }, { "T", time } };
                            var filterDelete = Builders<BsonDocument>.Filter.Eq("T", time);
                            var update = Builders<BsonDocument>.Update.Set("V", data)
                                .Set("T", time);
                            // The lookup above has just found no document with this T, so the
                            // upsert inserts a new V/T document.
                            collection.UpdateOne(filterDelete, update, new UpdateOptions
                            {
                                IsUpsert = true
                            });
                            nCounter++;
                        }
                    }

                    line = sr.ReadLine();
                }
                // Writes to tbResults directly, so this method has to be called on the UI thread.
                tbResults.AppendText($"importing {file} is done. total records {nCounter} imported.\r\n");
            }
        }

        /// <summary>
        /// Each record is upserted by T with only T and V kept, so any other fields in the file are
        /// dropped and a point already stored at the same T gets its value replaced. The count
        /// covers every record processed, both inserts and replacements.
        /// </summary>
        private async Task ImportMeasurement(string file, IMongoCollection<BsonDocument> collection)
        {
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {

                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("importing " + file + ". Please wait...\r\n");
                });

                using (BinaryReader b = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    // The whole file is read into memory and deserialized as dynamic, so BSON
                    // documents become ExpandoObjects and the "data" array becomes a list whose
                    // items expose members such as T and V.
                    dynamic deserialized = BsonSerializer.Deserialize<dynamic>(b.ReadBytes((int) b.BaseStream.Length));

                    int count = 0;

                    foreach (var item in deserialized.data)
                    {
                        var filter = Builders<BsonDocument>.Filter.Eq("T", item.T);
                        var replaceoptopns = new ReplaceOptions() {IsUpsert = true};
                        var doc = new BsonDocument();
                        doc.Add("T", item.T);
                        doc.Add("V", item.V);
                        var newdoc = doc;
                        // With IsUpsert, ReplaceOne inserts the document when no match exists and
                        // otherwise replaces the first matching document entirely.
                        collection.ReplaceOne(filter, newdoc, replaceoptopns);
                        count++;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText($"importing {file} is done.\r\ntotal records {count} imported.\r\n");
                    });
                }
            });

        }

        /// <summary>
        /// importing data file (not csv)
        /// </summary>
        public async Task ImportAllOtherFiles(string file, IMongoCollection<BsonDocument> collection)
        {
            // Each record is turned into JSON text and parsed back into a BsonDocument. InsertOne
            // does no duplicate check, so importing the same file twice stores its records twice.
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                using (BinaryReader b = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    dynamic deserialized = BsonSerializer.Deserialize<dynamic>(b.ReadBytes((int) b.BaseStream.Length));

                    int count = 0;

                    foreach (var item in deserialized.data)
                    {
                        string jsonstr = ((JObject)item).ToString();
                        var bsonDoc = BsonDocument.Parse(jsonstr);
                        collection.InsertOne(bsonDoc);
                        count++;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText($"importing {file} is done. total records {count} imported.\r\n");
                    });
                }
            });
        }

        /// <summary>
        /// Records keep all their fields and are upserted on Timestamp. Two records in a file with
        /// the same Timestamp end as one document holding the later record.
        /// </summary>
        public async Task ImportDeviceEventsProperties(string file, IMongoCollection<BsonDocument> collection)
        {
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                using (BinaryReader b = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    dynamic deserialized = BsonSerializer.Deserialize<dynamic>(b.ReadBytes((int) b.BaseStream.Length));

                    int count = 0;

                    foreach (dynamic item in deserialized.data)
                    {
                        // The ExpandoObject is converted field by field into a BsonDocument, so
                        // the stored document matches the backed-up record apart from _id.
                        BsonDocument bdoc = (item as ExpandoObject).ToBsonDocument<ExpandoObject>();
                        var filter = Builders<BsonDocument>.Filter.Eq("Timestamp", item.Timestamp);
                        var replaceoptopns = new ReplaceOptions() {IsUpsert = true};
                        collection.ReplaceOne(filter, bdoc, replaceoptopns);
                        count++;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText($"importing {file} is done.\r\ntotal records {count} imported.\r\n");
                    });
                }
            });

        }

        /// <summary>
        /// Upserts each alias record on DeviceID, so there is at most one document per device after
        /// import, and the file's version replaces any alias already stored for that device.
        /// </summary>
        public async Task ImportDeviceAlias(string file, IMongoCollection<BsonDocument> collection)
        {
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                using (BinaryReader b = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    dynamic deserialized = BsonSerializer.Deserialize<dynamic>(b.ReadBytes((int) b.BaseStream.Length));

                    int count = 0;

                    foreach (dynamic item in deserialized.data)
                    {
                        BsonDocument bdoc = (item as ExpandoObject).ToBsonDocument<ExpandoObject>();
                        var filter = Builders<BsonDocument>.Filter.Eq("DeviceID", item.DeviceID);
                        var replaceoptopns = new ReplaceOptions() {IsUpsert = true};
                        collection.ReplaceOne(filter, bdoc, replaceoptopns);
                        count++;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText($"importing {file} is done.\r\ntotal records {count} imported.\r\n");
                    });
                }
            });

        }

        /// <summary>
        /// Upserts each record on the combination of Device, Source and Channel. A record that
        /// fails, for example because it lacks one of those members and the dynamic access throws,
        /// is skipped silently and not counted, so the count can be lower than the number of
        /// records in the file.
        /// </summary>
        public async Task ImportMeasurementMeta(string file, IMongoCollection<BsonDocument> collection)
        {
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                using (BinaryReader b = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    dynamic deserialized = BsonSerializer.Deserialize<dynamic>(b.ReadBytes((int) b.BaseStream.Length));

                    int count = 0;

                    foreach (dynamic item in deserialized.data)
                    {
                        try
                        {
                            BsonDocument bdoc = (item as ExpandoObject).ToBsonDocument<ExpandoObject>();
                            var filter = Builders<BsonDocument>.Filter.Eq("Device", item.Device) &
                                         Builders<BsonDocument>.Filter.Eq("Source", item.Source) &
                                         Builders<BsonDocument>.Filter.Eq("Channel", item.Channel);
                            var replaceoptopns = new ReplaceOptions() {IsUpsert = true};
                            collection.ReplaceOne(filter, bdoc, replaceoptopns);
                            count++;
                        }
                        catch (Exception)
                        {

                        }
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText($"importing {file} is done.\r\ntotal records {count} imported.\r\n");
                    });
                }
            });

        }

        /// <summary>
        /// Files are imported one after another, each import awaited before the next starts. An
        /// exception from one file is shown and the loop moves on. The awaits here resume on the UI
        /// thread, so the catch block can write to tbResults directly.
        /// </summary>
        private async void BtnDataImport_Click(object sender, RoutedEventArgs e)
        {
            var openDialog = new CommonOpenFileDialog
            {
                Multiselect = true
            };
            var dlgResult = openDialog.ShowDialog();
            // Only Cancel is treated as abort; any other result goes on with the selected file
            // names.
            if (dlgResult == CommonFileDialogResult.Cancel)
            {
                return;
            }

            foreach (string file in openDialog.FileNames)
            {
                try
                {
                    await ImportFile(file);
                }
                catch (Exception ex)
                {
                    tbResults.AppendText(ex.Message + ". \r\n");
                }
            }
        }

        /// <summary>
        /// Initial prompt shown before any connection exists; BtnConnectDB_Click overwrites it.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
             tbResults.Text = "Please connect to ZALVATIA database before perform any actions";
        }

        /// <summary>
        /// The selection dialog supplies the data points, time range, target file name and the
        /// OneByOne flag. An empty or null selection ends the handler. Times are converted to UTC
        /// because stored T values are UTC ticks.
        /// </summary>
        private async void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            var dataPointWin = new DataPointSelectionWin();
            dataPointWin.Owner = this;
            dataPointWin.DeviceAlias = _deviceAlias;
            dataPointWin.ShowDialog();
            if (dataPointWin.SelectedDataPoints == null||dataPointWin.SelectedDataPoints.Count == 0)
            {
                return;
            }

            if (!dataPointWin.OneByOne)
            {
                await ExportData(dataPointWin.SelectedDataPoints, dataPointWin.StartTime.ToUniversalTime(), dataPointWin.EndTime.ToUniversalTime(), dataPointWin.FileName);
            }
            else
            {

                // In one-by-one mode only the folder of the chosen file name is used; each series
                // gets its own file there.
                var folder = Path.GetDirectoryName(dataPointWin.FileName);

                await ExportDataMultipleFile(dataPointWin.SelectedDataPoints, dataPointWin.StartTime.ToUniversalTime(), dataPointWin.EndTime.ToUniversalTime(), folder);
            }
        }
       
        /// <summary>
        /// Loads each selected series in parallel into a map keyed
        /// "Device|Source|Channel|Measurement", gathers every whole second that occurs in any
        /// series, then writes one row per second with one column per series. Columns follow the
        /// sorted key order, and a cell is empty when that series has no sample in that second.
        /// </summary>
        public async Task ExportData(List<Measurement> dps, DateTime start, DateTime end, string fileName)
        {
            var data = new ConcurrentDictionary<string, List<TimeValuePair>>();
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data, please wait......\r\n");
                });
                var builder = Builders<TimeValuePair>.Filter;
                var filter = builder.Gte("T", start.Ticks) & builder.Lte("T", end.Ticks);
                
                Parallel.ForEach(dps, (dp) =>
                {
                    // Example: Device "D1", Source "S", Channel "C" reads collection
                    // "D1_S_C_Measurements" and stores its points under "D1|S|C|Measurement"; the
                    // suffix matches the "_measurements" check used by backup.
                    string mcname = dp.Device + "_"+dp.Source+"_"+dp.Channel+"_Measurements";
                    string datakey = dp.Device + "|" + dp.Source + "|" + dp.Channel+"|Measurement";

                    // The sort by T is needed because the merge loop below walks each list from
                    // its front in time order.
                    var list = MongoDB.GetCollection<TimeValuePair>(mcname)
                        .Find(filter)
                        .Sort(Builders<TimeValuePair>.Sort.Ascending("T"))
                        .Project(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList();

                    // GetOrAdd keeps the first list stored for a key, so a point selected twice
                    // gives a single column.
                    data.GetOrAdd(datakey, list);
                });

                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data completed.\r\n");
                });


                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Prepareing data to write......\r\n");
                });

                // Sorted set of the whole seconds present in any series; only the keys are used,
                // ascending, to drive the rows.
                var keylist = new SortedList<double, double>();
                // 10,000,000 ticks per second. T 637500000012345678 gives second 63750000001;
                // integer division truncates, so all samples within the same second share one row.
                int timeconstant = 10000000;
                foreach (var k in data.Keys)
                {
                    foreach (var item in data[k])
                    {
                        long t = (long)item.T / timeconstant;
                        if (!keylist.ContainsKey(t))
                        {
                            keylist.Add(t, t);
                        }
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Trying to combine and write data to file, this process might take a while, please wait......\r\n");
                });
                using (var sw = new StreamWriter(fileName))
                {

                    List<string> headings = new List<string>();
                    headings.Add("Timestamp");

                    Dictionary<string, string> selectedTypes = new Dictionary<string, string>();

                    // Headings are built in sorted key order; resultDataList below is also a
                    // SortedList over the same keys, so values line up with their headings.
                    var sortDic = new SortedList<string, string>();
                    foreach (var item in data.Keys)
                    {
                        sortDic.Add(item,item);
                    }
                    foreach (var item in sortDic.Keys)
                    {
                        // dids starts as [Device, Source, Channel, "Measurement"]. When the point
                        // is found, the fourth part becomes its Type and the unit is appended, so
                        // "D1|S|C|Measurement" with Type "Temperature" and unit "K" gives the
                        // heading "D1.S.C.Temperature.K".
                        var dids = item.Split('|').ToList();
                        var deviceAlias = string.Empty;
                        // FindLastIndex means that if the same channel appears more than once in
                        // the selection, the last entry's Type and Unit are used.
                        var dpIndex= dps.FindLastIndex(o => o.Device == dids[0] && o.Source == dids[1] && o.Channel == dids[2]);
                        if (dpIndex >= 0)
                        {
                            string unit = dps[dpIndex].Unit;
                            // A unit chosen in the global settings for this Type replaces the
                            // stored unit in the heading, matching the conversion applied to the
                            // values below.
                            if (PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(dps[dpIndex].Type))
                            {
                                unit = PeldenorSFGlobalSettings.Instance.UnitSelections[dps[dpIndex].Type];
                            }
                            dids[3] = dps[dpIndex].Type;
                            dids.Add(unit);
                            // Keys without a matching point get no entry here, so their values are
                            // written unconverted.
                            selectedTypes.Add(item, dps[dpIndex].Type);
                        }

                        deviceAlias = Helpers.FindAlias(dids[0], dids[1], _deviceAlias);

                        var allstr = string.Join(".", dids);
                        var oldChannelStr = $"{dids[0]}.{dids[1]}.{dids[2]}";
                        // When an alias is found, the "Device.Source.Channel" prefix of the
                        // heading is replaced by it, leaving the type and unit parts in place.
                        if (deviceAlias != null)
                        {
                            allstr = allstr.Replace(oldChannelStr, deviceAlias);
                        }
                        headings.Add(allstr);
                    }
                    sw.WriteLine(string.Join(",", headings));

                    SortedList<string, string> resultDataList = new SortedList<string, string>();

                    foreach (var item in data.Keys)
                    {
                        resultDataList.Add(item,item);
                    }
                    // Works as a merge over the time-sorted lists: for each second, each series
                    // first drops samples from earlier seconds, then uses its front sample if it
                    // falls in this second. Only the first sample of a second is exported; later
                    // ones in that second are dropped when the next row is built.
                    foreach (var key in keylist.Keys)
                    {
                        var listAll = new List<string>();

                        // The second is turned back into UTC ticks (63750000001 →
                        // 637500000010000000) and printed as local time in the current culture's
                        // "G" format.
                        DateTime dt = new DateTime((long)(key * timeconstant), DateTimeKind.Utc);
                       
                        listAll.Add(dt.ToLocalTime().ToString("G"));

                        // The series are handled in parallel; each iteration reads and changes
                        // only its own list data[kk] and its own entry resultDataList[kk].
                        Parallel.ForEach(data.Keys, kk =>
                        {
                            while (data[kk].Count > 0 && ((long)data[kk][0].T / timeconstant) < key)
                            {
                                data[kk].RemoveAt(0);
                            }
                            var data1 = data[kk].FirstOrDefault();
                            if (data1 != null)
                            {
                                if (((long)data1.T / timeconstant) == key)
                                {
                                    // Values whose Type has a unit selection are converted to that
                                    // unit through MeasurementUtil before being written; the rest
                                    // are written as stored.
                                    if (selectedTypes.ContainsKey(kk) && PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(selectedTypes[kk]))
                                    {
                                        var selectedUnit = PeldenorSFGlobalSettings.Instance.UnitSelections[selectedTypes[kk]];
                                        var newValue = Sensor.Utils.MeasurementUtil.Instance.ConvertToSpecified((Single)data1.V, 2, selectedTypes[kk], selectedUnit,true);

                                        resultDataList[kk] = newValue.ToString();
                                    }
                                    else
                                    {
                                        resultDataList[kk] = data1.V.ToString();
                                    }
                                    // The used sample is removed, so the front of the list is
                                    // always the next unexported sample.
                                    data[kk].RemoveAt(0);
                                }
                                else
                                {
                                    // The front sample belongs to a later second; it stays in the
                                    // list and the cell for this second is left empty.
                                    resultDataList[kk] =("");
                                }
                            }
                            else
                            {
                                resultDataList[kk] = ("");
                            }
                        });
                        foreach (var resultKey in resultDataList.Keys)
                        {

                            listAll.Add(resultDataList[resultKey]);

                        }

                        sw.WriteLine(string.Join(",", listAll));
                    }

                }
            });



            // Runs after the await, back on the UI thread, so Invoke here executes the append on
            // that same thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                tbResults.AppendText($"Data exported sucessfully to {fileName} .\r\n");
            });

        }

        /// <summary>
        /// Returns null when no aliases are loaded or the device has none. When the device has no
        /// channel aliases, or none for this channel, it returns "AliasName.channel"; otherwise it
        /// returns the channel's own alias alone. For example, a device aliased "Pump" with no
        /// channel aliases and channel "C" gives "Pump.C".
        /// </summary>
        private string findAlias(string id, string channel)
        {
            if (_deviceAlias == null) return null;

            var index = _deviceAlias.FindIndex(o => o.DeviceID == id);
            if (index < 0) return null;

            if (_deviceAlias[index].AliasChannels == null || _deviceAlias[index].AliasChannels.Count == 0)
                return $"{_deviceAlias[index].AliasName}.{channel}";
            else
            {
                var ind = _deviceAlias[index].AliasChannels.FindIndex(o => o.Channel == channel);
                if (ind < 0)
                {
                    return $"{_deviceAlias[index].AliasName}.{channel}";
                }
                return $"{_deviceAlias[index].AliasChannels[ind].Alias}";
            }
        }

        /// <summary>
        /// Writes one CSV per selected series into the given folder, with rows of "local
        /// time,value" and no header. The series are processed in parallel. Unlike ExportData there
        /// is no per-second alignment, sorting or unit conversion, and rows come in the order the
        /// query returns them.
        /// </summary>
        public async Task ExportDataMultipleFile(List<Measurement> dps, DateTime start, DateTime end, string path)
        {
            var factory = new TaskFactory();
            await factory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data, please wait......\r\n");
                });
                var builder = Builders<TimeValuePair>.Filter;
                var filter = builder.Gte("T", start.Ticks) & builder.Lte("T", end.Ticks);

                Parallel.ForEach(dps, (dp) =>
                {
                    string mcname = dp.Device + "_" + dp.Source + "_" + dp.Channel + "_Measurements";
                    // Characters that are not allowed in file names are replaced by "_": Device
                    // "D1", Source "S", Channel "C", Type "Speed", Unit "m/s" gives
                    // "D1.S.C.Speed.m_s.csv".
                    string datakey = string.Join("_", (dp.Device + "." + dp.Source + "." + dp.Channel + "."+dp.Type+"."+dp.Unit+".csv").Split(Path.GetInvalidFileNameChars()));

                    var list = MongoDB.GetCollection<TimeValuePair>(mcname)
                        .Find(filter)
                        .Project(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText("Write to "+datakey+".\r\n");
                    });
                    using (var wd=new StreamWriter(Path.Combine(path, datakey)))
                    {
                        foreach (var item in list)
                        {
                            
                            // T is used directly as ticks, so sub-second detail reaches the time
                            // conversion, though the "G" format prints only whole seconds.
                            DateTime dt = new DateTime((long)item.T, DateTimeKind.Utc);
                            var time = dt.ToLocalTime().ToString("G");

                            wd.WriteLine($"{time},{item.V}");
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText("Write to " + datakey + " is completed\r\n");
                    });
                    
                });

            

                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText($"Data exported sucessfully to folder {path}.\r\n");
                });
            });

        }

    }
}
