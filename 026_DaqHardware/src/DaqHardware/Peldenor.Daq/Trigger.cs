// The OM-DAQ library's trigger types, as Device.cs, Daq2401Base.cs, Daq2401Demo.cs and TemperatureLevelTrigger.cs
// use them.
namespace Peldenor.Daq
{
	public abstract class Trigger
	{
		/// <summary>
		/// Raised when the trigger goes off.
		/// </summary>
		public event TriggerCallback Triggered;

		internal void Callback()
		{
			Triggered?.Invoke();
		}
	}
}

namespace Peldenor.Daq.Triggers
{
	public class ManualTrigger : Trigger
	{
	}

	public class VoltageLevelTrigger : Trigger
	{
		public VoltageLevelTrigger(Channel channel, LevelTriggerMode mode, double threshold)
		{
			Channel = channel;
			Mode = mode;
			Threshold = threshold;
		}

		public Channel Channel { get; }
		public LevelTriggerMode Mode { get; }
		public double Threshold { get; }
	}

	public class DateTimeTrigger : Trigger
	{
	}

	public class PostTriggerScanCountTrigger : Trigger
	{
	}

	public class TimeSpanTrigger : Trigger
	{
	}
}
