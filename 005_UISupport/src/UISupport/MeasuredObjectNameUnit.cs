using System;

namespace Peldenor.UISupport
{
    public class MeasuredObjectNameUnit : IEquatable<MeasuredObjectNameUnit>
    {
        public string Name { get; set; }

        public string Unit { get; set; }

        /// <summary>
        /// Two instances are equal when both Name and Unit match.
        /// </summary>
        public bool Equals(MeasuredObjectNameUnit other)
        {
            if (other == null)
                return false;

            //Optimization
            if (Object.ReferenceEquals(this, other))
                return true;

            // The comparison is ordinal and case-sensitive. Name and Unit of this instance must
            // not be null.
            return this.Name.Equals(other.Name) && this.Unit.Equals(other.Unit);
        }

        //Rules for GetHashCode are simple
        //1.If objects are Equal then they must have the same hash code.
        //2.If objects have same hash code they may not be Equal.
        public override int GetHashCode()
        {
            // A null or empty Name contributes 0 to the hash. Unit must not be null.
            var hashName = String.IsNullOrEmpty(Name) ? 0 : Name.GetHashCode();
            var hashTemp = Unit.GetHashCode();

            //Calculate hash code
            return hashName ^ hashTemp;
        }

        public override string ToString()
        {
            return Name + " (" + Unit + ")";
        }
    }
}
