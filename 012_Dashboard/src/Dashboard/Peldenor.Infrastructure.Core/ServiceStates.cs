/*
 * Lifecycle states a service can report.
 */
namespace Peldenor.Infrastructure.Core
{
    public enum ServiceStates
    {
        READY,

        STARTED,

        STOPPED,

        FAILED,

        UNKNOWN
    }
}
