/*
 * Builds an opened client channel from a parameter object. The exact runtime type of the
 * parameters picks the serial, TCP or USB client, which then receives the parameters and is opened
 * before being returned.
 */
using System;

namespace Peldenor.Sensor.CommLib
{
    public class CommChannelFactory
    {
        public static CommunicationChannel CreateCommunicationChannel(ICommParams commParams)
        {
            CommunicationChannel comm = null;
            Type pt = commParams.GetType();
            // The match is on the exact type, so a subclass of these parameter types, or plain
            // CommParams, ends in NotSupportedException.
            if (pt == typeof(SerialCommParams))
            {
                comm = new CommClientSerial();
            }
            else if (pt == typeof(TCPCommParams))
            {
                comm = new CommClientTcp();
            }
            else if (pt == typeof(UsbParams))
            {
                comm = new CommClientUsb();
            }
            else
            {
                throw new NotSupportedException();
            }

            // Parameters are set before Open because Open checks and reads them. An exception from
            // Open propagates, and the channel is not returned.
            comm.SetCommParams(commParams);
            comm.Open();

            return comm;

        }
    }
}
