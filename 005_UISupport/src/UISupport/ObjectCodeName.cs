/*
 * Code-and-name pairs, in a generic form and a string-coded form, whose ToString returns only the
 * code.
 */
using System;

namespace Peldenor.UISupport
{
    public class ObjectCodeName<T> : ObjectBase
    {
        public T Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// This is an overload, not an override of object.Equals, so it applies only to calls made
        /// with an ObjectCodeName&lt;T&gt; argument; Code and Name must both match.
        /// </summary>
        public bool Equals(ObjectCodeName<T> obj)
        {
            if (obj == null) return false;
            if (Code.Equals(obj.Code) && Name.Equals(obj.Name)) return true;
            return false;
        }

        public override string ToString()
        {
            return Code.ToString();
        }
    }

    public class ObjectCodeName : ObjectBase
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return Code;
        }
    }
}
