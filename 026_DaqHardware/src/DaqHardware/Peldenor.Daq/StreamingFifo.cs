/*
 * Abstract FIFO of scan rows: the device starts and stops it, and callers poll Count and Dequeue
 * one row of doubles at a time.
 */
namespace Peldenor.Daq
{
    public abstract class StreamingFifo
    {
        internal StreamingFifo()
        {
        }

        internal abstract void Start();
        internal abstract void Stop();

        public abstract int Count { get; }
        public abstract double[] Dequeue();
    }
}
