using System.Collections.Generic;

namespace Peldenor.UISupport
{
    public class ObservableObjects : ObservableObjectCollection<ObjectBase>
    {
        public ObservableObjects() : base() { }

        public ObservableObjects(List<ObjectBase> list) : base(list) { }

        public ObservableObjects(IEnumerable<ObjectBase> collection) : base(collection) { }

        /// <summary>
        /// Returns the position of the first item whose Code and Name match obj, e.g. 1 for the
        /// second of three items. With no match it returns the item count (3 in that case), and a
        /// null obj gives 0. Every item must be an ObjectCodeName, because the loop casts each one.
        /// </summary>
        public int FindObject(ObjectCodeName obj)
        {
            if (obj == null) return 0;

            int index = 0;

            foreach (ObjectCodeName tmp in this.Items)
            {
                if (tmp.Code.Equals(obj.Code) && tmp.Name.Equals(obj.Name))
                return index;

                index++;
            }

            return index;
        }
    }
}
