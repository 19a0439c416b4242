using System;
using Peldenor.Logger;
using uPLibrary.Networking.M2Mqtt;

namespace Peldenor.Infrastructure.Core
{
    public static class MqttUtil
    {
        /// <summary>
        /// Connects a new client to the broker of the settings; client is null when the broker can't be reached.
        /// </summary>
        public static void CreateMqttClient(MQTTSettings settings, out MqttClient client)
        {
            client = new MqttClient(settings.Broker, settings.Port);
            if (!Connect(settings, client))
            {
                client = null;
            }
        }

        /// <summary>
        /// Connects the client again (a new one when there is none); the broker keeps its subscriptions.
        /// </summary>
        public static void ReconnectToClient(MQTTSettings settings, ref MqttClient client)
        {
            if (client == null)
            {
                client = new MqttClient(settings.Broker, settings.Port);
            }
            if (!client.IsConnected)
            {
                Connect(settings, client);
            }
        }

        private static bool Connect(MQTTSettings settings, MqttClient client)
        {
            try
            {
                var user = string.IsNullOrEmpty(settings.UserName) ? null : settings.UserName;
                var password = string.IsNullOrEmpty(settings.Password) ? null : settings.Password;
                // no clean session: the broker keeps the client's subscriptions across reconnects
                return client.Connect(settings.ClientID, user, password, false) == MqttClient.CONN_ACCEPTED;
            }
            catch (Exception ex)
            {
                PeldenorLogger.Instance.Error(string.Format("MQTT: cannot connect to {0}:{1}: {2}", settings.Broker, settings.Port, ex.Message));
                return false;
            }
        }
    }
}
