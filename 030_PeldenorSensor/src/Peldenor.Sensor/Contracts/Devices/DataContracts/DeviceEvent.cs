/*
 * Lists device status values and the event contract: a read-only event type, a settable message,
 * device ID and source, and a readable text form.
 */
namespace Peldenor.Sensor
{
    public enum DeviceStatus
    {
        Offline,
        Ready,
        Running,
        Stopped,
        Paused,
        Fault_Recoverable,
        Fault,
        Active,//added for ACTL
    }
    
    public interface IPeldenorEvent
    {        
        string EventType { get; }
        string Message { get; set; }
        string DeviceID { get; set; }
        string Source { get; set; }
        string ToHumanString();
    }

}
