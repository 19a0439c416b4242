// The OM-DAQ library's error type, as Device.cs and Daq2401Demo.cs use it: it wraps the ErrorCode enumeration
// of Enumerations.cs.
namespace Peldenor.Daq
{
	public sealed class DaqError
	{
		public static readonly DaqError NoError = new DaqError(ErrorCode.NoError);
		public static readonly DaqError SerialNumberFindError = new DaqError(ErrorCode.SerialNumberFindError);
		public static readonly DaqError TriggerNotSupportedError = new DaqError(ErrorCode.TriggerNotSupported);
		public static readonly DaqError UnknownDeviceTypeError = new DaqError(ErrorCode.UnknownDeviceTypeError);

		private DaqError(ErrorCode code)
		{
			Code = code;
		}

		public ErrorCode Code { get; }

		public bool IsError
		{
			get { return Code != ErrorCode.NoError; }
		}

		public override string ToString()
		{
			return Code.ToString();
		}
	}
}
