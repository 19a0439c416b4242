/*
 * Polls the system's serial port names every two seconds, compares them with the last known list
 * and raises PortsChanged, removals before additions. One lock guards the known list and the
 * ConnectedPorts and FailedPorts lists, and any port that disappears is dropped from both.
 * StartUpPortCheck empties the known list, so every port present is reported as added before the
 * timer starts. PortsToBeCompeleted grows by the number of added ports, and the probing code
 * counts it down.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Timers;

namespace Peldenor.DeviceManager
{
    public enum SerialPortChange
    {
        ComPortAdded,
        ComPortRemoved
    }

    public class PortsChangedArgs : EventArgs
    {
        public PortsChangedArgs(SerialPortChange eventType, string[] serialPorts)
        {
            EventType = eventType;
            SerialPorts = serialPorts;
        }

        public SerialPortChange EventType { get; private set; }

        public string[] SerialPorts { get; private set; }
    }

    /// <summary>
    /// Watches the serial ports: reports the ports present at start and those plugged in or out later (polled every 2 s).
    /// </summary>
    public class SerialPortMonitor
    {
        private static SerialPortMonitor _instance;
        private readonly Timer _timer;
        private readonly object _lock = new object();
        private List<string> _knownPorts = new List<string>();

        public static SerialPortMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SerialPortMonitor();
                }
                return _instance;
            }
        }

        private SerialPortMonitor()
        {
            // AutoReset keeps the 2000 ms timer firing until StopTimer is called; the timer does
            // not run until StartTimer.
            _timer = new Timer(2000) { AutoReset = true };
            // Elapsed runs on a thread-pool thread, so timed checks and the PortsChanged handlers
            // they raise run off the UI thread; the lists they touch are therefore changed only
            // under _lock.
            _timer.Elapsed += (s, e) => CheckPorts();
        }

        public event EventHandler<PortsChangedArgs> PortsChanged;

        /// <summary>
        /// Ports still being probed; the workspace leaves its loading mode when it reaches 0.
        /// </summary>
        public int PortsToBeCompeleted { get; set; }

        /// <summary>
        /// Ports a device was found on.
        /// </summary>
        public List<string> ConnectedPorts { get; } = new List<string>();

        /// <summary>
        /// Ports probed with no device found.
        /// </summary>
        public List<string> FailedPorts { get; } = new List<string>();

        /// <summary>
        /// Reports every present port as added, then watches for changes.
        /// </summary>
        public void StartUpPortCheck()
        {
            lock (_lock)
            {
                _knownPorts = new List<string>();
            }
            CheckPorts();
            StartTimer();
        }

        public void StartTimer()
        {
            _timer.Start();
        }

        public void StopTimer()
        {
            _timer.Stop();
        }

        public List<string> GetAvailableSerialPorts()
        {
            // Distinct drops any repeated names from GetPortNames, and sorting gives the list a
            // stable order for comparing against the known ports.
            return SerialPort.GetPortNames().Distinct().OrderBy(ss => ss).ToList();
        }

        public void MarkConnectedPort(string port)
        {
            lock (_lock)
            {
                // Null or empty names are never added. Marking a port as connected also takes it
                // off the failed list.
                if (!string.IsNullOrEmpty(port) && !ConnectedPorts.Contains(port))
                    ConnectedPorts.Add(port);
                FailedPorts.Remove(port);
            }
        }

        public void UnmarkConnectedPort(string port)
        {
            lock (_lock)
            {
                ConnectedPorts.Remove(port);
            }
        }

        private void CheckPorts()
        {
            string[] added, removed;
            lock (_lock)
            {
                var ports = GetAvailableSerialPorts();
                // Example: known [COM1, COM3] and now [COM3, COM4] give added [COM4] and removed
                // [COM1], and the known list becomes [COM3, COM4].
                added = ports.Except(_knownPorts).ToArray();
                removed = _knownPorts.Except(ports).ToArray();
                _knownPorts = ports;

                foreach (var port in removed)
                {
                    ConnectedPorts.Remove(port);
                    FailedPorts.Remove(port);
                }
                // Each newly seen port adds one to the count of ports still to be probed.
                PortsToBeCompeleted += added.Length;
            }

            // The events are raised after the lock is released, so the lock is not held while
            // handlers run.
            if (removed.Length > 0)
                PortsChanged?.Invoke(this, new PortsChangedArgs(SerialPortChange.ComPortRemoved, removed));
            if (added.Length > 0)
                PortsChanged?.Invoke(this, new PortsChangedArgs(SerialPortChange.ComPortAdded, added));
        }
    }
}
