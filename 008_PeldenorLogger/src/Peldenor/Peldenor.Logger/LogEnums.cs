namespace Peldenor.Logger
{
    /// <summary>
    ///     Log Level
    /// </summary>
    public enum LogLevel
    {
        /// <summary>
        /// Levels rise with severity starting at 1.
        /// </summary>
        Debug = 1,
        Verbose,
        Information,
        Warning,
        Error,
        Critical,
        /// <summary>
        /// None is int.MaxValue, so it sorts above every other level.
        /// </summary>
        None = int.MaxValue
    }

    /// <summary>
    ///     Log Type
    /// </summary>
    public enum LogType
    {
        Post,
        Status,
        Completion,
        Error,
        ShuttDown,
        All,
        Unknown
    }

    /// <summary>
    ///     Log Target Type
    /// </summary>
    public enum LogTarget
    {
        EventLog,
        File,
        Viewer
    }
}
