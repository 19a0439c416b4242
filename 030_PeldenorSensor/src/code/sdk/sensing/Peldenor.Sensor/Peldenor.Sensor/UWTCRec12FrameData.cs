using System.Collections.Generic;

namespace Peldenor.Sensor
{
    /// <summary>
    /// One decoded UWTC-REC12 radio frame: the sending end device, its measurements and its meta (battery, signal, model).
    /// </summary>
    public class UWTCRec12FrameData
    {
        public int DeviceID { get; set; }

        public List<MeasuredValue> Measurements { get; set; } = new List<MeasuredValue>();

        public Dictionary<string, string> Meta { get; set; } = new Dictionary<string, string>();
    }
}
