using System;

namespace ufOpcSvrCustShared
{
    /// <summary>
    /// Returned by GetItem, which gives null instead of an instance when the item is absent.
    /// </summary>
    public class OpcItem
    {
        public string itemId;
        // Typically returned via boxed value type integral or floating point or string.
        // Bools, etc., as well. Not enumerable, not an array.
        public object value;
        public QualityEnum quality;
        // Sample timestamp
        public DateTime time;
    }
}
