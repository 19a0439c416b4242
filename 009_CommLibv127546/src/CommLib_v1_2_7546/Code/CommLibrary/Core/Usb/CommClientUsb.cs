/*
 * USB client that reaches the device as a serial port named by UsbParams.DeviceAddress and reuses
 * CommClientSerialBase for all I/O. Only the port name is given to SerialPort, so baud rate,
 * parity, data bits and stop bits stay at SerialPort's defaults. Otherwise Open follows the same
 * steps as the serial client.
 */
using System.IO.Ports;

namespace Peldenor.Sensor.CommLib
{
    public class CommClientUsb : CommClientSerialBase
    {
        #region Serial Communication Methods

        public override void Open()
        {
            if (CommParams == null || !(CommParams is UsbParams))
            {
                throw new InvalidParametersException("Please set USB connection parameters first.");
            }
            else
            {
                UsbParams up = CommParams as UsbParams;
                _serialPort = new SerialPort(up.DeviceAddress);
                // must do this
                _serialPort.ReadBufferSize = 10240;
                // Open comes after ReadBufferSize, because SerialPort accepts a new buffer size
                // only while closed.
                _serialPort.Open();
                // The read and write timeouts use the USB default of 500 ms unless it has been
                // changed.
                _serialPort.ReadTimeout = CommParams.CommandTimeout;
                _serialPort.WriteTimeout = CommParams.CommandTimeout;
                if(CommParams.AsyncRead)
                {
                    _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                    StartReceivePolling();
                }
                IsConnected = true;
                _waitEvent = new System.Threading.ManualResetEvent(false);
            }
        }

        public override void SetCommParams(ICommParams commParams)
        {
            base.SetCommParams(commParams);
            // Rejects any value that is not UsbParams, including null.
            if (!(commParams is UsbParams))
            {
                throw new InvalidParametersException("Wrong parameters applied. Expect USB parameters");
            }
            else
                CommParams = (UsbParams)commParams;
        }
        #endregion
    }
}
