/*
 * Formats level-tagged log lines through LoggerBase's static LogIt; its instance LogIt does
 * nothing, so no message is written anywhere.
 */
namespace Peldenor.Logger
{
    public class StringLogger : LoggerBase
    {
        public StringLogger()
        {
        }


        public static string Log(LogLevel logLevel, string source, string message)
        {
            return LogIt(logLevel, source, message);
        }
        public override void LogIt(string message)
        {
        }
    }
}
