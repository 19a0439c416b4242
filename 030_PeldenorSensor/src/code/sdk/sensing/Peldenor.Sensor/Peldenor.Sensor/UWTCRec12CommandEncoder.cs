/*
 * Parses one receiver frame of the shape UWTCRec12FrameAssembler emits into a UWTCRec12FrameData.
 * The result holds the remote device ID, a temperature reading, a second reading of undeclared
 * unit, and meta entries for battery level, signal strength and sensor model. GetSensorType picks
 * the model from a character in the frame, and the model in turn sets the width of the first
 * measurement.
 */
using System;
using Peldenor.Sensor.Utils;

namespace Peldenor.Sensor
{
    public class UWTCRec12CommandEncoder : ProtocolEncoder
    {
        public UWTCRec12CommandEncoder()
        {
            _protocol = ProtocolType.UWTCREC12;
        }

        /// <summary>
        /// Returns 1 with output set on success, and 0 on any exception, such as an index past the
        /// end of a short frame or an output type that cannot hold the frame object.
        /// </summary>
        public override int Decode<T>(byte[] data, ref T output)
        {
            try
            {
                UWTCRec12FrameData fd = new UWTCRec12FrameData();
                // A big-endian 16-bit ID: bytes 0x04 0xD2 give 1234.
                fd.DeviceID = data[4] * 256 + data[5];
                byte SingleSignalStreangth = data[6]; 
                UWTCSensorType sensorType = GetSensorType((char)data[8]);

                int index = 9;                
                float Measure1 = 0f;
                // The DPG409 model sends the first measurement as four big-endian bytes passed to
                // ConvertUtil.UInt32ToFloat; other models send a two-byte unsigned integer, so
                // every later field sits two bytes earlier.
                if (sensorType == UWTCSensorType.DPG409)
                {
                    Measure1 = ConvertUtil.UInt32ToFloat(((UInt32)data[index] << 24) + ((UInt32)data[index + 1] << 16) +
                        ((UInt32)data[index + 2] << 8) + (data[index + 3]));
                    index += 4;
                }
                else
                {
                    Measure1 = data[index] * 256 + data[index + 1];
                    index += 2;
                }
                int Measure2 = data[index] * 256 + data[index + 1];
                // A two-byte value divided by 1000: bytes 0x0B 0xB8 give 3000, reported as 3.
                float BatteryLevel = (data[index + 2] * 256 + data[index + 3]) / 1000.0f;

                long timestamp = DateTime.UtcNow.Ticks;
                // The value arrives in tenths of a degree Fahrenheit and is converted to Celsius:
                // 770 gives 77.0 °F, then (77 − 32) × 5 / 9 = 25 °C.
                MeasuredValue Temperture = new MeasuredValue()
                {
                    Timestamp = timestamp,
                    Value = (Measure2 / 10f - 32f) * 5f / 9f,
                    Meta = new MeasurementMeta()
                    {
                        Type = MeasurementTypes.Temperature.ToString(),
                        Units = "C"
                    }
                };
                // Left as "Unknown" so UWTCRec12 can fill in the unit from its settings; it is
                // reading index 1, after the temperature at index 0.
                MeasuredValue Measurement = new MeasuredValue()
                {
                    Timestamp = timestamp,
                    Value = Measure1,
                    Meta = new MeasurementMeta()
                    {
                        Type = MeasurementTypes.Unknown.ToString(),
                        Units = "Unknown"
                    }
                };
                fd.Measurements.Add(Temperture);
                fd.Measurements.Add(Measurement);

                fd.Meta.Add("BatteryLevel", BatteryLevel.ToString());
                fd.Meta.Add("SignalStrength", SingleSignalStreangth.ToString());
                fd.Meta.Add("Model", sensorType.ToString());

                output = (T)(object)fd;

                return 1;
            }
            catch
            {
                return 0 ;
            }
        }

        private UWTCSensorType GetSensorType(char model)
        {
            // Characters that are not listed, as well as '6', '7' and '8', map to UWTC_MWTC.
            UWTCSensorType sensorType = UWTCSensorType.UWTC_MWTC;
            switch (model)
            {
                case '0':
                case '1':
                case '2':
                case '3':
                    sensorType = UWTCSensorType.UWPC;
                    break;
                case 'A':
                    sensorType = UWTCSensorType.UWPH;
                    break;
                case 'H':
                    sensorType = UWTCSensorType.UWRH;
                    break;
                case 'I':
                    sensorType = UWTCSensorType.UWIR;
                    break;
                case 'O':
                    sensorType = UWTCSensorType.OMEGASCOPE;
                    break;
                case 'P':
                    sensorType = UWTCSensorType.UWRTD;
                    break;
                case 'X':
                    sensorType = UWTCSensorType.DPG409;
                    break;
                case 'V':
                    sensorType = UWTCSensorType.HHF1000;
                    break;
                case '6':
                case '7':
                case '8':
                default:
                    sensorType = UWTCSensorType.UWTC_MWTC;
                    break;
            }
            return sensorType;
        }
     }
 }
