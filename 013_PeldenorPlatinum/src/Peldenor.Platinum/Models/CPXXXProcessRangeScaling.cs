namespace Peldenor.Platinum
{
    /// <summary>
    /// The c process range scaling.
    /// </summary>
    public class CProcessRangeScaling
    {
    }
}
