/*
 * Factories override CreateLogger to return a LoggerBase built from an application name and path.
 */
namespace Peldenor.Logger
{
    public abstract class LoggerFactoryBase
    {
        public abstract LoggerBase CreateLogger(string application, string path);
    }
}
