using System.Collections.ObjectModel;

namespace Peldenor.ZALVATIA.ApplicationLibrary
{
    /// <summary>
    /// A collection whose Add may be called from several threads at once.
    /// </summary>
    public class ObjectCollection<T> : Collection<T>
    {
        private readonly object _lock = new object();

        protected override void InsertItem(int index, T item)
        {
            lock (_lock)
            {
                base.InsertItem(index, item);
            }
        }
    }
}
