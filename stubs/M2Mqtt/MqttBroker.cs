// Stand-in for M2Mqtt's (GnatMQ) uPLibrary.Networking.M2Mqtt.MqttBroker: instead of an in-process broker it runs
// Debian's mosquitto as a child process listening on 127.0.0.1:1883, from Start() to Stop().
using System;
using System.Diagnostics;
using System.IO;

namespace uPLibrary.Networking.M2Mqtt
{
    public class MqttBroker
    {
        private readonly int _port;
        private Process _process;
        private string _configFile;

        public MqttBroker(int port = MqttClient.MQTT_BROKER_DEFAULT_PORT)
        {
            _port = port;
        }

        public void Start()
        {
            _configFile = Path.GetTempFileName();
            File.WriteAllText(_configFile, "listener " + _port + " 127.0.0.1\nallow_anonymous true\nlog_type error\nlog_type warning\n");
            var info = new ProcessStartInfo(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", "-c " + _configFile)
            {
                UseShellExecute = false
            };
            _process = Process.Start(info);
            // mosquitto exits at once when it cannot listen (e.g. the port is taken); its errors go to our stderr
            if (_process.WaitForExit(500))
            {
                int code = _process.ExitCode;
                Stop();
                throw new InvalidOperationException("MQTT broker (mosquitto) exited with code " + code);
            }
        }

        public void Stop()
        {
            if (_process != null)
            {
                if (!_process.HasExited)
                {
                    _process.Kill();
                    _process.WaitForExit();
                }
                _process.Dispose();
                _process = null;
            }
            if (_configFile != null)
            {
                File.Delete(_configFile);
                _configFile = null;
            }
        }
    }
}
