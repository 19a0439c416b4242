namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// A stored measurement {T: ticks (UTC), V: value} of a &lt;device&gt;_&lt;source&gt;_&lt;channel&gt;_Measurements collection.
    /// </summary>
    public class TimeValuePair
    {
        public double T { get; set; }
        public double V { get; set; }
    }
}
