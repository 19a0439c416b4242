/*
 * Defines three exception types that carry only a message: missing or wrong connection parameters,
 * a TCP connect that does not finish within the connection timeout, and a send failure after which
 * the channel has been closed.
 */
using System;

namespace Peldenor.Sensor.CommLib
{
    public class InvalidParametersException : Exception
    {
        public InvalidParametersException(string msg)
            : base(msg)
        {
            
        }
    }

    public class ConnectionTimedOutException : Exception
    {
        public ConnectionTimedOutException(string msg)
            : base(msg)
        {

        }
    }

    public class DeviceDisconnectedException : Exception
    {
        public DeviceDisconnectedException(string msg)
            : base(msg)
        {

        }
    }
}
