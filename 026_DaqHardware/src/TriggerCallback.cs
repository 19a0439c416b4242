namespace Peldenor.Daq
{
	/// <summary>
	/// A method that can be called when a trigger goes off.
	/// </summary>
	public delegate void TriggerCallback();
}
