/*
 * Routes library log messages at three levels to delegates supplied by the caller, through one
 * lazily created shared instance. Each level has its own optional handler, and a message sent to a
 * level with no handler is dropped without error.
 */
namespace Peldenor.Sensor
{ 
    public delegate void LoggingHandler(string msg);

    public class SDKLogger
    {
        private static SDKLogger _instance;

        /// <summary>
        /// Gets or sets error logging handler. Default is not set
        /// </summary>
        public LoggingHandler ErrorLogHandler { get; set; }

        /// <summary>
        /// Gets or sets warning logging handler. Default is not set
        /// </summary>
        public LoggingHandler WarningLogHandler { get; set; }

        public LoggingHandler InfoLogHandler { get; set; }

        /// <summary>
        /// Creates the instance on first access. Later reads return the same object, so handlers
        /// set on it apply to every caller.
        /// </summary>
        public static SDKLogger Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SDKLogger();

                }

                return _instance;
            }
        }

        /// <summary>
        /// Private, so Instance is the only way to obtain a logger.
        /// </summary>
        private SDKLogger()
        {
            
        }

        /// <summary>
        /// Error, Info and Warning each forward the message only to their own handler, if one is
        /// set.
        /// </summary>
        public void Error(string msg)
        {
            if (this.ErrorLogHandler != null)
            {
                this.ErrorLogHandler(msg);
            }
        }

        public void Info(string msg)
        {
            if (this.InfoLogHandler != null)
            {
                this.InfoLogHandler(msg);
            }
        }

        public void Warning(string msg)
        {
            if (this.WarningLogHandler != null)
            {
                this.WarningLogHandler(msg);
            }
        }
    }
}
