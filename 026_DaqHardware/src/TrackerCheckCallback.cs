namespace Peldenor.Daq.Triggers
{
	/// <summary>
	/// A method for checking state.
	/// </summary>
	internal delegate bool TrackerCheckCallback();
}
