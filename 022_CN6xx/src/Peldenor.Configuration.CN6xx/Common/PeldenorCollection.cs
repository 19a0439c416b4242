/*
 * An ObservableCollection that starts either empty or filled with a copy of a list's items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Peldenor.Util
{
    public class PeldenorCollection<T> : ObservableCollection<T>
    {
        public PeldenorCollection() : base() { }

        public PeldenorCollection(List<T> list) : base(list) { }
    }
}
