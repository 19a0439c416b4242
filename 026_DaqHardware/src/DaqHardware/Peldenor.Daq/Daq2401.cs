/*
 * Drives a real 2401 through an FTDI serial link. Each configuration setter records values in the
 * BackingStore and then sends them through Commands, flushing the receive buffer between steps;
 * SetScanGroup also reads the device's calibration tables and builds per-channel calculation data
 * keyed by parse name, which Arm passes with the parse names to a streaming FIFO. Arm starts that
 * FIFO and sends arm and start commands chosen by the trigger types, and Disarm stops it. EasyRead
 * and EasyScan run a whole cycle: connect, stop, configure, arm, poll the FIFO with a timeout,
 * then disarm and disconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Peldenor.Daq.Triggers;

namespace Peldenor.Daq.Daq2401
{
	public class Daq2401 : Daq2401Base
	{
		private string _serialNumber;
		private Trigger _startTrigger = new ManualTrigger();
		private Trigger _stopTrigger = new ManualTrigger();

		private FtdiHelper _ftdiHelper;
		private BackingStore _backingStore;
		private Commands _commands;
		/// <summary>
		/// Filled by SetScanGroup; it stays empty until then, so an Arm before any SetScanGroup
		/// passes an empty map to the FIFO.
		/// </summary>
		private Dictionary<string, VitalCalcData> _calcByParseName;
		private StreamingFifo _fifo;

		public Daq2401(string serialNumber)
		{
			_serialNumber = serialNumber;
			_ftdiHelper = new FtdiHelperSerialPort(serialNumber);
			_backingStore = new BackingStore();
			_commands = new Commands(_ftdiHelper);
			_calcByParseName = new Dictionary<string, VitalCalcData>();
		}

		#region Device members
		public override bool IsConnected
		{
			get
			{
				// CommunicationCheck is only called when the port is open.
				if (!_ftdiHelper.IsConnected()) // Comm port not open. No sense in trying.
				{
					return false;
				}
				else
				{
					return _ftdiHelper.CommunicationCheck();
				}
			}
		}

		public override string SerialNumber
		{
			get
			{
				return _serialNumber;
			}
		}

        #region Basic commands


        public override DaqError Arm(out StreamingFifo fifo)
        {
            // The parse names come from the BackingStore in the order SetScanGroup sorted them,
            // and the calc map is keyed by those same names.
            fifo = new StreamingFifoReal(_ftdiHelper, _backingStore.DataParseNames, _calcByParseName, _startTrigger, _stopTrigger);

            StreamingFifoReal Rea = fifo as StreamingFifoReal;

            // With a non-manual stop trigger Disarm fires no callback itself, so this handler is
            // where the stop trigger's callback is raised after the device is disarmed.
            Rea.TimerStoppedFromTrigger += new StreamingFifoReal.TimerStoppedFromTriggerHandler(
                () =>
                {
                	Debug.WriteLine("Timer stopped from trigger!");

                    // A trigger can stop only one way: Post-trigger scan count.
                    Disarm();

                    _stopTrigger.Callback();
                }
            );

            _fifo = fifo;

            // The start-trigger for voltage mode requires that the fifo be running.
            if (_fifo != null)
            {
                _fifo.Start();
            }

			// Flush the com port.
			if (!_ftdiHelper.PurgeRx())
			{
				// The FIFO has already been started and stored in _fifo, so it keeps running after
				// this early return until Disarm or Disconnect stops it.
				return DaqError.DataReadCommError;
			}

			// Make sure the arm command is issued before
			// the start command. This prevents unwanted triggering
			// events with respect to the voltage level trigger.
			Type start = _startTrigger.GetType();
			Type stop = _stopTrigger.GetType();
			// Cases: voltage start sends Arm only and leaves starting to the level; voltage stop
			// with another start sends Arm then Start; no voltage trigger sends Start only.
			if (start == typeof(VoltageLevelTrigger) ||
				stop == typeof(VoltageLevelTrigger))
			{
				// Send the arm command.
				if (!_commands.Arm())
				{
					return DaqError.DataReadCommError;
				}
			}

			// Send the start command.
			if (start != typeof(VoltageLevelTrigger))
			{

				if (!_commands.Start())
				{
					return DaqError.DataReadCommError;
				}
			}

            // Starting trigger defaults to manual.
            if (start == typeof(ManualTrigger))
                _startTrigger.Callback();
            
            return DaqError.NoError;
        }

		public override DaqError Connect()
		{
			// Any false from the helper is reported as ConnectError.
			if (_ftdiHelper.Connect() == true)
			{
				return DaqError.NoError;
			}
			else
			{
				return DaqError.ConnectError;
			}
		}

		public override DaqError Disarm()
		{
			if (_fifo != null)
			{
				_fifo.Stop();
			}

			// Readjust the command based on trigger settings
			bool manualStop = _stopTrigger.GetType() == typeof(ManualTrigger);
			// Manual stops send Stop and other triggers send Disarm; any failure below returns
			// before the manual stop callback fires.
			if (manualStop == true)
			{
				// Send the manual stop command.
				if (!_commands.Stop())
				{
					return DaqError.StopAcquisitionError;
				}
			}
			else
			{
				// Send the normal stop command.
				if (!_commands.Disarm())
				{
					return DaqError.StopAcquisitionError;
				}	
			}

			// artificial delay before purge in case the stop command hasn't completed
			System.Threading.Thread.Sleep(1000);

			// Flush the com port.
			if (!_ftdiHelper.PurgeRx())
			{
				// A failed purge also skips the manual stop callback.
				return DaqError.DataReadCommError;
			}
			else
			{
                if (manualStop == true)
                    _stopTrigger.Callback();

				return DaqError.NoError;
			}
		}

		public override DaqError Disconnect()
		{
			// Only the FIFO is stopped here; no stop or disarm command is sent before the port is
			// released.
			if (_fifo != null)
			{
				_fifo.Stop();
			}

			if (_ftdiHelper.Disconnect() == true)
			{
				return DaqError.NoError;
			}
			else
			{
				return DaqError.DisconnectError;
			}
		}

		public override DaqError EasyScan(ICollection<Channel> scanGroup, int scanCount, double scanRate, out double[] data)
		{
			// Each Dequeue is counted as one row and its values are appended in order, so the
			// array is filled row after row.
			data = new double[scanGroup.Count * scanCount];
			
			// Connects and reconfigures the device, replacing any scan rate and scan group set
			// earlier.
			DaqError error = EasyReadPre(scanGroup, scanRate);
			if (error != DaqError.NoError)
			{
				return error;
			}

			StreamingFifo fifo;
			error = Arm(out fifo);
			if (error.IsError)
			{
				return error;
			}

			int rows = 0, index = 0;
			// 5 second timeout as in EasyRead, plus one row period, restarted on each row received.
			int rowTimeout = 5000 + (int)Math.Ceiling(1000.0 / scanRate);
			Timeout timeout = new Timeout(rowTimeout);
			timeout.Start();
			while (rows < scanCount)
			{
				if (fifo.Count > 0)
				{
					double[] items = fifo.Dequeue();


					foreach (double d in items)
					{
						data[index] = d;
						index++;
					}
					rows++;
					timeout = new Timeout(rowTimeout);
					timeout.Start();
				}
				else
				{
					Thread.Sleep(10);
					if (timeout.Done)
					{
						// Its result is ignored here; its Disarm stops this FIFO because Arm
						// stored the same object in _fifo.
						EasyReadPost();
						// Time ran out, abort the scan.
						return DaqError.DataReadCommError;
					}
				}
			}
			
			// EasyReadPost stops it a second time through Disarm.
			fifo.Stop();
			
			error = EasyReadPost();
			if (error != DaqError.NoError)
			{
				return error;
			}

			return DaqError.NoError;
		}

		public override DaqError EasyRead(Channel channel, out double value)
		{
			value = 0;

			List<Channel> list = new List<Channel>()
			{
				channel
			};
		

			// One channel at 1000 scans per second, the highest rate BackingStore.SetScanRate
			// accepts.
			DaqError error = EasyReadPre(list, 1000);
			if (error.IsError)
			{
				return error;
			}
		

			StreamingFifo fifo;
			error = Arm(out fifo);
			if (error.IsError)
			{
				return error;
			}

			// Set up 5 second timeout
			Timeout timeout = new Timeout(5000);
			timeout.Start();


			// Wait for sample to arrive at FIFO.
			while (fifo.Count < 1)

			{
				Thread.Sleep(10);
				if (timeout.Done)
				{
					EasyReadPost();
					// And time ran out
					// Abort the read 
					return DaqError.DataReadCommError;
				}
			}

			// Only the first row is taken, and the reading is its first value.
			double[] data = fifo.Dequeue();

			fifo.Stop();
			
			error = EasyReadPost();
			if (error != DaqError.NoError)
			{
				return error;
			}

			if (data.Length > 0)
			{
				value = data[0];
				return DaqError.NoError;
			}
			else // Need at least one value.
			{
				return DaqError.DataReadCommError;
			}
		}
		
		#endregion

		#region Configurations

		public override DaqError SetAutoCalibration(bool enabled)
		{
			// The backing store keeps the new setting even when the write fails.
			_backingStore.SetAutoSelfCal(enabled);
			
			if (_commands.WriteAutoSelfCalibration(_backingStore) == true)
			{
				return DaqError.NoError;
			}
			else
			{
				return DaqError.SelfCalCommError;
			}
		}

		public override DaqError SetScanGroup(ICollection<Channel> scanGroup)
		{
			// Sorting a copy keeps device bit order and parse-name order consistent whatever order
			// the caller gives.
			List<Channel> scanGroupList = new List<Channel>(scanGroup);
			scanGroupList.Sort(ChannelInfo.ChannelComparer);

			_backingStore.SetScanGroup(new List<Channel>(scanGroupList));

			_ftdiHelper.PurgeRx(); // Flush com port.
			// Writes run in order single/differential, channel on/off, input ranges; each failure
			// returns its own error and earlier writes stay applied on the device.
			if (_commands.WriteSingleDifferential(_backingStore) == true)
			{
				_ftdiHelper.PurgeRx(); // Flush com port.
				if (_commands.WriteChannelOnOff(_backingStore) == true)
				{
					_ftdiHelper.PurgeRx(); // Flush com port.
					if (_commands.WriteInputRanges(_backingStore) == true)
					{
						_ftdiHelper.PurgeRx(); // Flush com port.
						// With an empty group no calibration is read and _calcByParseName keeps
						// its previous entries.
						if (scanGroupList.Count > 0)
						{
							Dictionary<string, CalibrationValues> calValues;
							
							if (_commands.ReadCalibrationData(scanGroupList.Count, out calValues) == false)
							{
								return DaqError.CalDataCommError;
							}

							Dictionary<string, double> CJCCalValues;
							if (_commands.ReadCJCalibrationData(out CJCCalValues) == false)
							{
								return DaqError.CJCalCommError;
							}

							Dictionary<string, double> CJCCalAValues;
							if (_commands.ReadCJAData(out CJCCalAValues) == false)
							{
								return DaqError.CJCalACommError;
							}

							// Cleared only after all three tables were read; an error inside the
							// loop leaves the map partly filled.
							_calcByParseName.Clear();

							foreach (Channel channel in scanGroupList)
							{
								ChannelInfo ci = ChannelInfo.Lookup(channel);
								
								// Gain calibration is keyed by channel ID, cold-junction values by
								// the channel's sensor ID; a missing key fails the whole call.
								string tableKey = ci.ID;
								if (calValues.ContainsKey(tableKey) == false)
								{
									return DaqError.CalDataCommError;
								}

								double CJCalM = 0;
								if (CJCCalValues.ContainsKey(ci.CJCSensorID))
								{
									CJCalM = CJCCalValues[ci.CJCSensorID];
								}
								else
								{
									return DaqError.CJCalCommError;
								}


								double CJCalA = 0;
								if (CJCCalAValues.ContainsKey(ci.CJCSensorID))
								{
									CJCalA = CJCCalAValues[ci.CJCSensorID];
								}
								else
								{
									return DaqError.CJCalACommError;
								}

								// The unit setting at this moment is passed in, so a later
								// ThermocoupleUnits change reaches the calc data only through
								// another SetScanGroup.
								VitalCalcData calcData = new VitalCalcData(channel.InputRange, calValues[tableKey], new CJCalibrationValues( CJCalA, CJCalM), ThermocoupleUnits);

								// Dictionary.Add throws if two channels in the group share a parse
								// name.
								_calcByParseName.Add(ci.DataParseName, calcData);
							}
						}
						_ftdiHelper.PurgeRx(); // Flush com port.
						return DaqError.NoError;
					}
					else
					{
						return DaqError.InputTypeCommError;
					}
				}
				else
				{
					return DaqError.ChannelOnOffCommError;
				}
			}
			else
			{
				return DaqError.SingleDiffCommError;
			}
		}

		public override DaqError SetScanRate(double scanRate)
		{
			// For rates above 1000 BackingStore keeps its previous scan time, and that value is
			// what WriteScanTime sends.
			_ftdiHelper.PurgeRx(); // Flush com port.

			_backingStore.SetScanRate(scanRate);

			if (_commands.WriteScanTime(_backingStore) == true)
			{
				_ftdiHelper.PurgeRx(); // Flush com port.
				return DaqError.NoError;
			}
			else
			{
				return DaqError.ScanRateCommError;
			}
		}

		public override DaqError SetStartTrigger(Trigger trigger)
		{
			Type t = trigger.GetType();
			if (!Daq2401Base.SupportedStartTriggers.Contains(t))
			{
				return DaqError.TriggerNotSupportedError;
			}

			// The mode is written first; a voltage trigger also writes channel and level.
			// _startTrigger changes only if every write succeeds.
			_backingStore.SetStartTriggerMode(trigger);

			if (_commands.WriteStartTriggerMode(_backingStore) == false)
			{
				return DaqError.StartTriggerCommError;
			}

			// Voltage level
			if (trigger.GetType() == typeof(VoltageLevelTrigger))
			{
				VoltageLevelTrigger vTrig = ((VoltageLevelTrigger)trigger);
				_backingStore.SetTriggerChannel(vTrig.Channel);

				if (_commands.WriteTriggerChannel(_backingStore) == false)
				{
					return DaqError.StartTriggerCommError;
				}
				_backingStore.SetStartTriggerLevel(vTrig.Threshold);
				if (_commands.WriteStartTriggerLevel(_backingStore) == false)
				{
					return DaqError.StartTriggerCommError;
				}
			}

			_startTrigger = trigger;
			return DaqError.NoError;
		}

		public override DaqError SetStopTrigger(Trigger trigger)
		{
			Type t = trigger.GetType();
			if (!Daq2401Base.SupportedStopTriggers.Contains(t))
			{
				return DaqError.TriggerNotSupportedError;
			}

			_backingStore.SetStopTriggerMode(trigger);
			
			if (_commands.WriteStopTriggerMode(_backingStore) == false)
			{
				return DaqError.StopTriggerCommError;
			}

			// Voltage level
			if (trigger.GetType() == typeof(VoltageLevelTrigger))
			{
				VoltageLevelTrigger vTrig = ((VoltageLevelTrigger)trigger);
				// The BackingStore has one trigger channel, so a voltage stop trigger overwrites
				// the channel set for a voltage start trigger.
				_backingStore.SetTriggerChannel(vTrig.Channel);

				if (_commands.WriteTriggerChannel(_backingStore) == false)
				{
					return DaqError.StopTriggerCommError;
				}
				_backingStore.SetStopTriggerLevel(vTrig.Threshold);
				if (_commands.WriteStopTriggerLevel(_backingStore) == false)
				{
					return DaqError.StopTriggerCommError;
				}
			}
			_stopTrigger = trigger;
			return DaqError.NoError;
		}
		#endregion
		#endregion

		#region Helpers

		/// <summary>
		/// Stops any running acquisition and purges before reconfiguring; a purge failure is
		/// reported as ScanRateCommError.
		/// </summary>
		private DaqError EasyReadPre(ICollection<Channel> scanGroup, double scanRate)
		{
			DaqError error = Connect();
			if (error.IsError)
				return error;

			if (_commands.Stop() == false)
			{
				return DaqError.StopAcquisitionError;
			}

			if (_ftdiHelper.PurgeRx() == false) // Flush com port.
			{
				return DaqError.ScanRateCommError;
			}

			error = SetScanRate(scanRate);
			if (error.IsError)
				return error;

			error = SetScanGroup(scanGroup);
			if (error.IsError)
				return error;

			return DaqError.NoError;
		}

		/// <summary>
		/// Disconnect is skipped when Disarm fails.
		/// </summary>
		private DaqError EasyReadPost()
		{
			DaqError error = Disarm();
			if (error.IsError)
				return error;

			error = Disconnect();
			if (error.IsError)
				return error;

			return DaqError.NoError;
		}
		#endregion
	}
}
