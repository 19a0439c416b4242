/*
 * Treats two TimeValuePair objects as equal when T and V both match, so hashed collections
 * collapse repeats.
 */
using System.Collections.Generic;

namespace Peldenor.ZALVATIA.Datatool
{
    public class TimeValuePairComparer : IEqualityComparer<TimeValuePair>
    {
        public bool Equals(TimeValuePair x, TimeValuePair y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            // Compares the doubles exactly, so a pair holding NaN matches only itself by
            // reference.
            return x.T == y.T && x.V == y.V;
        }

        public int GetHashCode(TimeValuePair obj)
        {
            return obj.T.GetHashCode() + obj.V.GetHashCode();
        }
    }

}
