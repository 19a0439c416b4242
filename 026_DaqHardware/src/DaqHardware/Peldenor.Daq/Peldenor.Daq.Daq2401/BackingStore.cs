/*
 * Keeps the device configuration as the strings and bit masks that Commands reads when writing
 * each setting group. Setters only convert and store: the scan group becomes on/off and
 * single/differential masks, input range parameters and parse names; the scan rate becomes a tick
 * count; trigger levels become integer counts and the trigger channel a bit value. Nothing is sent
 * to the device from here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Peldenor.Daq.Daq2401
{
	// Stores parameters that have to be sent as a group.
	// (They can't be sent separately, because the whole group's associated command is replaced each time
	//  one is changed.)

	// BackingStore stores
	// 1) Mode
	// 2) Trigger
	// 3) Scan Rate
	// 4) SingleDiff
	// 5) Channel On/Off
	// 6) Input Range

	internal class BackingStore
	{
		#region Private fields

		/// <summary>
		/// One bit per enabled channel, from ChannelInfo.BitPositionMask.
		/// </summary>
		private UInt16 _onOff = 0;

		/// <summary>
		/// Starts with every bit set; SetScanGroup toggles a differential channel's bit to 0.
		/// </summary>
		private UInt16 _seDiff = 0xFFFF;

		private List<string> _inputParameterList = new List<string>();

		private string _scanTimeParameter = "10";

		private List<string> _dataParseNames = new List<string>();

		private string _triggerChannelParameter = "0";

		private string _startTriggerLevelParameter = "0";
		private string _startTriggerModeParameter = "0";

		private string _stopTriggerLevelParameter = "0";
		private string _stopTriggerModeParameter = "0";

		private bool _autoSelfCalEnabled = true;

		#endregion

		#region Internal functions

		internal void SetAutoSelfCal(bool enabled)
		{
			_autoSelfCalEnabled = enabled;
		}

		internal bool SetScanGroup(List<Channel> scanGroup)
		{
			_onOff = 0x0000; // Zero all on the device.
			_seDiff = 0xFFFF; // This means disabled. 1 = Differential, 0 = Single-Ended
			_dataParseNames.Clear();
			_inputParameterList.Clear();
			foreach (Channel channel in scanGroup)
			{
				ChannelInfo ci = ChannelInfo.Lookup(channel);

				UInt16 temp = ci.BitPositionMask;

				// A channel whose bit is already on is skipped, so the first occurrence's range
				// wins. Example: mask 0x0004 differential gives _onOff 0x0004 and _seDiff 0xFFFB.
				if ((_onOff & temp) == 0) // This channel hasn't been seen yet.
				{
					_dataParseNames.Add(ci.DataParseName);

					_onOff |= temp;

					if (ci.IsDifferential)
					{
						_seDiff ^= temp;
					}

					// Work with the range configurations of this channel.
					ChannelConfiguration cc = channel.GetConfiguration();
					InputRange range = cc.InputRange;
					string rangeParam = InputRangeInfo.Lookup(range).CommandParameter;

					// Adds one entry per range channel parameter, each followed by the same range
					// parameter.
					foreach (string chanParam in ci.RangeChannelParams)
					{
						_inputParameterList.Add(chanParam + rangeParam);
					}
				}
			}
			// Always returns true.
			return true;
		}

		internal bool SetScanRate(double scanRate)
		{
			if (scanRate > 1000)
			{
				// Failure: Scan rate too high.
				return false;
			}
			else
			{
				// Count = 10000 / rate, rounded: 1000 gives 10 (the default), 400 gives 25, 3
				// gives 3333.33 and so 3333.
				double tempRate = 1 / scanRate;
				tempRate *= 10000;
				tempRate = Math.Round(tempRate, 0);
				UInt32 icount = (UInt32)tempRate;
				_scanTimeParameter = icount.ToString(CultureInfo.InvariantCulture);
				return true;
			}
		}

		internal void SetStartTriggerLevel(double level)
		{
			_startTriggerLevelParameter = TriggerLevelHelper(level);
		}

		internal void SetStartTriggerMode(Trigger trigger)
		{
			StartTriggerInfo sti = StartTriggerInfo.Lookup(trigger);
			_startTriggerModeParameter = sti.ModeParameter;
		}

		internal void SetStopTriggerLevel(double level)
		{
			_stopTriggerLevelParameter = TriggerLevelHelper(level);
		}

		internal void SetStopTriggerMode(Trigger trigger)
		{
			StopTriggerInfo sti = StopTriggerInfo.Lookup(trigger);
			_stopTriggerModeParameter = sti.ModeParameter;
		}

		internal void SetTriggerChannel(Channel channel)
		{
			ChannelInfo ci = ChannelInfo.Lookup(channel);
			// Get the bit for this channel: thisId.
			int thisId = ci.IDNum;
			// Power of two of IDNum: IDNum 3 gives "8".
			thisId = (int)(Math.Pow((double)2, (double)thisId));
			_triggerChannelParameter = thisId.ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		#region Private functions

		/// <summary>
		/// Level times 2 divided by the constant, rounded: 0.001 gives 3355.44, stored as "3355".
		/// </summary>
		private static string TriggerLevelHelper(double level)
		{
			// Convert from level to int value
			level *= 2;
			level /= 5.96047e-07;
			level = Math.Round(level, 0);
			return ((int)level).ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		internal string AutoSelfCalParameter
		{
			get
			{
				// Enabled maps to "0", disabled to "1".
				return _autoSelfCalEnabled ? "0" : "1";
			}
		}

		/// <summary>
		/// Returns the field itself, not a copy; SetScanGroup clears and refills this same list
		/// object.
		/// </summary>
		internal List<string> DataParseNames
		{
			get
			{
				return _dataParseNames;
			}
		}

		internal UInt16 OnOff
		{
			get
			{
				return _onOff;
			}
		}

		internal string ScanTimeParameter
		{
			get
			{
				return _scanTimeParameter;
			}
		}

		internal UInt16 SingleDiff
		{
			get
			{
				return _seDiff;
			}
		}

		internal List<string> InputParameterList
		{
			get
			{
				return _inputParameterList;
			}
		}

		internal string StartTriggerLevelParameter
		{
			get { return _startTriggerLevelParameter; }
		}

		internal string StartTriggerModeParameter
		{
			get { return _startTriggerModeParameter; }
		}

		internal string StopTriggerLevelParameter
		{
			get { return _stopTriggerLevelParameter; }
		}

		internal string StopTriggerModeParameter
		{
			get { return _stopTriggerModeParameter; }
		}

		internal string TriggerChannelParameter
		{
			get
			{
				return _triggerChannelParameter;
			}
		}
	}
}
