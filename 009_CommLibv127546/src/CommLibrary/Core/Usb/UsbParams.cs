/*
 * USB parameters that add no fields to CommParams and only lower the default command timeout to
 * 500 ms.
 */
using System;
using System.Runtime.Serialization;


namespace Peldenor.Sensor.CommLib
{
    [Serializable]
    [DataContract]
    public class UsbParams : CommParams
    {
        public UsbParams()
            : base()
        {
            CommandTimeout = 500;
        }
    }
}
