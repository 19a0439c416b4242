/*
 * Stores and queries time-series sensor readings in MongoDB, with one data collection per device,
 * source and channel, and a shared "Measurements_Meta" collection that lists every channel. Each
 * data document holds a value "V" and a timestamp "T"; each meta document records Device, Source,
 * Channel, Name, Type, Unit, FirstTimeStamp and LastTimeStamp in that order. Several methods read
 * or overwrite meta fields by position, so that insert order matters. The read methods turn meta
 * documents into MeasurePoint requests that RetrieveData resolves in parallel, while the delete,
 * wipe and export paths walk the same collections. Almost every method returns early or returns an
 * empty value when DataStore reports no connection.
 */
namespace Peldenor.Infrastructure.Core
{
  using MongoDB.Bson;
  using MongoDB.Driver;
  using Peldenor.Sensor;
  using Peldenor.Sensor.Utils;
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Text;
  using System.Threading.Tasks;
  using log4net;

  public class DeviceMeasurements
  {
    #region Fields

    /// <summary>
    /// Created eagerly on first use of the type and shared through Instance; the private
    /// constructor stops other instances being made.
    /// </summary>
    static readonly DeviceMeasurements _instance = new DeviceMeasurements();

    /// <summary>
    /// Only SaveMeasurements locks on this, so saves run one at a time, but the other methods take
    /// no lock.
    /// </summary>
    private object _syncObj;

    #endregion Fields

    #region Instances

    public static DeviceMeasurements Instance
    {
      get
      {
        return _instance;
      }
    }

    private DeviceMeasurements()
    {
      this._syncObj = new object();
    }

    #endregion Instances

    #region Methods

    /// <summary>
    /// Each key of the dictionary is a source, and a value's position in its list is used as the
    /// channel number when naming the data collection. Example: key "S1" with values [a, b] writes
    /// a to the collection for channel "0" and b to the one for channel "1".
    /// </summary>
    public void SaveMeasurements(IDevice device, Dictionary<string, List<MeasuredValue>> measurements)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return;
      }

