/*
 * Serial-line client that opens a SerialPort from SerialCommParams and relies on
 * CommClientSerialBase for reading, framing, sending and transactions. SetCommParams must run
 * before Open, because Open reads the port name, baud rate, parity, data bits and stop bits from
 * CommParams.
 */
using System.IO.Ports;

namespace Peldenor.Sensor.CommLib
{
    public class CommClientSerial : CommClientSerialBase
    {
        #region Comm Implementations
        public override void Open()
        {
            if (CommParams == null || !(CommParams is SerialCommParams))
            {
                throw new InvalidParametersException("Please set serial connection parameters first.");
            }
            else
            {
                SerialCommParams sp = CommParams as SerialCommParams;
                _serialPort = new SerialPort(sp.DeviceAddress, sp.BaudRate, sp.Parity, sp.DataBits, sp.StopBits);
                // must do this
                _serialPort.ReadBufferSize = 10240;
                _serialPort.Open();
                // The timeouts come from the parameters (2000 ms by default for serial), so
                // blocking Read and Write calls give up after that long.
                _serialPort.ReadTimeout = CommParams.CommandTimeout;
                _serialPort.WriteTimeout = CommParams.CommandTimeout;
                // AsyncRead is on by default in CommParams. Transact depends on it, because only
                // the DataReceived handler signals its wait; without it the caller has to pull
                // data through Receive.
                if (CommParams.AsyncRead)
                {
                    _serialPort.DataReceived += new SerialDataReceivedEventHandler(_serialPort_DataReceived);
                    StartReceivePolling();
                }
                IsConnected = true;
                                
                // Gives Transact a fresh, unsignalled event to wait on.
                _waitEvent = new System.Threading.ManualResetEvent(false);

            }
        }

        public override void SetCommParams(ICommParams commParams)
        {
            base.SetCommParams(commParams);
            // Anything other than SerialCommParams, including null, is rejected here.
            if (!(commParams is SerialCommParams))
            {
                throw new InvalidParametersException("Wrong parameters applied. Expect serial parameters");
            }
            else
                CommParams = (SerialCommParams)commParams;
        }
        #endregion
    }
}
