// Stand-in for M2Mqtt's uPLibrary.Networking.M2Mqtt.MqttClient: an MQTT 3.1.1 client over plain TCP
// (CONNECT with client id, user/password, clean session and keep alive; PUBLISH QoS 0/1 waiting for PUBACK;
// SUBSCRIBE waiting for SUBACK; received PUBLISH raised as MqttMsgPublishReceived; PINGREQ; DISCONNECT).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttClient
    {
        public const int MQTT_BROKER_DEFAULT_PORT = 1883;
        public const byte CONN_ACCEPTED = 0x00;

        private const int Timeout = 10000;

        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        private readonly string _host;
        private readonly int _port;
        private readonly object _sendLock = new object();
        private readonly Dictionary<ushort, TaskCompletionSource<byte[]>> _pending = new Dictionary<ushort, TaskCompletionSource<byte[]>>();
        private TcpClient _tcp;
        private Stream _stream;
        private BlockingCollection<MqttMsgPublishEventArgs> _received;
        private Timer _keepAliveTimer;
        private int _keepAliveMs;
        private int _lastSent;
        private ushort _lastMessageId;

        public MqttClient(string brokerHostName, int brokerPort = MQTT_BROKER_DEFAULT_PORT)
        {
            _host = brokerHostName;
            _port = brokerPort;
        }

        public bool IsConnected { get; private set; }

        /// <summary>
        /// Opens the TCP connection and sends CONNECT; returns the broker's CONNACK code (CONN_ACCEPTED when connected).
        /// </summary>
        public byte Connect(string clientId, string username = null, string password = null, bool cleanSession = true, ushort keepAlivePeriod = 60)
        {
            if (IsConnected)
                Close();

            // A failed TCP connect throws SocketException straight from here, whereas M2Mqtt wraps
            // connection failures in MqttConnectionException.
            var tcp = new TcpClient(_host, _port) { NoDelay = true };
            var stream = tcp.GetStream();

            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4);
            body.WriteByte((byte)((username != null ? 0x80 : 0) | (password != null ? 0x40 : 0) | (cleanSession ? 0x02 : 0)));
            body.WriteByte((byte)(keepAlivePeriod >> 8));
            body.WriteByte((byte)keepAlivePeriod);
            WriteString(body, clientId);
            if (username != null)
                WriteString(body, username);
            if (password != null)
                WriteString(body, password);
            WritePacket(stream, 0x10, body.ToArray());

            tcp.ReceiveTimeout = Timeout;
            byte type;
            byte[] connAck;
            try
            {
                connAck = ReadPacket(stream, out type);
            }
            catch (IOException)
            {
                tcp.Close();
                throw;
            }
            tcp.ReceiveTimeout = 0;
            if (type >> 4 != 2 || connAck.Length < 2 || connAck[1] != CONN_ACCEPTED)
            {
                tcp.Close();
                return connAck.Length < 2 ? (byte)0xFF : connAck[1];
            }

            _tcp = tcp;
            _stream = stream;
            IsConnected = true;
            _lastSent = Environment.TickCount;
            _received = new BlockingCollection<MqttMsgPublishEventArgs>();
            var received = _received;
            new Thread(() => ReceiveLoop(stream)) { IsBackground = true, Name = "MQTT receive" }.Start();
            new Thread(() => DispatchLoop(received)) { IsBackground = true, Name = "MQTT dispatch" }.Start();
            _keepAliveMs = keepAlivePeriod * 1000;
            if (_keepAliveMs > 0)
                _keepAliveTimer = new Timer(KeepAlive, stream, _keepAliveMs / 2, _keepAliveMs / 2);
            return CONN_ACCEPTED;
        }

        /// <summary>
        /// Publishes with QoS 0, not retained.
        /// </summary>
        public ushort Publish(string topic, byte[] message)
        {
            return Publish(topic, message, MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
        }

        /// <summary>
        /// Publishes a message; with QoS 1 it returns once the broker's PUBACK has arrived.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            // QoS 2 throws NotSupportedException in this stub, whereas M2Mqtt also publishes at
            // exactly once.
            if (qosLevel > MqttMsgBase.QOS_LEVEL_AT_LEAST_ONCE)
                throw new NotSupportedException("QoS " + qosLevel);
            var body = new MemoryStream();
            WriteString(body, topic);
            ushort id = 0;
            TaskCompletionSource<byte[]> ack = null;
            if (qosLevel > 0)
            {
                ack = NewPending(out id);
                body.WriteByte((byte)(id >> 8));
                body.WriteByte((byte)id);
            }
            body.Write(message, 0, message.Length);
            Send((byte)(0x30 | (qosLevel << 1) | (retain ? 1 : 0)), body.ToArray());
            // This stub blocks for up to 10 seconds for the PUBACK and throws TimeoutException if
            // none arrives. M2Mqtt's Publish queues the message, returns its id at once and
            // reports completion through its MqttMsgPublished event.
            if (ack != null)
                WaitFor(ack, id, "PUBACK");
            return id;
        }

        /// <summary>
        /// Subscribes to the topic filters with the given maximum QoS levels; returns once SUBACK has arrived.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            ushort id;
            var ack = NewPending(out id);
            var body = new MemoryStream();
            body.WriteByte((byte)(id >> 8));
            body.WriteByte((byte)id);
            for (int i = 0; i < topics.Length; i++)
            {
                WriteString(body, topics[i]);
                body.WriteByte(qosLevels[i]);
            }
            Send(0x82, body.ToArray());
            // This stub waits for SUBACK and throws when a topic is refused with 0x80. M2Mqtt's
            // Subscribe returns the id at once and gives the granted levels in its
            // MqttMsgSubscribed event.
            byte[] subAck = WaitFor(ack, id, "SUBACK");
            for (int i = 2; i < subAck.Length; i++)
            {
                if (subAck[i] == 0x80)
                    throw new IOException("Subscription refused by the broker: " + topics[i - 2]);
            }
            return id;
        }

        public void Disconnect()
        {
            try
            {
                Send(0xE0, new byte[0]);
            }
            catch (Exception)
            {
            }
            Close();
        }

        private TaskCompletionSource<byte[]> NewPending(out ushort id)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            lock (_pending)
            {
                do
                {
                    id = ++_lastMessageId;
                } while (id == 0 || _pending.ContainsKey(id));
                _pending[id] = tcs;
            }
            return tcs;
        }

        private byte[] WaitFor(TaskCompletionSource<byte[]> ack, ushort id, string what)
        {
            try
            {
                if (!ack.Task.Wait(Timeout))
                    throw new TimeoutException("No " + what + " from the MQTT broker");
                return ack.Task.Result;
            }
            catch (AggregateException ex)
            {
                throw ex.InnerException;
            }
            finally
            {
                lock (_pending)
                {
                    _pending.Remove(id);
                }
            }
        }

        private void Send(byte header, byte[] body)
        {
            var stream = _stream;
            if (!IsConnected || stream == null)
                throw new IOException("MQTT client is not connected");
            try
            {
                lock (_sendLock)
                {
                    WritePacket(stream, header, body);
                }
                _lastSent = Environment.TickCount;
            }
            catch (Exception)
            {
                Close();
                throw;
            }
        }

        private void KeepAlive(object stream)
        {
            if (stream != _stream || Environment.TickCount - _lastSent < _keepAliveMs / 2)
                return;
            try
            {
                Send(0xC0, new byte[0]);
            }
            catch (Exception)
            {
            }
        }

        private void ReceiveLoop(Stream stream)
        {
            try
            {
                while (true)
                {
                    byte header;
                    byte[] body = ReadPacket(stream, out header);
                    switch (header >> 4)
                    {
                        case 3: // PUBLISH
                            int qos = (header >> 1) & 3;
                            int topicLength = (body[0] << 8) | body[1];
                            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
                            int offset = 2 + topicLength;
                            // An incoming QoS 2 PUBLISH is raised at once with no PUBREC sent,
                            // whereas M2Mqtt carries out the exactly-once exchange.
                            if (qos > 0)
                            {
                                byte[] id = { body[offset], body[offset + 1] };
                                offset += 2;
                                if (qos == 1)
                                    Send(0x40, id);
                            }
                            var message = new byte[body.Length - offset];
                            Array.Copy(body, offset, message, 0, message.Length);
                            _received.Add(new MqttMsgPublishEventArgs(topic, message));
                            break;
                        case 4: // PUBACK
                        case 9: // SUBACK
                            TaskCompletionSource<byte[]> tcs;
                            lock (_pending)
                            {
                                _pending.TryGetValue((ushort)((body[0] << 8) | body[1]), out tcs);
                            }
                            if (tcs != null)
                                tcs.TrySetResult(body);
                            break;
                    }
                }
            }
            catch (Exception)
            {
                if (stream == _stream)
                    Close();
            }
        }

        private void DispatchLoop(BlockingCollection<MqttMsgPublishEventArgs> received)
        {
            foreach (var e in received.GetConsumingEnumerable())
            {
                var handler = MqttMsgPublishReceived;
                if (handler != null)
                    handler(this, e);
            }
        }

        private void Close()
        {
            lock (_pending)
            {
                IsConnected = false;
                if (_keepAliveTimer != null)
                    _keepAliveTimer.Dispose();
                if (_tcp != null)
                    _tcp.Close();
                if (_received != null)
                    _received.CompleteAdding();
                _keepAliveTimer = null;
                _tcp = null;
                _stream = null;
                foreach (var tcs in _pending.Values)
                    tcs.TrySetException(new IOException("MQTT connection closed"));
            }
        }

        private static void WriteString(Stream s, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            s.WriteByte((byte)(bytes.Length >> 8));
            s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        private static void WritePacket(Stream stream, byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                byte b = (byte)(length % 128);
                length /= 128;
                packet.WriteByte(length > 0 ? (byte)(b | 0x80) : b);
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            packet.WriteTo(stream);
        }

        private static byte[] ReadPacket(Stream stream, out byte header)
        {
            header = ReadBytes(stream, 1)[0];
            int length = 0, shift = 0;
            byte b;
            do
            {
                b = ReadBytes(stream, 1)[0];
                length |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return ReadBytes(stream, length);
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new IOException("MQTT connection closed by the broker");
                read += n;
            }
            return buffer;
        }
    }
}