      // Holding the lock keeps the duplicate check and the insert for one value from interleaving
      // with another concurrent save.
      lock (_syncObj)
      {
        foreach (string key in measurements.Keys)
        {
          string deviceID = device.ID;
          int index = 0;
          foreach (MeasuredValue val in measurements[key])
          {
            // NaN and infinite readings are dropped without a document, but the index still
            // advances below, so later values keep their channel positions.
            if (!float.IsNaN(val.Value) && !float.IsInfinity(val.Value))
            {
              // 这里是新的存储数据的方式
              BsonDocument data = new BsonDocument();
              // The value is rounded to two decimals, so 3.14159 is stored as 3.14.
              data.Add("V", Math.Round(val.Value, 2));
              data.Add("T", (double)val.Timestamp);

              try
              {
                string collectionName = DataStore.Instance.GetCollectionName(deviceID, key, index.ToString());
                var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);
                // When enabled, a reading is skipped if its channel collection already has a
                // document with the same timestamp.
                if (device.Settings.FilterDuplicateReading)
                {
                  // Only store data not repeating itself
                  var builder = Builders<BsonDocument>.Filter;
                  var filter = builder.Eq("T", val.Timestamp);
                  var cursor = collection.Find(filter).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
                  var count = cursor.ToList().Count;
                  if (count > 0)
                  {
                    // The continue skips the increment at the end of the loop, so the index is
                    // advanced here to keep channel numbering aligned.
                    index++;
                    continue;
                  }
                }

                // A failure while looking up or inserting one value is swallowed, and the
                // remaining values are still processed.
                collection.InsertOne(data);
              }
              catch (Exception)
              {
              }
            }

            index++;
          }
        }
      }
    }

    /// <summary>
    /// Refreshes Type, Unit and LastTimeStamp of an existing meta entry from a value conversion; it
    /// creates nothing when no entry matches.
    /// </summary>
    public void UpdateMeasurementMetaData(IDevice device, ValueConversion vc)
    {
      if (!DataStore.Instance.IsConnected)
        return;

      if (null == device || null == vc)
        return;

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      string[] vals = new string[3];
      // The conversion key is split on '-': "Src-Ch" is read as source and channel of the passed
      // device, and "Dev-Src-Ch" names all three. The key must contain at least one '-', and parts
      // beyond the third are ignored.
      string[] splt = vc.Key.Split('-');
      var builder = Builders<BsonDocument>.Filter;
      if (splt.Length < 3)
      {
        vals[0] = device.ID;
        vals[1] = splt[0];
        vals[2] = splt[1];
      }
      else
      {
        vals[0] = splt[0];
        vals[1] = splt[1];
        vals[2] = splt[2];

      }
      var F = builder.Eq("Device", vals[0]) & builder.Eq("Source", vals[1]) & builder.Eq("Channel", vals[2]);
      var findChannelFluent = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
      if (null != findChannelFluent)
      {
        if (findChannelFluent.Count() > 0)
        {
          // SetElement works on positions, and with _id projected away positions 4, 5 and 7 are
          // Type, Unit and LastTimeStamp in the order the meta document is inserted.
          var metaData = findChannelFluent.First();
          metaData.SetElement(4, new BsonElement("Type", vc.Type));
          metaData.SetElement(5, new BsonElement("Unit", vc.Unit));
          metaData.SetElement(7, new BsonElement("LastTimeStamp", DateTime.UtcNow.Ticks));
          // The replacement carries no _id, so the stored document keeps its existing one.
          metaCollection.ReplaceOne(F, metaData);
        }
      }
    }

    /// <summary>
    /// Creates or refreshes one meta entry per reported channel. A value conversion whose key
    /// equals the dictionary key overrides the reported Type and Unit.
    /// </summary>
    public void UpdateMeasurementsMetaData(IDevice device, Dictionary<string, List<MeasurementMetaExt>> mmeta)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return;
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      List<ValueConversion> valueConversion = device.GetValueConversions();
      ValueConversion vc = null;

      foreach (string key in mmeta.Keys)
      {
        string deviceID = device.ID;
        int index = 0;
        foreach (MeasurementMetaExt val in mmeta[key])
        {
          var builder = Builders<BsonDocument>.Filter;
          var F = builder.Eq("Device", deviceID) & builder.Eq("Source", val.Source) & builder.Eq("Channel", val.Channel);
          var findChannelFluent = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
          if (valueConversion != null)
            vc = valueConversion.FirstOrDefault(o => o.Key == key);

          if (null == findChannelFluent || findChannelFluent.Count() == 0)
          {
            // 根据设备ID 信号源ID 信号通道ID 添加信号通道1D
            BsonDocument doc = new BsonDocument();
            doc.Add("Device", deviceID);
            doc.Add("Source", val.Source);
            doc.Add("Channel", val.Channel);
            doc.Add("Name", val.Name);
            doc.Add("Type", vc == null ? val.Type : vc.Type);
            doc.Add("Unit", vc == null ? val.Unit : vc.Unit);
            doc.Add("FirstTimeStamp", DateTime.UtcNow.Ticks);       // 用于判断是否签到设备
            doc.Add("LastTimeStamp", DateTime.UtcNow.Ticks);        // 用于判断是否在线
            metaCollection.InsertOne(doc);
          }
          else
          {
            BsonDocument metaData = findChannelFluent.First();
            metaData.SetElement(4, new BsonElement("Type", vc == null ? val.Type : vc.Type));
            metaData.SetElement(5, new BsonElement("Unit", vc == null ? val.Unit : vc.Unit));
            metaData.SetElement(7, new BsonElement("LastTimeStamp", DateTime.UtcNow.Ticks));
            metaCollection.ReplaceOne(F, metaData);
          }
          index++;
        }
      }
    }

    // 获取测量历史数据
    public string GetMeasurements(string deviceID, string startTime, string endTime, bool smartDownSampling = false)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return "{\"types\":[],\"data\":[]}";
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var builder = Builders<BsonDocument>.Filter;
      var F = builder.Eq("Device", deviceID);

      var cursor = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id")).ToEnumerable();
      if (null == cursor)
      {
        return "{\"types\":[],\"data\":[]}";
      }

      string[] measureTypes = cursor.Select(o => ((object)o.GetElement(4).Value).ToString()).Distinct().ToArray();
      Dictionary<string, List<BsonDocument>> measuredDatas = new Dictionary<string, List<BsonDocument>>();
      RetrieveDataRequest request = new RetrieveDataRequest();
      request.Downsample = smartDownSampling;
      request.StartTime = startTime;
      request.EndTime = endTime;
      request.MPs = new List<MeasurePoint>();

      foreach (var doc in cursor)
      {
        MeasurePoint mp = new MeasurePoint();
        mp.Device = deviceID;
        // Positions 1, 2, 4 and 5 of a meta document are Source, Channel, Type and Unit.
        mp.Source = ((object)doc.GetElement(1).Value).ToString();
        mp.Channel = ((object)doc.GetElement(2).Value).ToString();
        mp.Type = ((object)doc.GetElement(4).Value).ToString();
        mp.Unit = ((object)doc.GetElement(5).Value).ToString();
        request.MPs.Add(mp);
      }
      // 这里调用获取数据库数据的函数
      return this.RetrieveData(request);
    }

    /// <summary>
    /// Same as the other overload, except that parentID matches the meta Device field and deviceID
    /// matches the Source field, so it reads the channels of one source under a parent device.
    /// </summary>
    public string GetMeasurements(string parentID, string deviceID, string startTime, string endTime, bool smartDownSampling = false)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return "{\"types\":[],\"data\":[]}";
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var builder = Builders<BsonDocument>.Filter;
      var F = builder.Eq("Device", parentID) & builder.Eq("Source", deviceID);

      var cursor = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id")).ToEnumerable();
      if (null == cursor)
      {
        return "{\"types\":[],\"data\":[]}";
      }

      string[] measureTypes = cursor.Select(o => ((object)o.GetElement(4).Value).ToString()).Distinct().ToArray();
      Dictionary<string, List<BsonDocument>> measuredDatas = new Dictionary<string, List<BsonDocument>>();
      RetrieveDataRequest request = new RetrieveDataRequest();
      request.Downsample = smartDownSampling;
      request.StartTime = startTime;
      request.EndTime = endTime;
      request.MPs = new List<MeasurePoint>();

      foreach (var doc in cursor)
      {
        MeasurePoint mp = new MeasurePoint();
        mp.Device = parentID;
        mp.Source = ((object)doc.GetElement(1).Value).ToString();
        mp.Channel = ((object)doc.GetElement(2).Value).ToString();
        mp.Type = ((object)doc.GetElement(4).Value).ToString();
        mp.Unit = ((object)doc.GetElement(5).Value).ToString();
        request.MPs.Add(mp);
      }

      // 这里调用获取数据库数据的函数
      return this.RetrieveData(request);
    }

    /// <summary>
    /// Returns the channels visible to a user as {"points":[...]}. The user name is lowercased
    /// first, and an unknown user gets an empty string.
    /// </summary>
    public string GetRangedDataInfo(string user, long startTime, long endTime)
    {
      user = user.ToLower();
      if (!PeldenorCoreService.Instance.UserMan.Users.ContainsKey(user))
      {
        return "";
      }

      User currentUser = PeldenorCoreService.Instance.UserMan.Users[user];

      // 判断请求数据是否是最近测量时间的数据，如果是最近测量时间的数据直接通过测量点信息获取数据
      if (startTime == endTime)
      {
        var deviceService = PeldenorCoreService.Instance.GetDeviceService(null);
        List<object> alivePoints = deviceService.GetAliveMeasurementPoints();

        List<object> realtimePoints = new List<object>();
        foreach (dynamic o in alivePoints)
        {
          var deviceID = o.DeviceID as string;

          // "admin" sees every device; any other user sees only devices in its Assigned list, and
          // a null list gives that user nothing.
          if (user == "admin" || (currentUser.Assigned != null && currentUser.Assigned.Contains(deviceID)))
            realtimePoints.Add(o);
        }

        var resultJsonRealTime = realtimePoints.ToJson();
        string infoRealTime = "{\"points\":" + resultJsonRealTime + "}";
        return infoRealTime;
      }

      if (!DataStore.Instance.IsConnected)
      {
        return "";
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var fb = Builders<BsonDocument>.Filter;

      FilterDefinition<BsonDocument> timeRangeQuery;
      // A zero on either bound turns the filter into an empty document, which matches every meta
      // entry.
      if (startTime == 0 || endTime == 0)
      {
        timeRangeQuery = new BsonDocument();
      }
      else
      {
        // The four alternatives select channels whose recorded span overlaps the requested range:
        // it covers the range, lies inside it, starts inside it, or ends inside it. Example: a
        // range of 100 to 200 matches a span of 50 to 150 by the last test and a span of 150 to
        // 300 by the third.
        timeRangeQuery = fb.Lte("FirstTimeStamp", startTime) & fb.Gte("LastTimeStamp", endTime);
        timeRangeQuery = timeRangeQuery | (fb.Gte("FirstTimeStamp", startTime) & fb.Lte("LastTimeStamp", endTime));
        timeRangeQuery = timeRangeQuery | (fb.Gte("FirstTimeStamp", startTime) & fb.Lte("FirstTimeStamp", endTime));
        timeRangeQuery = timeRangeQuery | (fb.Gte("LastTimeStamp", startTime) & fb.Lte("LastTimeStamp", endTime));
      }

      // get all device names
      var distinc = metaCollection.Distinct<string>("Device", timeRangeQuery);
      var dinstincDevices = distinc.ToList();

      // get device alias
      var deviceAlias = new List<DeviceAlias>();
      // Aliases are looked up once per distinct device, and devices without an alias are left out
      // of this list.
      foreach (var currID in dinstincDevices)
      {
        var alias = DeviceManagement.Instance.GetDeviceAlias(currID);
        if (null != alias)
          deviceAlias.Add(alias);
      }

      // get all device names and related measures
      var findCursor = metaCollection.Aggregate()
      .Match(timeRangeQuery);

      // Grouping on all six descriptive fields collapses meta entries that are identical in those
      // fields into one result point.
      BsonDocument grps = new BsonDocument();
      {
        BsonDocument _idField = new BsonDocument();
        {
          _idField.Add("Device", "$Device");
          _idField.Add("Source", "$Source");
          _idField.Add("Channel", "$Channel");
          _idField.Add("Type", "$Type");
          _idField.Add("Name", "$Name");
          _idField.Add("Unit", "$Unit");
        }
        grps.Add("_id", _idField);
      }


      var result = findCursor.Group(grps).ToList();

      List<object> finalResult = new List<object>();
      foreach (var match in result)
      {
        // 获得设备名称占位符
        var deviceID = ((BsonValue)match)["_id"]["Device"].AsString;
        // 需要看下那个设备有，没有直接取ID
        DeviceAlias alias = deviceAlias.Find(o => o.DeviceID == ((BsonValue)match)["_id"]["Device"].AsString);
        DeviceAlias.ChannelAlias channelAlias = null;
        // Channel aliases are matched against the Source value, and the matching alias then
        // replaces Source as the ChannelName.
        if (null != alias)
          channelAlias = alias.AliasChannels.Find(o => o.Channel == ((BsonValue)match)["_id"]["Source"].AsString);

        if (user == "admin" || (currentUser.Assigned != null && currentUser.Assigned.Contains(deviceID)))
          finalResult.Add(new
          {
            Device = ((BsonValue)match)["_id"]["Device"].AsString,
            Source = ((BsonValue)match)["_id"]["Source"].AsString,
            Channel = ((BsonValue)match)["_id"]["Channel"].AsString,
            Type = ((BsonValue)match)["_id"]["Type"].AsString,
            DeviceName = null == alias ? ((BsonValue)match)["_id"]["Name"].AsString : alias.AliasName,
            ChannelName = null == channelAlias ? ((BsonValue)match)["_id"]["Source"].AsString : channelAlias.Alias,
            Unit = ((BsonValue)match)["_id"]["Unit"].AsString,
          });
      }

      var resultJson = finalResult.ToJson();
      string info = "{\"points\":" + resultJson + "}";
      return info;
    }

    /// <summary>
    /// Summarizes the meta collection as a JSON string with the earliest FirstTimeStamp, the
    /// current local time, the number of distinct Device and Source pairs, and the number of meta
    /// entries. It returns null when disconnected or when the collection is empty.
    /// </summary>
    public object GetAvailableDataInfo(string serviceName)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return null;
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var builder = Builders<BsonDocument>.Filter;
      var emptyCursor = new BsonDocument();

      var sortBuilder = Builders<BsonDocument>.Sort;
      var sort = sortBuilder.Ascending("FirstTimeStamp");
      var firstStampDoc = metaCollection.Find(emptyCursor).Project(Builders<BsonDocument>.Projection.Exclude("_id")).Sort(sort).FirstOrDefault();
      if (null == firstStampDoc)
      {
        return null;
      }

      sort = sortBuilder.Descending("LastTimeStamp");
      // First() is reached only after the ascending query found a document, so this query also has
      // at least one result.
      var lastStampDoc = metaCollection.Find(emptyCursor).Project(Builders<BsonDocument>.Projection.Exclude("_id")).Sort(sort).First();

      var startTimeStamp = firstStampDoc.GetElement(6).Value;
      var stopTimeStamp = lastStampDoc.GetElement(7).Value;

      var deviceCursor = metaCollection.Aggregate()
      .Match(emptyCursor)
      .Group(new BsonDocument {
                    { "_id", new BsonDocument { { "Device", "$Device" }, { "Source", "$Source" } } }
                });

      // "mps" counts meta documents, which means one per device, source and channel, whereas
      // "total" counts distinct Device and Source pairs.
      var point = metaCollection.CountDocuments(emptyCursor);


      // 将dates变成DateTime格式
      var start = new DateTime((long)startTimeStamp.ToDouble()).ToLocalTime();
      var end = DateTime.Now.ToLocalTime();


      string info = "{\"start\":\"" + start.ToString() + "\", \"end\":\"" + end.ToString() + "\", \"total\":\"" + deviceCursor.ToList().Count().ToString() + "\", \"mps\":" + point + "}";
      return info;
    }

    /// <summary>
    /// Rewrites the Name field of every meta entry of a device, matching each replacement on its
    /// Device, Source and Channel.
    /// </summary>
    public void ChangeDeviceName(string deviceID, string name)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return;
      }

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var builder = Builders<BsonDocument>.Filter;
      var F = builder.Eq("Device", deviceID);

      var findDeviceFluent = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
      if (null != findDeviceFluent || findDeviceFluent.CountDocuments() > 0)
      {
        var findCursor = findDeviceFluent.ToEnumerable();
        foreach (var doc in findCursor)
        {
          // Position 3 is Name in the meta document layout.
          doc.SetElement(3, new BsonElement("Name", name));
          string source = ((object)doc.GetValue("Source")).ToString();
          string measurementKey = ((object)doc.GetValue("Channel")).ToString();
          var metaCursor = builder.Eq("Device", deviceID) & builder.Eq("Source", source) & builder.Eq("Channel", measurementKey);
          metaCollection.ReplaceOne(metaCursor, doc);
        }
      }
    }

    /// <summary>
    /// Returns a JSON list of key and value pairs, keyed by each measure point's ToString, whose
    /// values are lists of {V, T} documents. Start and end strings are parsed with en-US rules and
    /// converted to UTC ticks to filter on T.
    /// </summary>
    public string RetrieveData(RetrieveDataRequest request)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return "";
      }

      string start = request.StartTime.Trim().ToString();
      string end = request.EndTime.Trim().ToString();

      DateTime startTime = DateTime.Parse(start, new CultureInfo("en-us")).ToUniversalTime();
      DateTime endTime = DateTime.Parse(end, new CultureInfo("en-us")).ToUniversalTime();

      var data = new ConcurrentDictionary<string, object>();
      // Measure points are queried concurrently, and the concurrent dictionary gathers their
      // results. If two points yield the same key, GetOrAdd keeps whichever finishes first.
      Parallel.ForEach(request.MPs, mp =>
      {
        {
          // The channel is parsed to an integer and printed back, so "07" becomes "7" before the
          // collection name is built.
          int key = int.Parse(mp.Channel, NumberStyles.Any, CultureInfo.InvariantCulture);
          string collectionName = DataStore.Instance.GetCollectionName(mp.Device, mp.Source, key.ToString());

          var collection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

          // 添加是否下采样的设置
          int maxPointCount = 1000;
          var countPipeline = new[]{
                                      DataStore.Instance.GetTimeFilter(startTime.Ticks,endTime.Ticks),
                                      new BsonDocument{
                                        { "$count", "Total" }
                                      }
                                      };

          // $count produces no document when nothing matches, so maxPointCount then keeps its
          // default of 1000 and downsampling is skipped.
          var countCursor = collection.Aggregate<BsonDocument>(countPipeline).ToList();
          if (countCursor.Count > 0)
            maxPointCount = countCursor.FirstOrDefault().GetValue(0).ToInt32();

          // Parse from smart downsampling settings
          long downSampleFactor = 0;
          // Downsampling only runs when requested and when more than 5000 points fall in the
          // range. The range is then cut into 5000 equal buckets; for example one hour,
          // 36,000,000,000 ticks, gives buckets of 7,200,000 ticks.
          if (request.Downsample && maxPointCount > 5000)
            downSampleFactor = (long)(endTime - startTime).Ticks / 5000;

          if (downSampleFactor > 0)
          {
            // "{_id:{$subtract:[$T, {$mod:[{$subtract:[$T, ABCD]}, EFEF]}]}, total:{$sum:1}, tsum:{$sum: $V}}"
            string hpstr = "{_id:{$subtract:[\"$T\", {$mod:[{$subtract:[\"$T\", ABCD]}, EFEF]}]}, total:{$sum:1}, tsum:{$sum: \"$V\"}}";
            var hourGroup = MongoDB.Bson.Serialization.BsonSerializer.Deserialize<BsonDocument>(hpstr.Replace("ABCD", startTime.Ticks.ToString()).Replace("EFEF", downSampleFactor.ToString()));

            var pipeline = new BsonDocument[]{
                DataStore.Instance.GetTimeFilter(startTime.Ticks,endTime.Ticks),
                new BsonDocument{
                    { "$group", hourGroup}
                },
                new BsonDocument{
                    {"$project", new BsonDocument{
                        {"_id", 0},
                        {"total", 1},
                        {"tsum", 1},
                        {"V", new BsonDocument{
                            {"$divide", new BsonArray{"$tsum", "$total"}}
                        }
                        },
                        {"T", "$_id"}
                        }
                    }
                },
                new BsonDocument{
                    {"$sort", new BsonDocument{
                        {"T", 1}
                    }
                    }
                }
            };

            var aggregate = collection.Aggregate<BsonDocument>(pipeline).ToList();

            data.GetOrAdd(mp.ToString(), aggregate);
          }
          else
          {
            // Without downsampling, all points in the range are returned with only V and T, and no
            // sort stage is added.
            var pipeline = new BsonDocument[]{
                DataStore.Instance.GetTimeFilter(startTime.Ticks,endTime.Ticks),

                new BsonDocument{
                    {"$project", new BsonDocument{
                        {"_id", 0},
                        {"V", 1},
                        {"T", 1}
                        }
                    }
                }
            };

            var aggregate = collection.Aggregate<BsonDocument>(pipeline).ToList();

            data.GetOrAdd(mp.ToString(), aggregate);
          }
        }
      });
      return data.ToList().ToJson();
    }

    /// <summary>
    /// Drops the alarm, event and exception collections, then every data collection named by a meta
    /// entry, and finally the meta collection itself.
    /// </summary>
    public void WipeoutData()
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return;
      }
      DataStore.Instance.MongoDBInstance.DropCollection("DeviceAlarms");
      DataStore.Instance.MongoDBInstance.DropCollection("DeviceEvents");
      DataStore.Instance.MongoDBInstance.DropCollection("DeviceExcpetions");

      var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");

      var builder = Builders<BsonDocument>.Filter;
      var F = builder.Empty;

      var findChannelFluent = metaCollection.Find(F).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
      var cursor = findChannelFluent.ToEnumerable();
      foreach (var doc in cursor)
      {
        try
        {
          // Positions 0, 1 and 2 are Device, Source and Channel, which together give the data
          // collection name.
          string deviceID = ((object)doc.GetElement(0).Value).ToString();
          string source = ((object)doc.GetElement(1).Value).ToString();
          string mKey = ((object)doc.GetElement(2).Value).ToString();

          string collectionName = DataStore.Instance.GetCollectionName(deviceID, source, mKey);
          DataStore.Instance.MongoDBInstance.DropCollection(collectionName);
        }
        catch
        {
          // Ignore error, continue cleanup
        }
      }

      // The meta collection is dropped last because the loop above needs it to find the data
      // collections.
      DataStore.Instance.MongoDBInstance.DropCollection("Measurements_Meta");
    }

    /// <summary>
    /// Mode 1 wipes all data regardless of the request. Any other mode deletes, for each point, the
    /// readings with T after the start and up to and including the end. The result is the refreshed
    /// admin view of the same range.
    /// </summary>
    public string DeleteData(RetrieveDataRequest request, int mode)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return "";
      }

      string start = request.StartTime.Trim().ToString();
      string end = request.EndTime.Trim().ToString();

      DateTime startTime = DateTime.Parse(start, new CultureInfo("en-us")).ToUniversalTime();
      DateTime endTime = DateTime.Parse(end, new CultureInfo("en-us")).ToUniversalTime();

      if (mode == 1)
      {
        this.WipeoutData();
      }
      else
      {
        Parallel.ForEach(request.MPs, mp =>
        {
          {
            int key = int.Parse(mp.Channel, NumberStyles.Any, CultureInfo.InvariantCulture);
            string collectionName = DataStore.Instance.GetCollectionName(mp.Device, mp.Source, key.ToString());

            var dataCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

            var F = Builders<BsonDocument>.Filter.Gt("T", startTime.Ticks) &
                     Builders<BsonDocument>.Filter.Lte("T", endTime.Ticks);
            dataCollection.DeleteMany(F);

            // A collection left empty is dropped and its meta entry removed, so it no longer shows
            // up in channel listings.
            if (dataCollection.Count(new BsonDocument()) == 0)
            {
              // Remove empty document
              DataStore.Instance.MongoDBInstance.DropCollection(collectionName);

              // Delete the meta record accordingly
              var builder = Builders<BsonDocument>.Filter;
              var metaCursor = builder.Eq("Device", mp.Device) & builder.Eq("Source", mp.Source) & builder.Eq("Channel", mp.Channel);
              var metaCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>("Measurements_Meta");
              metaCollection.DeleteMany(metaCursor);
            }
          }
        });
      }

      // 重新统计数据
      var resultJson = this.GetRangedDataInfo("admin", startTime.Ticks, endTime.Ticks);
      return resultJson;
    }

    /// <summary>
    /// Writes the selected points' readings in the range to Web/temp.csv under the executable's
    /// folder, replacing any earlier file. It returns the file name as JSON.
    /// </summary>
    public string ExportData(RetrieveDataRequest request)
    {
      // 如果数据库没有连接 不去做存储
      if (!DataStore.Instance.IsConnected)
      {
        return "";
      }

      string start = request.StartTime.Trim().ToString();
      string end = request.EndTime.Trim().ToString();

      DateTime startTime = DateTime.Parse(start, new CultureInfo("en-us")).ToUniversalTime();
      DateTime endTime = DateTime.Parse(end, new CultureInfo("en-us")).ToUniversalTime();

      string pathFolderAndFilename = Path.Combine(EnvUtil.GetCurrentExePath(), "Web", "temp.csv");
      Directory.CreateDirectory(Path.GetDirectoryName(pathFolderAndFilename));
      int arrayLength = 0;
      var data = new ConcurrentDictionary<string, List<BsonDocument>>();

      // Write csv file
      using (StreamWriter outputFile = new StreamWriter(pathFolderAndFilename))
      {
        {
          // Prepare all data arrays, keep record of largest list length
          foreach (MeasurePoint mp in request.MPs)
          {
            int key = int.Parse(mp.Channel, NumberStyles.Any, CultureInfo.InvariantCulture);
            string collectionName = DataStore.Instance.GetCollectionName(mp.Device, mp.Source, key.ToString());

            var dataCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

            var F = Builders<BsonDocument>.Filter.Gt("T", startTime.Ticks) &
                     Builders<BsonDocument>.Filter.Lte("T", endTime.Ticks);
            var cursor = dataCollection.Find(F).Sort(Builders<BsonDocument>.Sort.Ascending("T")).Project(Builders<BsonDocument>.Projection.Exclude("_id"));
            var getAllRecords = cursor.ToList();
            arrayLength = arrayLength > getAllRecords.Count ? arrayLength : getAllRecords.Count;
            data.GetOrAdd(mp.ToKeyString(), getAllRecords);
          }

          // Write first row
          StringBuilder sb = new StringBuilder();
          foreach (string key in data.Keys)
          {
            sb.Append(key);
            // Each point takes two columns, time and value, so the header writes its key followed
            // by an empty column.
            sb.Append(", ,"); // two columns each set of mp.
          }
          outputFile.WriteLine(sb.ToString());

          // Write data deeper array by deeper array
          for (int j = 0; j < arrayLength; j++)
          {
            // line j
            sb = new StringBuilder();
            foreach (string key in data.Keys)
            {
              // Row j on key key
              if (data[key].Count > j)
              {
                // T is read as a tick count and shown in local time, and values are rounded to
                // four decimals.
                var xVal = new DateTime((long)data[key][j].GetValue("T").ToDouble()).ToLocalTime();
                var yValOrigin = data[key][j].GetValue("V").ToDouble();
                var yVal = Math.Round(yValOrigin, 4);

                var yStr = yVal.ToString();
                sb.Append(xVal.ToString() + "," + yStr + ",");
              }
              else
              {
                sb.Append(",,");
              }
            }
            outputFile.WriteLine(sb.ToString());
          }
        }
      }

      string csvResult = "{\"File\":\"temp.csv\"}";
      return csvResult;
    }

    /// <summary>
    /// Returns min, max and average of V in the time range as JSON. The collection name is
    /// formatted here directly, and there is no connection check. Documents written by
    /// SaveMeasurements have no Type field, so they all fall into a single group with a null _id.
    /// </summary>
    public string GetMeasurementStatistics(string deviceID, string source, int channel, long startTime, long endTime)
    {
      string collectionName = string.Format("{0}_{1}_{2}_Measurements", deviceID, source, channel);

      var dataCollection = DataStore.Instance.MongoDBInstance.GetCollection<BsonDocument>(collectionName);

      var pipeline = new BsonDocument[]{
        DataStore.Instance.GetTimeFilter(startTime, endTime),
        new BsonDocument{
                    { "$group",
                      new BsonDocument{
                          { "_id","$Type"},
                          { "low", new BsonDocument{
                                        { "$min", "$V" }
                                   }
                          },
                          { "high", new BsonDocument{
                                        { "$max", "$V" }
                                   }
                          },
                          { "avg", new BsonDocument{
                                        { "$avg", "$V" }
                                   }
                          }
                      }
                  }
                }
      };

      var result = dataCollection.Aggregate<BsonDocument>(pipeline).ToList();
      return result.ToJson();
    }

    /// <summary>
    /// Formats a source and channel pair as "Source.Channel".
    /// </summary>
    class MeasureKey
    {
      public BsonValue Source { get; set; }
      public BsonValue Channel { get; set; }

      public override string ToString()
      {
        return string.Format("{0}.{1}", ((object)Source).ToString(), ((object)Channel).ToString());
      }
    }

    #endregion Methods
  }
}
