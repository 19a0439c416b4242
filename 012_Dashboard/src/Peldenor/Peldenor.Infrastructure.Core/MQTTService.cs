/*
 * Bridges the program's device services and an MQTT connection: it may start an in-process broker,
 * connects a client from the global MQTT settings and subscribes to the client's command topic, so
 * that incoming messages are handed to the device service. SubscribeTo attaches the service to a
 * named device service and forwards runtime settings, measurements, device events and deletions as
 * MQTT publishes. Topic layout depends on whether the configured broker name contains "azure". If
 * it does, topics sit under devices/{ClientID}/messages/events/ with underscore-joined parts;
 * otherwise they are slash-separated paths. Start must succeed before anything is published,
 * because every publish path returns quietly while the shared _client field is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using Peldenor.Logger;
using uPLibrary.Networking.M2Mqtt;
using System.Timers;
using System.Globalization;

namespace Peldenor.Infrastructure.Core
{
    public class MQTTService : PeldenorServiceBase
    {
        /// <summary>
        /// Created only when EnableMqtt is set; while it stays null, Start skips the broker and
        /// Stop returns false.
        /// </summary>
        private MqttBroker _broker;

        /// <summary>
        /// Stays null after a failed Start; the publish methods may replace it by ref through
        /// ReconnectToClient.
        /// </summary>
        private MqttClient _client;
        public MQTTService(string serviceName)
            : base(serviceName)
        {
            if (GlobalParameters.Instance.EnableMqtt)
                _broker = new MqttBroker();
        }

        public override void Dispose()
        {
            // The bool from Stop is discarded, so Dispose gives no sign of whether a broker was
            // stopped.
            this.Stop();
        }

        public override bool Start()
        {
            PeldenorLogger.Instance.Info("Start MQTT Service");
            if (_broker != null)
            {
                _broker.Start();
            }

            //now try to connect to the MQTT client
            MqttUtil.CreateMqttClient(GlobalParameters.Instance.MQTTSettings, out _client);           
            // Only a connected client gets the message handler and the subscription; anything else
            // is dropped below.
            if (_client != null && _client.IsConnected)
            {
                _client.MqttMsgPublishReceived += _client_MqttMsgPublishReceived;
                //now subscribe to each device's command topic (ones that starts with devices)
                string clientTopic = string.Empty;
                //for new IoT Hub, client topic is
                if (GlobalParameters.Instance.MQTTSettings.Broker.Contains("azure"))
                    clientTopic = string.Format("devices/{0}/messages/devicebound/#", GlobalParameters.Instance.MQTTSettings.ClientID);
                else
                    clientTopic = string.Format("devices/{0}/#", GlobalParameters.Instance.MQTTSettings.ClientID);
                // With ClientID "gw1" and a non-Azure broker the filter is "devices/gw1/#". QoS 1
                // (at least once) means the same command can be delivered more than once.
                _client.Subscribe(new string[] { clientTopic }, new byte[] { uPLibrary.Networking.M2Mqtt.Messages.MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE });
                return true;
            }

            // A created but unconnected client is discarded, so no later publish will try to
            // reconnect it; they all require a non-null client.
            _client = null;

            return false;
        }

        //we subscribe to messages from the device command topic so we can respond to sensor level messages(say, read device setting, or update device setting)
        private void _client_MqttMsgPublishReceived(object sender, uPLibrary.Networking.M2Mqtt.Messages.MqttMsgPublishEventArgs e)
        {
            try
            {
                // The payload is decoded as ASCII, so any byte above 127 turns into '?' before the
                // device service sees it.
                string msg = Encoding.ASCII.GetString(e.Message);
                string topic = e.Topic;

                // The device service is looked up with a null name; when none comes back, the
                // message is dropped without logging.
                var dsvc = PeldenorCoreService.Instance.GetDeviceService(null);
                if (dsvc != null)
                {
                    dsvc.RuntimeMQTTMsgReceived(topic, msg);
                }
            }
            catch
            {
                // Any exception is swallowed and logged with fixed text only, without the topic or
                // the exception details.
                PeldenorLogger.Instance.Error("Received Rumtime message from MQTT broker, but failed to process");
            }            
        }

        public override bool Stop()
        {
            // The client is disconnected but the field keeps the instance, so the publish paths
            // still see a non-null client afterwards.
            if (_client != null && _client.IsConnected)
                _client.Disconnect();

            if (_broker != null)
            {
                _broker.Stop();
                return true;
            }
            else
            {
                return false;
            }
        }

        public override bool Reset()
        {
            // Nothing is reset; the call always reports success.
            return true;
        }

        public override void SubscribeTo(string serviceName)
        {
            var ds = PeldenorCoreService.Instance.GetDeviceService(serviceName);

            if (ds != null)
            {
                // Devices already present are replayed through the add handler before the events
                // are wired, so each of them gets a RUNTIME publish. Each call to SubscribeTo adds
                // another set of handlers to the service.
                foreach (var d in ds.Devices.Values)
                {
                    ds_OnDeviceAdded(ds.UniqueName, d);
                }
                ds.OnDeviceAdded += ds_OnDeviceAdded;
                ds.OnDeviceDeleted += ds_OnDeviceDeleted;
                ds.OnMeasurementsReceived += ds_OnMeasurementsReceived;
                ds.OnMetaDataUpdated += ds_OnMetaDataUpdated;
                ds.OnDeviceEventReceived += ds_OnDeviceEventReceived;
            }
        }

        private void PublishReadings(IDevice device, Dictionary<string, List<MeasuredValue>> readings)
        {
            if (_client != null)
            {
                // Chooses between one JSON message per call, holding every node's list, and one
                // message per single measured value.
                if (GlobalParameters.Instance.BundleReading)
                {
                    //we bundle all measurements as one json string and publish it through a single topic. For Azure, we will need to use it's events topic as the publish topic
                    string topic;
                    if (GlobalParameters.Instance.MQTTSettings.Broker.Contains("azure"))
                    {
                        // The C/D segment marks coordinator or plain device. For example, with
                        // InstanceID "G1" and a non-coordinator device "7" on a non-Azure broker,
                        // the topic is "G1/7/D/MEASUREMENT".
                        if (device.Meta != null && device.Meta.IsCoordinator)
                            topic = String.Format("devices/{0}/messages/events/{1}_{2}_C_MEASUREMENT/", GlobalParameters.Instance.MQTTSettings.ClientID, GlobalParameters.Instance.InstanceID, device.ID);
                        else
                            topic = String.Format("devices/{0}/messages/events/{1}_{2}_D_MEASUREMENT/", GlobalParameters.Instance.MQTTSettings.ClientID, GlobalParameters.Instance.InstanceID, device.ID);
                    }
                    else
                    {
                        if (device.Meta != null && device.Meta.IsCoordinator)
                            topic = String.Format("{0}/{1}/C/MEASUREMENT", GlobalParameters.Instance.InstanceID, device.ID);
                        else
                            topic = String.Format("{0}/{1}/D/MEASUREMENT", GlobalParameters.Instance.InstanceID, device.ID);
                    }

                    string msgStr = JsonUtil.ToJsonString<Dictionary<string, List<MeasuredValue>>>(readings);
                    // One reconnect attempt is made; if the client is still disconnected, the
                    // bundle is dropped without a retry or a log entry.
                    if (!_client.IsConnected)
                        MqttUtil.ReconnectToClient(GlobalParameters.Instance.MQTTSettings, ref _client);
                    if (_client.IsConnected)
                    {
                        _client.Publish(topic, Encoding.ASCII.GetBytes(msgStr));
                    }
                }
                else
                {
                    //this mode is  more amenable for a device's custom built message handler.
                    foreach (string nodeKey in readings.Keys)
                    {
                        // Each value gets its own message. With several values the index becomes a
                        // topic segment, and with one value the letter D takes its place. Node "T"
                        // with two values on device "7" gives "7/T/0/MEASUREMENT" and
                        // "7/T/1/MEASUREMENT"; a single value gives "7/D/T/MEASUREMENT". The
                        // InstanceID is not part of these topics.
                        int index = 0;
                        int num = readings[nodeKey].Count;
                        while (index < num)
                        {
                            string topic = string.Empty;
                            if (GlobalParameters.Instance.MQTTSettings.Broker.Contains("azure"))
                            {
                                if (num > 1)
                                    topic = String.Format("devices/{0}/messages/events/{1}_{2}_{3}_MEASUREMENT/", GlobalParameters.Instance.MQTTSettings.ClientID, device.ID, nodeKey, index);
                                else
                                    topic = String.Format("devices/{0}/messages/events/{1}_D_{2}_MEASUREMENT/", GlobalParameters.Instance.MQTTSettings.ClientID, device.ID, nodeKey);
                            }
                            else
                            {
                                if (num > 1)
                                    topic = String.Format("{0}/{1}/{2}/MEASUREMENT", device.ID, nodeKey, index);
                                else
                                    topic = String.Format("{0}/D/{1}/MEASUREMENT", device.ID, nodeKey);
                            }

                            // The connection is checked before every value, so a drop in the
                            // middle of a node loses only the values that fail to reconnect; the
                            // loop still advances.
                            if (!_client.IsConnected)
                                MqttUtil.ReconnectToClient(GlobalParameters.Instance.MQTTSettings, ref _client);
                            if (_client.IsConnected)
                            {
                                // Invariant culture keeps the payload text independent of the
                                // machine's regional settings.
                                var val = readings[nodeKey][index].Value.ToString(CultureInfo.InvariantCulture);
                                _client.Publish(topic, Encoding.ASCII.GetBytes(val));
                            }

                            index++;
                        }
                    }
                }
            }
        }

        private void PublishEvents(string deviceId, string nodeId, string type, string content)
        {
            // Events are published only when the client is already connected; otherwise they are
            // skipped without logging.
            if (_client != null && _client.IsConnected)
            {
                string topic;
                // Device "7", node "D" and type "STATUS" under InstanceID "G1" give
                // "G1/7/D/STATUS" on a non-Azure broker.
                if (GlobalParameters.Instance.MQTTSettings.Broker.Contains("azure"))
                    topic = String.Format("devices/{0}/messages/events/{1}_{2}_{3}_{4}/", GlobalParameters.Instance.MQTTSettings.ClientID, GlobalParameters.Instance.InstanceID, deviceId, nodeId, type);
                else
                    topic = String.Format("{0}/{1}/{2}/{3}", GlobalParameters.Instance.InstanceID, deviceId, nodeId, type);
                if (!_client.IsConnected)
                    MqttUtil.ReconnectToClient(GlobalParameters.Instance.MQTTSettings, ref _client);
                if (_client.IsConnected)
                    _client.Publish(topic, Encoding.ASCII.GetBytes(content));
                    
            }
        }

        private void ds_OnMetaDataUpdated(IDevice device, Dictionary<string, Dictionary<string, string>> deviceMetas)
        {
            foreach (var key in deviceMetas.Keys)
            {
            }
        }

        void ds_OnMeasurementsReceived(IDevice device, Dictionary<string, List<MeasuredValue>> measurements)
        {
            PublishReadings(device, measurements);

        }

        //new event handler to find out whether device is in trouble
        void ds_OnDeviceEventReceived(IDevice device, IPeldenorEvent peldenorEvent)
        {
            // The event's Source fills the node segment of the topic and its EventType fills the
            // last segment.
            PublishEvents(peldenorEvent.DeviceID, peldenorEvent.Source, peldenorEvent.EventType, peldenorEvent.Message);
        }

        void ds_OnDeviceDeleted(object sender, IDevice e)
        {
            e.GetDeviceState();

            // A deletion is announced as a STATUS event on the device-level node "D", with a fixed
            // JSON body.
            PublishEvents(e.ID, "D", "STATUS", "{\"Status\":\"Deleted\"}");
        }

        void ds_OnDeviceAdded(object sender, IDevice e)
        {
            // Errors are caught here so that one device whose settings fail to serialize does not
            // stop the replay loop in SubscribeTo.
            try
            {

                var m = e.Settings.RuntimeParams;
                string jsonStr = JsonUtil.ToJsonString(m);
                PublishEvents(e.ID, "D", "RUNTIME", jsonStr);
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred when there is one, since it usually
                // names the actual cause.
                PeldenorLogger.Instance.Error("MQTT: " + (ex.InnerException ?? ex).Message);
            }

        }

        public void PublishGatewayEvent(GatewayEvent evt)
        {
            // A null event, or a client never created by Start, means nothing is sent.
            if (_client != null && evt != null)
            {
                //gateway event will be published to her own topic so we can monitor her life stuff
                string topic;
                // The topic uses the event's own InstanceID rather than the global one, so events
                // for other instance IDs go to their own topics.
                if (GlobalParameters.Instance.MQTTSettings.Broker.Contains("azure"))
                    topic = String.Format("devices/{0}/messages/events/{1}_ZALVATIA/", GlobalParameters.Instance.MQTTSettings.ClientID, evt.InstanceID);
                else
                    topic = String.Format("{0}/ZALVATIA", evt.InstanceID);

                if (!_client.IsConnected)
                    MqttUtil.ReconnectToClient(GlobalParameters.Instance.MQTTSettings, ref _client);
                if (_client.IsConnected)
                {
                    // The whole event object is serialized as the payload, and encoding it as
                    // ASCII turns non-ASCII characters in its strings into '?'.
                    string content = JsonUtil.ToJsonString(evt);
                    _client.Publish(topic, Encoding.ASCII.GetBytes(content));

                }
            }
        }
    }

    /// <summary>
    /// Carries the gateway's identity, location, running service names, uptime and license as
    /// strings; PublishGatewayEvent serializes the whole object to JSON as its MQTT payload.
    /// </summary>
    public class GatewayEvent
    {
        public string InstanceID { get; set; }

        public string Location { get; set; }

        public List<string> Services { get; set; }

        public string UpTime { get; set; }

        public string License { get; set; }
    }

    public class GatewayStatusEvent : GatewayEvent
    {
        
    }
}
