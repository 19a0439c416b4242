/*
 * Builds a FileLogger, passing the application name and path through unchanged.
 */
namespace Peldenor.Logger
{
    public class FileLoggerFactory : LoggerFactoryBase
    {
        public override LoggerBase CreateLogger(string application, string path)
        {
            return new FileLogger(application, path);
        }
    }
}
