/*
 * Temperature level trigger that adds no behavior to the voltage level trigger; its constructor
 * passes channel, mode and threshold straight to the base class.
 */
namespace Peldenor.Daq.Triggers
{
	internal class TemperatureLevelTrigger : VoltageLevelTrigger
	{
		#region Constructors

		internal TemperatureLevelTrigger(Channel channel, LevelTriggerMode mode, double threshold)
			: base(channel, mode, threshold)
		{
		}

		#endregion
	}
}
