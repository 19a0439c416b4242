namespace Peldenor.Daq
{
	
	#region DeviceType

	/// <summary>
	/// A data acquisiton device type that is supported by the library.
	/// </summary>
	public enum DeviceType
	{
		/// <summary>
		/// Peldenor OMDAQ-USB-2401 module
		/// </summary>
		OMDAQUSB2401
	}

	#endregion DeviceType

	#region ChannelMode

	/// <summary>
	/// An analog input channel mode.
	/// </summary>
	public enum ChannelMode
	{
		/// <summary>
		/// Single ended high channel mode. On the OMDAQ-USB-2401, all high channels are
		/// single ended only.
		/// </summary>
		SingleEndedHigh,
		/// <summary>
		/// Single ended low channel mode for OMDAQ-USB-2401.
		/// On the OMDAQ-USB-2500, single ended low channels cannot support thermocouple inputs.
		/// </summary>
		SingleEndedLow,
		/// <summary>
		/// Differential channel mode. On the OMDAQ-USB-2500, differential channels cannot
		/// support thermocouple inputs.
		/// </summary>
		/// <remarks>
		/// Each physical low channel can be used as either a single ended input or a differential input.
		/// If used single ended, the input is referenced to ground (for single ended low) or offset ground
		/// (for single ended high). If used differentially, a single differential channel is formed using a
		/// low channel and its counterpart high channel, e.g. low channel 3 and high channel 3. The low
		/// channel becomes the positive side of the differential pair and the high channel becomes the
		/// negative side.
		/// </remarks>
		Differential
	}

	#endregion ChannelMode

	#region ThermocoupleUnits

	/// <summary>
	/// A unit of temperature measurement.
	/// </summary>
	public enum ThermocoupleUnits
	{
		/// <summary>
		/// Celsius
		/// </summary>
		C,
		/// <summary>
		/// Fahrenheit
		/// </summary>
		F
	}

	#endregion ThermocoupleUnits

	#region InputRange

	/// <summary>
	/// An analog input range supported by certain devices.
	/// </summary>
	/// <remarks>
	/// Voltages listed are with the respect to ground (for single ended low channels) or offset ground
	/// (for single ended high channels).
	/// </remarks>
	public enum InputRange
	{
		/// <summary>
		/// -10V to 10V 
		/// </summary>
		VoltsPlusMinus10,
		/// <summary>
		/// -5V to 5V
		/// </summary>
		VoltsPlusMinus5,
		/// <summary>
		/// -2.5V to 2.5V
		/// </summary>
		VoltsPlusMinus2Point5,
		/// <summary>
		/// -2V to 2V
		/// </summary>
		VoltsPlusMinus2,
		/// <summary>
		/// -1V to 1V
		/// </summary>
		VoltsPlusMinus1,
		/// <summary>
		/// -500mV to 500mV
		/// </summary>
		MillivoltsPlusMinus500,
		/// <summary>
		/// -250mV to 250mV
		/// </summary>
		MillivoltsPlusMinus250,
		/// <summary>
		/// -125mV to 125mV
		/// </summary>
		MillivoltsPlusMinus125,
		/// <summary>
		/// -75mV to 75mV
		/// </summary>
		MillivoltsPlusMinus75,
		/// <summary>
		/// -30mV to 30mV
		/// </summary>
		MillivoltsPlusMinus30,
		/// <summary>
		/// -270°C to 400°C
		/// </summary>
		ThermocoupleT,
		/// <summary>
		/// -50°C to 1768°C
		/// </summary>
		ThermocoupleR,
		/// <summary>
		/// -50°C to 1768°C
		/// </summary>
		ThermocoupleS,
		/// <summary>
		/// 0°C to 1820°C
		/// </summary>
		ThermocoupleB,
		/// <summary>
		/// -270°C to 1372°C
		/// </summary>
		ThermocoupleK,
		/// <summary>
		/// -210°C to 1200°C
		/// </summary>
		ThermocoupleJ,
		/// <summary>
		/// -270°C to 1300°C
		/// </summary>
		ThermocoupleN,
		/// <summary>
		/// -270°C to 1000°C
		/// </summary>
		ThermocoupleE,
	}

	#endregion InputRange

	#region TCType

	/// <summary>
	/// A thermocouple type.
	/// </summary>
	internal enum TCType
	{
		/// <summary>
		/// Type T
		/// </summary>
		T,
		/// <summary>
		/// Type R
		/// </summary>
		R,
		/// <summary>
		/// Type S
		/// </summary>
		S,
		/// <summary>
		/// Type B
		/// </summary>
		B,
		/// <summary>
		/// Type K
		/// </summary>
		K,
		/// <summary>
		/// Type J
		/// </summary>
		J,
		/// <summary>
		/// Type N
		/// </summary>
		N,
		/// <summary>
		/// Type E
		/// </summary>
		E
	}

	#endregion TCType

	#region LevelTriggerMode

	/// <summary>
	/// A mode that a level trigger uses to determine when to go off.
	/// </summary>
	public enum LevelTriggerMode
	{
		/// <summary>
		/// The trigger goes off when the channel value rises above the specified threshold.
		/// </summary>
		Above,
		/// <summary>
		/// The trigger goes off when the channel value falls below the specified threshold.
		/// </summary>
		Below
	}

	#endregion LevelTriggerMode

	#region ErrorCode

	/// <summary>
	/// A code describing an error that a device reported.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// No error.
		/// </summary>
		NoError,
		/// <summary>
		/// Device could not read calibration data.
		/// </summary>
		CalDataCommError,
		/// <summary>
		/// Device could not change the on/off status of a channel.
		/// </summary>
		ChannelOnOffCommError,
		/// <summary>
		/// Device could not be connected.
		/// </summary>
		ConnectError,
		/// <summary>
		/// Device could not read cold junction calibration data.
		/// </summary>
		ColdJunctionCalDataCommError,
		/// <summary>
		/// Device could not read cold junction calibration data for thermocouple A..
		/// </summary>
		ColdJunctionCalDataACommError,
		/// <summary>
		/// Device could not read data.
		/// </summary>
		DataReadCommError,
		/// <summary>
		/// Device could not be disconnected.
		/// </summary>
		DisconnectError,
		/// <summary>
		/// Device could not change the type of input.
		/// </summary>
		InputTypeCommError,
		/// <summary>
		/// Device could not change its scan rate.
		/// </summary>
		ScanRateCommError,
		/// <summary>
		/// Device could not self-calibrate.
		/// </summary>
		SelfCalCommError,
		/// <summary>
		/// Device could not be found.
		/// </summary>
		SerialNumberFindError,
		/// <summary>
		/// Device could not change a channel's mode.
		/// </summary>
		SingleDiffCommError,
		/// <summary>
		/// Device could not start an acquisition with a trigger.
		/// </summary>
		StartTriggerCommError,
		/// <summary>
		/// Device could not stop an acquisition with a trigger.
		/// </summary>
		StopTriggerCommError,
		/// <summary>
		/// Device does not support a certain type of trigger.
		/// </summary>
		TriggerNotSupported,
		/// <summary>
		/// Device could not stop an acquisition.
		/// </summary>
		StopAcquisitionError,
		/// <summary>
		/// The device type detected was not recognized.
		/// </summary>
		UnknownDeviceTypeError
	}

	#endregion ErrorCode
}
