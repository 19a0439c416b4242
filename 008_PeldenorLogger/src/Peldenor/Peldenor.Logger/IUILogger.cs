/*
 * Declares a logger surface of assignable delegates: a general one taking a LogLevel and two
 * strings, one per level taking two strings, and CreateLogAction.
 */
using System;

namespace Peldenor.Logger
{
    public interface IUILogger
    {
        Action<LogLevel, string, string> LogIt { get; set; }

        Action<string, string> LogDebug { get; set; }

        Action<string, string> LogInformation { get; set; }

        Action<string, string> LogWarning { get; set; }

        Action<string, string> LogError { get; set; }

        Action<string, string> LogCritical { get; set; }

        void CreateLogAction();
    }
}
