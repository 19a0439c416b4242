using System;
using System.Collections.Generic;
using Peldenor.Daq.Daq2401;

namespace Peldenor.Daq
{
	public abstract class Device
	{
#if FTDI // The search and the real Daq2401 need the FTDI command layer.
        #region Static

		public static DaqError CreateDevice(string serialNumber, out Device device)
		{
			device = null;

			IList<FtdiDaqInfo> deviceInfo = FtdiDaqSearcher.GetDeviceInfo();
			foreach (FtdiDaqInfo ftdi in deviceInfo)
			{
				if (ftdi.UsbSerialNumber == serialNumber)
				{
					// This is the one.
					if (ftdi.Model == "OM-DAQ-USB-2401")
					{
						device = new Daq2401.Daq2401(serialNumber);
						return DaqError.NoError;
					}
					return DaqError.UnknownDeviceTypeError;
				}
			}

			return DaqError.SerialNumberFindError;
		}

		// Returns a list of all connected devices of a supported model.
		public static IList<Device> FindConnectedDevices()
		{
			List<Device> result = new List<Device>(0);

			IList<FtdiDaqInfo> deviceInfoList = FtdiDaqSearcher.GetDeviceInfo();

			foreach (FtdiDaqInfo entry in deviceInfoList)
			{
				if (entry.Model == "OM-DAQ-USB-2401")
				{
					result.Add(new Daq2401.Daq2401(entry.UsbSerialNumber));
				}
			}

			return result;
		}

		#endregion
#endif

		private const string UsbDescription = "DAQsys 2400";

		internal Device()
		{
		}

		public abstract DaqError Arm(out StreamingFifo fifo);
		public abstract DaqError Connect();
		public abstract DaqError Disarm();
		public abstract DaqError Disconnect();

		public abstract DaqError EasyScan(ICollection<Channel> scanGroup, int scanCount, double scanRate, out double[] data);
		public abstract DaqError EasyRead(Channel channel, out Double value);

		public abstract DeviceType DeviceType { get; }
		public abstract bool IsConnected { get; }
		public abstract string SerialNumber { get; }

		public abstract DaqError SetAutoCalibration(bool enabled);
		public abstract DaqError SetScanGroup(ICollection<Channel> scanGroup);
		public abstract DaqError SetScanRate(double scanRate);
		public abstract DaqError SetStartTrigger(Trigger trigger);
		public abstract DaqError SetStopTrigger(Trigger trigger);

		public abstract ThermocoupleUnits ThermocoupleUnits { get; set; }
	}
}
