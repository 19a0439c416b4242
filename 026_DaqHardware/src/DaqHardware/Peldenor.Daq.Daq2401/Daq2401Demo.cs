/*
 * Stands in for a 2401 without hardware. Connecting only flips a flag, EasyRead and EasyScan
 * return random whole numbers, and Arm builds a simulated FIFO from the scan group, scan rate,
 * triggers and units stored by the setters. The setters only store values after a trigger type
 * check, so they must run before Arm to shape the FIFO. Disarm stops the FIFO from the last Arm
 * and, for a manual stop trigger, fires its callback, mirroring how the real device reports start
 * and stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldenor.Daq.Triggers;

namespace Peldenor.Daq.Daq2401
{
	public class Daq2401Demo : Daq2401Base
	{
		private string _serialNumber = "";

		private bool _isConnected = false;

		private List<Channel> _scanGroup = new List<Channel>();
		private double _scanRate = 1000;

		private Trigger _startTrigger = new ManualTrigger();
		private Trigger _stopTrigger = new ManualTrigger();

		Random _random = new Random();
		StreamingFifo _fifo;

		public Daq2401Demo(string serialNumber)
		{
			_serialNumber = serialNumber;
		}

        public override bool IsConnected
        {
            get
            {
                return _isConnected;
            }
        }

        public override string SerialNumber
        {
            get
            {
                return _serialNumber;
            }
        }

		public override DaqError Arm(out StreamingFifo fifo)
		{
            // Group, rate, triggers and current units are handed over at arm time; because the
            // setters replace these fields rather than edit them, later setter calls only reach
            // the next Arm.
            fifo = new StreamingFifoSimulated(_scanGroup, _scanRate, _startTrigger, _stopTrigger, ThermocoupleUnits);

			_fifo = fifo;
			
			if (_fifo != null) _fifo.Start();

			// Starting trigger defaults to manual.
			if (_startTrigger.GetType() == typeof(ManualTrigger))
				_startTrigger.Callback();

			return DaqError.NoError;
		}

		public override DaqError Connect()
		{
			_isConnected = true;
			return DaqError.NoError;
		}
		
		public override DaqError Disarm()
		{
			
			// Disarm without a prior Arm skips the FIFO but still fires a manual stop trigger's
			// callback.
			if (_fifo != null)
			{
				_fifo.Stop();
			}

			// Stopping trigger defaults to manual.
			if (_stopTrigger.GetType() == typeof(ManualTrigger))
				_stopTrigger.Callback();

			return DaqError.NoError;
		}
		public override DaqError Disconnect()
		{
			_isConnected = false;
			return DaqError.NoError;
		}

		public override DaqError EasyRead(Channel channel, out double data)
		{
			// Random.Next excludes its upper bound, so each reading is an integer from 0 to 10.
			data = _random.Next(0, 11);
			return DaqError.NoError;
		}
		
		public override DaqError EasyScan(System.Collections.Generic.ICollection<Channel> scanGroup, int scanCount, double scanRate, out double[] data)
		{
			// Rows are laid out one scan after another: with 3 channels and 2 scans the array
			// holds 6 values, channel k of scan j at index j*3+k.
			data = new double[scanGroup.Count * scanCount];

			int i = 0;
			for (int j = 0; j < scanCount; j++)
			{
				for (int k = 0; k < scanGroup.Count; k++)
				{
					data[i] = _random.Next(0, 11);
					i++;
				}
			}

			return DaqError.NoError;
		}

		public override DaqError SetAutoCalibration(bool enabled)
		{ return DaqError.NoError; }

		public override DaqError SetScanGroup(ICollection<Channel> scanGroup)
		{
			// Copies the caller's collection and sorts it with the same comparer the real device
			// uses, so channel order matches between the two.
			_scanGroup = new List<Channel>(scanGroup);
			_scanGroup.Sort(ChannelInfo.ChannelComparer);
			return DaqError.NoError;
		}

		public override DaqError SetScanRate(double scanRate)
		{
			_scanRate = scanRate;
			return DaqError.NoError;
		}

		public override DaqError SetStartTrigger(Trigger trigger)
		{
			Type t = trigger.GetType();
			// The check uses the exact runtime type, so a subclass of a supported trigger is
			// rejected with TriggerNotSupportedError.
			if (!SupportedStartTriggers.Contains(t))
			{
				return DaqError.TriggerNotSupportedError;
			}
			else
			{
				_startTrigger = trigger;
				return DaqError.NoError;
			}
		}

		public override DaqError SetStopTrigger(Trigger trigger)
		{
			Type t = trigger.GetType();
			if (!SupportedStopTriggers.Contains(t))
			{
				return DaqError.TriggerNotSupportedError;
			}
			else
			{
				_stopTrigger = trigger;
				return DaqError.NoError;
			}
		}
	}
}
