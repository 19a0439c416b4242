/*
 * Builds an EventLogger whose event id is the calling thread's managed id; the path argument is
 * ignored.
 */
using System.Threading;

namespace Peldenor.Logger
{
    public class EventLoggerFactory : LoggerFactoryBase
    {
        public override LoggerBase CreateLogger(string application, string path="")
        {
            return new EventLogger(application, Thread.CurrentThread.ManagedThreadId);
        }
    }
}
