/*
 * Sets up log4net loggers in code that write through size-rolling files with a shared layout, each
 * detached from ancestor appenders. Two classes expose a static ILog built on first access, each
 * with a fixed logger name and a file under the application's logs folder. The report logger
 * instead configures one logger per instance from a caller-given name and path.
 */
using log4net;
using log4net.Appender;
using log4net.Layout;

namespace Peldenor.Logger
{
    public class PeldenorLogger
    {
        private static ILog _instance;
        /// <summary>
        /// Built on the first read while _instance is null; later reads return the cached logger.
        /// </summary>
        public static ILog Instance
        {
            get
            {
                if (_instance == null)
                {
                    var patternLayout = new PatternLayout
                    {
                        ConversionPattern = "%date [%thread] %-5level %stacktrace - %message%newline"
                    };

                    // Rolls by size at 80MB into logs\peldenor.app.log.txt under the application
                    // base directory, appending across restarts.
                    var roller = new RollingFileAppender
                    {
                        File = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "logs", "peldenor.app.log.txt"),
                        Layout = patternLayout,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        AppendToFile = true,
                        MaximumFileSize = "80MB"
                    };

                    // log4net applies layout and appender properties only when ActivateOptions
                    // runs, so these calls come after every property is set.
                    patternLayout.ActivateOptions();
                    roller.ActivateOptions();
                    var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger("Peldenor.Infrastructure.ServiceManager").Logger;
                    // Turning additivity off keeps these events from also reaching appenders on
                    // parent loggers such as root.
                    logger.Additivity = false;
                    logger.AddAppender(roller);
                    // Marks the repository as configured, so log4net treats it as set up.
                    logger.Repository.Configured = true;

                    _instance = LogManager.GetLogger("Peldenor.Infrastructure.ServiceManager");
                    
                }
                return _instance;
            }
        }
    }

    public class PeldenorReportLogger
    {
        private ILog _instance;
        public ILog Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Each construction points the logger named appName at path. Logger names are shared
        /// process-wide, so a second instance with the same name also retargets the first one.
        /// </summary>
        public PeldenorReportLogger(string appName, string path)
        {
            var patternLayout = new PatternLayout
            {
                ConversionPattern = "%date [%thread] %-5level %stacktrace - %message%newline"
            };

            // No MaximumFileSize is set here, so log4net's default size limit decides when the
            // file rolls.
            var roller = new RollingFileAppender
            {
                File = path,
                Layout = patternLayout,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                AppendToFile = true
            };

            patternLayout.ActivateOptions();
            roller.ActivateOptions();
            var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger(appName).Logger;
            logger.Additivity = false;
            // Clearing appenders first keeps repeated construction from stacking outputs on the
            // same logger.
            logger.RemoveAllAppenders();
            logger.AddAppender(roller);
            logger.Repository.Configured = true;

            _instance = LogManager.GetLogger(appName);


        }


    }

    public class PeldenorDeviceLogger
    {
        private static ILog _instance;
        public static ILog Instance
        {
            get
            {
                if (_instance == null)
                {
                    var patternLayout = new PatternLayout
                    {
                        ConversionPattern = "%date [%thread] %-5level %stacktrace - %message%newline"
                    };

                    // Same setup as PeldenorLogger.Instance, but under the LayerNGateway logger
                    // and rolling at 80KB.
                    var roller = new RollingFileAppender
                    {
                        File = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "logs", "PeldenorLayerNLayerNGateway.txt"),
                        Layout = patternLayout,
                        RollingStyle = RollingFileAppender.RollingMode.Size,
                        AppendToFile = true,
                        MaximumFileSize = "80KB"

                    };

                    patternLayout.ActivateOptions();
                    roller.ActivateOptions();
                    var logger = (log4net.Repository.Hierarchy.Logger)LogManager.GetLogger("LayerNGateway").Logger;
                    logger.Additivity = false;
                    logger.AddAppender(roller);
                    logger.Repository.Configured = true;

                    _instance = LogManager.GetLogger("LayerNGateway");

                }
                return _instance;
            }
        }
    }
}
