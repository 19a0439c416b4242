/*
 * Thin ObservableCollection subclasses that only forward their constructors to the base class.
 * They exist as distinct named types, and ConnectedDeviceCollection fixes the element type to
 * ConnectedDevices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Peldenor.UISupport
{
    public class ObservableObjectCollection<T> : ObservableCollection<T>
    {
        public ObservableObjectCollection() : base() { }

        /// <summary>
        /// The base class copies the list's elements, so later changes to the list do not reach
        /// this collection.
        /// </summary>
        public ObservableObjectCollection(List<T> list) : base(list) { }

        public ObservableObjectCollection(IEnumerable<T> collection) : base(collection) { }
    }

    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public SortableObservableCollection() : base() { }

        public SortableObservableCollection(IEnumerable<T> collection) : base(collection) { }
    }

    /// <summary>
    /// The mesh network devices a device view model is connected to (published through MessageEventAggregator).
    /// </summary>
    public class ConnectedDeviceCollection : ObservableObjectCollection<ConnectedDevices>
    {
    }
}
