using System.Collections.Concurrent;

namespace Peldenor.Infrastructure.Core
{
    /// <summary>
    /// A queue that keeps only the newest Limit entries.
    /// </summary>
    public class FixedSizedQueue<T> : ConcurrentQueue<T>
    {
        public int Limit { get; set; }

        public new void Enqueue(T item)
        {
            base.Enqueue(item);
            T overflow;
            while (Count > Limit && TryDequeue(out overflow))
            {
            }
        }
    }
}
