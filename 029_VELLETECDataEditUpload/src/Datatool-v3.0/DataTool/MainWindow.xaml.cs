/*
 * Main control window for a MongoDB store of device measurements. A successful connect enables
 * backup, cleaning, import and export. Backup writes each collection to a ".zalvatia" BSON file.
 * Import reads those files back and picks an upsert routine from the file name. Export reads
 * per-channel measurement collections over a UTC tick range and writes CSV, either merged into one
 * row per second or as one file per data point. The static MongoDB handle and IsDBConnected flag,
 * plus the alias list loaded at connect time, are shared by all paths. Long work runs on a worker
 * task, and every write to tbResults from there goes through Dispatcher.Invoke.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Dynamic;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using Peldenor.Sensor;
using System.Collections;
using System.Windows.Controls;
using Peldenor.Sensor.Utils;

namespace Peldenor.ZALVATIA.Datatool
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so the client is shared by every MainWindow and reachable without an instance.
        /// </summary>
        public static IMongoClient MongoClient { get; set; }
        /// <summary>
        /// Every backup, import and export method reads this handle. This class never assigns it,
        /// so it is assumed to be set before the data buttons are enabled.
        /// </summary>
        public static IMongoDatabase MongoDB { get; set; }

        /// <summary>
        /// Read right after the connection dialog closes to decide whether to enable the data
        /// buttons.
        /// </summary>
        public static bool IsDBConnected { get; set; }

        /// <summary>
        /// Null until the first successful connect. Export passes it to the selection dialog and
        /// uses it to rename CSV header columns.
        /// </summary>
        List<DeviceAlias> _deviceAlias;
        public MainWindow()
        {
            InitializeComponent();
            // Loaded up front because the unit helpers below read UnitSelections from these
            // settings during export.
            PeldenorSFGlobalSettings.Instance.LoadSettings();
        }

        private void BtnConnectDB_Click(object sender, RoutedEventArgs e)
        {
            DBConnectionWin dlg = new DBConnectionWin();
            dlg.Owner = this;
            // ShowDialog blocks until the dialog closes, so the flag checked next reflects what
            // happened in that dialog.
            dlg.ShowDialog();
            if (IsDBConnected)
            {
                btnBackup.IsEnabled = true;
                btnCleaning.IsEnabled = true;
                btnDataImport.IsEnabled = true;
                btnExport.IsEnabled = true;
                // Re-fetched on every successful connect, so export headers follow the aliases of
                // the current database.
                _deviceAlias = Helpers.RetriveAlias(MongoDB);
                tbResults.Text = "Connected to ZALVATIA database.\r\n";
            }
            else
            {
                tbResults.Text = "Failed to connect to ZALVATIA database.\r\n";
            }
        }

        private void BtnCleaning_Click(object sender, RoutedEventArgs e)
        {
            DataCleaningWin dlg = new DataCleaningWin();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        private async void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            BackupWin dlg = new BackupWin();
            dlg.Owner = this;
            // Backup proceeds only when the dialog returns true; closing or cancelling returns
            // here.
            if (!dlg.ShowDialog().Value)
                return;

            // Names are listed on the UI thread before the worker starts, so the loop walks a
            // fixed snapshot of collections.
            var collections = MongoDB.ListCollectionNames().ToList();
            tbResults.Text = "\r\n";
            var taskFactory = new TaskFactory();
            // Runs on a thread-pool thread, which is why each tbResults update below is marshalled
            // through the dispatcher.
            await taskFactory.StartNew(() =>
            {
                foreach (var colname in collections)
                {
                    // The try is per collection, so a failure logs its message and the loop moves
                    // on to the next collection.
                    try
                    {

                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            tbResults.AppendText("Backup " + colname + ". \r\n");
                        });

                        FilterDefinition<dynamic> filter;
                        // Only collections whose names end in "_measurements" (any case) are
                        // time-filtered, and only when RetrieveAll is false. T holds UTC ticks, so
                        // the dialog's local times are converted first. Other collections, such as
                        // deviceevents, are always copied whole.
                        if (colname.ToString().ToLower().EndsWith("_measurements") && !dlg.RetrieveAll)
                            filter = Builders<dynamic>.Filter.Gte("T", dlg.StartTime.ToUniversalTime().Ticks) & Builders<dynamic>.Filter.Lte("T", dlg.EndTime.ToUniversalTime().Ticks);
                        else
                            filter = new BsonDocument();

                        // The projection drops _id and _t, so the file holds only the data fields
                        // and the import upserts decide document identity.
                        var mylist = MongoDB.GetCollection<dynamic>(colname.ToString()).Find(filter).Project(Builders<dynamic>.Projection.Exclude("_id").Exclude("_t")).ToList();
                        // The file is named after the collection, and ImportFile takes the
                        // collection name back from the file name, so a restore targets the same
                        // collection. FileMode.Create overwrites an existing backup.
                        using (var fs = new FileStream(Path.Combine(dlg.Path, colname.ToString() + ".zalvatia"), FileMode.Create, FileAccess.Write))
                        {
                            // The import methods read the records back from a top-level data array
                            // (output.data), so the list is wrapped before serializing.
                            var wrapper = new DataWrapper<List<BsonDocument>>(mylist);
                            var data = wrapper.ToBson(wrapper.GetType(), new BsonBinaryWriterSettings { FixOldBinarySubTypeOnOutput = true });
                            fs.Write(data, 0, data.Length);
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
        /// Chooses the target collection and import routine from the file name without its
        /// extension. For example, "D1_S_C_Measurements.zalvatia" goes to collection
        /// "D1_S_C_Measurements" through the default branch.
        /// </summary>
        private async Task ImportFile(string file)
        {
            string colname = Path.GetFileNameWithoutExtension(file);
            var collection = MongoDB.GetCollection<BsonDocument>(colname);
            if (collection == null)
            {
                MongoDB.CreateCollection(colname);
            }
            var indexKeysDefinitionBuilder = Builders<BsonDocument>.IndexKeys;
            // Name matching is case-insensitive; meta records are upserted on Device, Source and
            // Channel, and no index is created for them.
            if (colname.ToLower() == "measurements_meta")
            {

                await ImportMeasurementMeta(file, collection);
            }
            else if (colname.ToLower() == "deviceevents" || colname.ToLower() == "deviceexcpetions" || colname.ToLower() == "deviceproperties")
            {
                // An ascending Timestamp index is created first because each upsert in the
                // following import filters on Timestamp.
                var createIndexModel = new CreateIndexModel<BsonDocument>(indexKeysDefinitionBuilder.Ascending("Timestamp"));
                // ConfigureAwait(false) lets the rest run off the UI thread. That holds because
                // the import methods touch tbResults only through the dispatcher.
                await collection.Indexes.CreateOneAsync(createIndexModel).ConfigureAwait(false);
                await ImportDeviceEventsProperties(file, collection);

            }
            else if (colname.ToLower() == "devicealias")
            {
                await ImportDeviceAlias(file, collection);
            }
            else
            {
                // Every name not matched above is treated as a measurement collection. It gets an
                // index on T, the field its upserts match on.
                var createIndexModel = new CreateIndexModel<BsonDocument>(indexKeysDefinitionBuilder.Ascending("T"));
                await collection.Indexes.CreateOneAsync(createIndexModel).ConfigureAwait(false);
                await ImportMeasurement(file, collection);
            }
        }

        /// <summary>
        /// Reads "value,ticks" lines until end of file or the first empty line. A line starting
        /// with "V" is taken as the header. The value is rounded to two decimals, so
        /// "3.14159,637000000000000000" stores V 3.14 with T 637000000000000000.
        /// </summary>
        private void ImportMeasurementCSV(string file, IMongoCollection<BsonDocument> collection)
        {
            using (StreamReader sr = new StreamReader(file))
            {
                int count = 0;
                string line = sr.ReadLine();
                while (!string.IsNullOrEmpty(line))
                {
                    //ignore header
                    if (!line.StartsWith("V"))
                    {
                        string[] values = line.Split(',');
                        var v = Math.Round(float.Parse(values[0]), 2);
                        double t = Int64.Parse(values[1]);
                        var filter = Builders<BsonDocument>.Filter.Eq("T", t);
                        // A row whose T already exists in the collection is skipped rather than
                        // overwritten, so count reflects only new rows.
                        var result = collection.Find(filter).ToList();
                        //if existing document found with same timeTag, ignore current one
                        if (result.Count == 0)
                        {
                            var document = new BsonDocument();
                            document.Add("V", v);
                            document.Add("T", t);
                            var filter1 = Builders<BsonDocument>.Filter.Eq("T", t);
                            var update = Builders<BsonDocument>.Update.Set("V", v).Set("T", t);
                            collection.UpdateOne(filter1, update, new UpdateOptions { IsUpsert = true });
                            count++;
                        }
                    }
                    line = sr.ReadLine();
                }
                // Writes to tbResults directly, so this method must be called on the UI thread.
                tbResults.AppendText(string.Format("importing {0} is done. total records {1} imported.\r\n", file, count));
            }
        }

        private async Task ImportMeasurement(string file, IMongoCollection<BsonDocument> collection)
        {
            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("importing " + file + ". Please wait...\r\n");
                });

                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    // The whole file is read into memory at once; ReadBytes takes an int, which
                    // limits a file to int.MaxValue bytes.
                    var output = BsonSerializer.Deserialize<dynamic>(reader.ReadBytes((int)reader.BaseStream.Length));
                    var count = 0;
                    foreach (var obj in output.data)
                    {
                        {
                            // Upserting on T means a re-import replaces a record with the same T
                            // instead of duplicating it. Only T and V are kept from each record.
                            var filter1 = Builders<BsonDocument>.Filter.Eq("T", obj.T);

                            var replaceOptions = new ReplaceOptions { IsUpsert = true };
                            var document = new BsonDocument();
                            document.Add("T", obj.T);
                            document.Add("V", obj.V);
                            var document1 = document;


                            collection.ReplaceOne(filter1, document1, replaceOptions);
                            // Counts every record processed, whether it replaced an existing
                            // document or inserted a new one.
                            count++;
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText(string.Format("importing {0} is done.\r\ntotal records {1} imported.\r\n", file, count));
                    });
                }
            });
        }
        /// <summary>
        /// Each record goes through its JSON text into a BsonDocument and is inserted as new.
        /// Nothing is matched, so importing the same file twice stores every record twice.
        /// </summary>
        public async Task ImportAllOtherFiles(string file, IMongoCollection<BsonDocument> collection)
        {
            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    var output = BsonSerializer.Deserialize<dynamic>(reader.ReadBytes((int)reader.BaseStream.Length));
                    var count = 0;

                    foreach (var obj in output.data)
                    {
                        var document = BsonDocument.Parse(((JObject)obj).ToString());
                        collection.InsertOne(document);
                        count++;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {

                        tbResults.AppendText(string.Format("importing {0} is done. total records {1} imported.\r\n", file, count));
                    });
                }
            });
        }

        /// <summary>
        /// Upserts device event or property records keyed on Timestamp. If two records in one file
        /// share a Timestamp, the later one replaces the earlier.
        /// </summary>
        public async Task ImportDeviceEventsProperties(string file, IMongoCollection<BsonDocument> collection)
        {
            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {

                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    var output = BsonSerializer.Deserialize<dynamic>(reader.ReadBytes((int)reader.BaseStream.Length));
                    var count = 0;

                    foreach (var obj in output.data)
                    {
                        // The record is viewed as an ExpandoObject so the whole record, with all
                        // its fields, becomes the stored document.
                        var obj1 = obj as ExpandoObject;

                        var document = obj1.ToBsonDocument();

                        var filter1 = Builders<BsonDocument>.Filter.Eq("Timestamp", obj.Timestamp);

                        var replaceOptions = new ReplaceOptions { IsUpsert = true };
                        collection.ReplaceOne(filter1, document, replaceOptions);
                        count++;
                    }

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText(string.Format("importing {0} is done.\r\ntotal records {1} imported.\r\n", file, count));
                    });
                }
            });
        }

        /// <summary>
        /// Upserts alias records keyed on DeviceID, so the collection keeps one document per device
        /// and the last record for a device in the file wins.
        /// </summary>
        public async Task ImportDeviceAlias(string file, IMongoCollection<BsonDocument> collection)
        {
            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    var output = BsonSerializer.Deserialize<dynamic>(reader.ReadBytes((int)reader.BaseStream.Length));
                    var count = 0;

                    foreach (var obj in output.data)
                    {
                        var obj1 = obj as ExpandoObject;

                        var document = obj1.ToBsonDocument();

                        var filter1 = Builders<BsonDocument>.Filter.Eq("DeviceID", obj.DeviceID);

                        var replaceOptions = new ReplaceOptions { IsUpsert = true };
                        collection.ReplaceOne(filter1, document, replaceOptions);
                        count++;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText(string.Format("importing {0} is done.\r\ntotal records {1} imported.\r\n", file, count));
                    });
                }
            });
        }

        /// <summary>
        /// Upserts measurement meta records keyed on the Device, Source and Channel triple,
        /// replacing the whole document for that triple.
        /// </summary>
        public async Task ImportMeasurementMeta(string file, IMongoCollection<BsonDocument> collection)
        {
            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                using (BinaryReader reader = new BinaryReader(File.Open(file, FileMode.Open, FileAccess.Read)))
                {
                    var output = BsonSerializer.Deserialize<dynamic>(reader.ReadBytes((int)reader.BaseStream.Length));
                    var count = 0;

                    foreach (var obj in output.data)
                    {
                        // The try is per record: a record that fails to convert or write is
                        // skipped silently and not counted. The reported total can therefore be
                        // below the number of records in the file.
                        try
                        {
                            var obj1 = obj as ExpandoObject;

                            BsonDocument document = obj1.ToBsonDocument();

                            var filter = Builders<BsonDocument>.Filter.Eq("Device", obj.Device) & Builders<BsonDocument>.Filter.Eq("Source", obj.Source) & Builders<BsonDocument>.Filter.Eq("Channel", obj.Channel);

                            var replaceOptions = new ReplaceOptions { IsUpsert = true };
                            collection.ReplaceOne(filter, document, replaceOptions);

                            count++;
                        }
                        catch (Exception) { }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                     {
                         tbResults.AppendText(string.Format("importing {0} is done.\r\ntotal records {1} imported.\r\n", file, count));
                     });
                }
            });
        }

        private async void BtnDataImport_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dlg = new CommonOpenFileDialog();
            dlg.Multiselect = true;
            // Only an explicit Cancel stops here; any other result goes on to import the selected
            // files.
            if (dlg.ShowDialog() == CommonFileDialogResult.Cancel)
                return;

            // Files are awaited one at a time, so each import finishes before the next starts.
            // Because this async void handler resumes on the UI thread, the catch can write to
            // tbResults directly.
            foreach (var file in dlg.FileNames)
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

        private void Window_Initialized(object sender, EventArgs e)
        {
            tbResults.Text = "Please connect to ZALVATIA database before perform any actions";
        }

        private async void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            DataPointSelectionWin dlg = new DataPointSelectionWin();
            dlg.Owner = this;
            dlg.DeviceAlias = _deviceAlias;
            // The dialog result itself is ignored; whether anything was selected decides if export
            // runs.
            dlg.ShowDialog();

            if (dlg.SelectedDataPoints == null || dlg.SelectedDataPoints.Count == 0)
                return;
            try
            {
                // Times are converted to UTC because stored T values are UTC ticks. OneByOne
                // writes one CSV per data point into the folder of the chosen file name instead of
                // one merged file.
                if (!dlg.OneByOne)
                    await ExportData(dlg.SelectedDataPoints, dlg.StartTime.ToUniversalTime(), dlg.EndTime.ToUniversalTime(), dlg.FileName);
                else
                {
                    var folder = Path.GetDirectoryName(dlg.FileName);
                    await ExportDataMultipleFile(dlg.SelectedDataPoints, dlg.StartTime.ToUniversalTime(), dlg.EndTime.ToUniversalTime(), folder);
                }
            }
            catch (Exception ex)
            {
                tbResults.AppendText(ex.Message + ". \r\n");
            }
        }


        public async Task ExportData(List<Measurement> dps, DateTime start, DateTime end, string fileName)
        {
            // A concurrent dictionary because it is filled from parallel queries, one per data
            // point.
            ConcurrentDictionary<string, List<TimeValuePair>> data = new ConcurrentDictionary<string, List<TimeValuePair>>();

            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data, please wait......\r\n");
                });
                FilterDefinitionBuilder<TimeValuePair> builder = Builders<TimeValuePair>.Filter;
                FilterDefinition<TimeValuePair> filter = builder.Gte("T", start.Ticks) & builder.Lte("T", end.Ticks);
                Parallel.ForEach(dps, dp =>
                {
                    // For Device "D1", Source "S", Channel "C" this reads collection
                    // "D1_S_C_Measurements" and stores it under key "D1|S|C|Measurement".
                    var collectionName = dp.Device + "_" + dp.Source + "_" + dp.Channel + "_Measurements";
                    var key = dp.Device + "|" + dp.Source + "|" + dp.Channel + "|Measurement";
                    var res = MongoDB.GetCollection<TimeValuePair>(collectionName).Find(filter).Project<TimeValuePair>(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList();

                    // If the same data point is selected twice, both map to one key and only the
                    // first result stored is kept.
                    data.GetOrAdd(key, res);
                });
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data completed.\r\n");
                });
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Prepareing data to write......\r\n");
                });
                SortedList<double, double> keys = new SortedList<double, double>();
                // 10,000,000 ticks of 100 ns make one second, so each key is a whole second. T
                // 637000000012345678 gives key 63700000001.
                int timeconstant = 10000000;
                // Builds the sorted union of seconds that have a sample in any series; each
                // becomes one CSV row.
                foreach (var col in data.Keys)
                {
                    foreach (var a in data[col])
                    {
                        var k = (long)a.T / timeconstant;
                        if (!keys.ContainsKey(k))
                            keys.Add(k, k);
                    }
                }
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Trying to combine and write data to file, this process might take a while, please wait......\r\n");
                });
                using (StreamWriter sw = new StreamWriter(fileName))
                {
                    //write header
                    List<string> headers = new List<string>();
                    headers.Add("Timestamp");
                    Dictionary<string, string> selectedTypes = new Dictionary<string, string>();

                    // Columns are ordered by the SortedList default string comparer. valueList
                    // below uses the same ordering, which keeps each value under its own header.
                    var orderedDataKeys = new SortedList<string, string>();
                    foreach (var key in data.Keys)
                    {
                        orderedDataKeys.Add(key, key);
                    }

                    foreach (var key in orderedDataKeys.Keys)
                    {
                        // tmp starts as [Device, Source, Channel, "Measurement"], taken from the
                        // dictionary key.
                        var tmp = key.Split('|').ToList();
                        //find Type
                        var idx = dps.FindLastIndex(o => o.Device == tmp[0] && o.Source == tmp[1] && o.Channel == tmp[2]);
                        if (idx >= 0)
                        {
                            var mappedUnit = MeasurementUtil.Instance.MapUnitToPredefinedTable(dps[idx].Unit, false);
                            mappedUnit = GetUserPreferredUnit(dps[idx].Type, mappedUnit);
                            // The header becomes "Device.Source.Channel.Type.Unit". A series with
                            // no match in dps keeps "Device.Source.Channel.Measurement" and gets
                            // no unit conversion.
                            tmp[3] = dps[idx].Type;
                            tmp.Add(mappedUnit);

                            selectedTypes.Add(key, dps[idx].Type);
                        }

                        var alias = Helpers.FindAlias(tmp[0], tmp[1], _deviceAlias);
                        var hd = string.Join(".", tmp);
                        var replaceKey = tmp[0] + "." + tmp[1] + "." + tmp[2];
                        // An alias, when found, replaces only the "Device.Source.Channel" prefix;
                        // the type and unit suffix stay.
                        if (alias != null)
                            hd = hd.Replace(replaceKey, alias);
                        headers.Add(hd);
                    }
                    sw.WriteLine(string.Join(",", headers));

                    // One slot per series, reused for every row. Each slot is overwritten on every
                    // row, either with a value or with an empty string.
                    SortedList<string, string> valueList = new SortedList<string, string>();
                    foreach (var col in data.Keys)
                    {
                        valueList.Add(col, col);
                    }

                    foreach (var k in keys.Keys)
                    {
                        List<string> line = new List<string>();
                        // Turns the second back into ticks at the start of that second and prints
                        // it in local time. The "G" format follows the current culture.
                        var t = new DateTime((long)(k * timeconstant), DateTimeKind.Utc);
                        line.Add(t.ToLocalTime().ToString("G"));
                        Parallel.ForEach(data.Keys, kk =>
                        {
                            // Takes the first sample of this series in this second; any other
                            // samples in the same second do not appear in the output.
                            var item = data[kk].Where(qq => (long)qq.T / timeconstant == k).FirstOrDefault();
                            if (item != null)
                            {
                                if (selectedTypes.ContainsKey(kk))
                                {
                                    var type = selectedTypes[kk];
                                    var mkey = kk.Replace("Measurement", string.Empty);
                                    // mkey is "D1|S|C|", matching the string built here from each
                                    // data point. The unit is null when no point matches.
                                    var unit = dps.Where(qq => (qq.Device + "|" + qq.Source + "|" + qq.Channel + "|").Equals(mkey))?.FirstOrDefault()?.Unit;
                                    var val = item.V;
                                    val = GetUserPreferredUnitValue(unit, type, val);
                                    valueList[kk] = val.ToString();
                                }
                                else
                                {
                                    valueList[kk] = item.V.ToString();
                                }
                                // Removing the written sample shrinks the list that later rows
                                // search.
                                data[kk].Remove(item);
                            }
                            else
                                valueList[kk] = "";
                        });
                        foreach (var d in valueList.Keys)
                        {
                            line.Add(valueList[d]);
                        }
                        sw.WriteLine(string.Join(",", line));
                    }
                }
            });

            Application.Current.Dispatcher.Invoke(() =>
            {
                tbResults.AppendText("Data exported sucessfully to " + fileName + " .\r\n");
            });
        }

        /// <summary>
        /// Returns null when there is no alias list or the device has none. A device without
        /// channel aliases gives "AliasName.channel". A matching channel alias is returned alone,
        /// without the device alias.
        /// </summary>
        private string findAlias(string id, string channel)
        {
            if (_deviceAlias == null)
                return null;
            var idx = _deviceAlias.FindIndex(o => o.DeviceID == id);
            if (idx < 0)
                return null;
            if (_deviceAlias[idx].AliasChannels == null || _deviceAlias[idx].AliasChannels.Count == 0)
                return _deviceAlias[idx].AliasName + "." + channel;
            var idx1 = _deviceAlias[idx].AliasChannels.FindIndex(o => o.Channel == channel);
            if (idx1 < 0)
                return _deviceAlias[idx].AliasName + "." + channel;
            else
                return _deviceAlias[idx].AliasChannels[idx1].Alias;
        }

        /// <summary>
        /// Each data point is queried and written in parallel to its own header-less CSV named
        /// "Device.Source.Channel.Type.UnitKey.csv". Two identical points therefore target the same
        /// file name.
        /// </summary>
        public async Task ExportDataMultipleFile(List<Measurement> dps, DateTime start, DateTime end, string path)
        {
            ConcurrentDictionary<string, List<TimeValuePair>> data = new ConcurrentDictionary<string, List<TimeValuePair>>();

            var taskFactory = new TaskFactory();
            await taskFactory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Retrieving data, please wait......\r\n");
                });
                FilterDefinitionBuilder<TimeValuePair> builder = Builders<TimeValuePair>.Filter;
                FilterDefinition<TimeValuePair> filter = builder.Gte("T", start.Ticks) & builder.Lte("T", end.Ticks);
                Parallel.ForEach(dps, dp =>
                {
                    var collectionName = dp.Device + "_" + dp.Source + "_" + dp.Channel + "_Measurements";
                    // The preferred unit is chosen first; its mapped form names the file, and the
                    // same unit is passed when converting each value.
                    var unit = GetUserPreferredUnit(dp.Type, dp.Unit);
                    string unitKey = MeasurementUtil.Instance.MapUnitToPredefinedTable(unit, true);
                    string type = dp.Type;
                    var key = dp.Device + "." + dp.Source + "." + dp.Channel + "." + type + "." + unitKey + ".csv";
                    // Records judged equal by TimeValuePairComparer are reduced to one before
                    // writing.
                    List<TimeValuePair> res = MongoDB.GetCollection<TimeValuePair>(collectionName).Find(filter).Project<TimeValuePair>(Builders<TimeValuePair>.Projection.Exclude("_id")).ToList()
                     .Distinct(new TimeValuePairComparer()).ToList();

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText("Write to " + key + ".\r\n");
                    });
                    using (StreamWriter sw = new StreamWriter(Path.Combine(path, key)))
                    {
                        foreach (var a in res)
                        {
                            // T is read as UTC ticks and written in local time using the culture's
                            // "G" format, followed by the converted value.
                            var t = new DateTime((long)a.T, DateTimeKind.Utc);
                            string timestr = t.ToLocalTime().ToString("G");
                            var val = a.V;
                            val = GetUserPreferredUnitValue(unit, type, val);
                            sw.WriteLine(string.Format("{0},{1}", timestr, val));
                        }
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        tbResults.AppendText("Write to " + key + " is completed\r\n");
                    });
                });
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbResults.AppendText("Data exported sucessfully to folder " + path + ".\r\n");
                });
            });
        }

        /// <summary>
        /// Returns the user's selected unit only when the unit is in the lookup table for this type
        /// and a selection exists for the resolved measurement type. In every other case the input
        /// unit comes back unchanged.
        /// </summary>
        private static string GetUserPreferredUnit(string type, string unit)
        {
            if (MeasurementUtil.Instance.IsUnitsJsonLookupMeasurementUnit(type, unit))
            {
                var selectedType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(unit,
                    MeasurementUtil.Instance.GetStandardMeasurementType(type));

                if (!string.IsNullOrEmpty(selectedType) && PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(selectedType))
                {
                    unit = PeldenorSFGlobalSettings.Instance.UnitSelections[selectedType];
                }
            }

            return unit;
        }

        /// <summary>
        /// Uses the same lookup as GetUserPreferredUnit. A convertible value goes to the user's
        /// selected unit through a float, so some double precision is lost. A unit outside the
        /// table is just rounded, for example 3.14159 becomes 3.14. A unit in the table with no
        /// user selection returns the value unchanged.
        /// </summary>
        private static double GetUserPreferredUnitValue(string unit, string type, double val)
        {
            if (MeasurementUtil.Instance.IsUnitsJsonLookupMeasurementUnit(type, unit))
            {
                var selectedType = MeasurementUtil.Instance.FindMeasurementTypeByUnit(unit,
                    MeasurementUtil.Instance.GetStandardMeasurementType(type));

                if (!string.IsNullOrEmpty(selectedType) && PeldenorSFGlobalSettings.Instance.UnitSelections.ContainsKey(selectedType))
                {
                    val = MeasurementUtil.Instance.ConvertToSpecified((float)val, 2,
                        selectedType,
                        PeldenorSFGlobalSettings.Instance.UnitSelections[selectedType],
                        true);
                }
            }
            else
            {
                val = Math.Round(val, 2);
            }

            return val;
        }

        private void BtnReportScheduler_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The scheduler opens only for a process running in the Administrator role; other
                // users get a message and nothing else happens.
                if (!(new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator)))
                {
                    MessageBox.Show("Please run ZALVATIA data tool as Administrator to access report schuduler.", "Stop", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // Any exception from the role check or the dialog is caught by the empty catch
                // below and discarded.
                ReportSchedulerWin dlg = new ReportSchedulerWin();
                dlg.Owner = this;
                dlg.ShowDialog();
            }
            catch
            { }
        }
    }
}
