/*
 * Converts connection parameters between the typed ICommParams objects of the sensor library and
 * the string-valued USBConfiguration and SerialPortConfiguration objects that a property grid
 * edits. GetUICommParams turns typed parameters into the editable form. GetCommParams sends edited
 * values back through CloneSerialCommParams or CloneUSBParams, which parse the string fields into
 * numbers again. The static default properties build a new object on every read, so a caller can
 * change what it gets without affecting later reads.
 */
using System;
using System.IO.Ports;
using System.Linq;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.UISupport
{
    public class DeviceManagement
    {
        /// <summary>
        /// Serial defaults are 115200 baud, 8 data bits, no parity, one stop bit, a 2000 ms command
        /// timeout and end point 1.
        /// </summary>
        public static SerialCommParams SerialDefaultCommParams
        {
            get
            {
                var sp = new SerialCommParams
                {
                    CommandTimeout = 2000,
                    BaudRate = 115200,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.One,
                    EndPointAddress = 1
                };

                return sp;
            }
        }

        public static SerialPortConfiguration SerialPortConfiguration
        {
            get
            {
                // BaudRate and EndPointAddress start empty, so the SerialPortConfiguration getters
                // fall back to the first predefined baud rate and end point; each
                // SerialDefaultCommParams read here builds another default object.
                var config = new SerialPortConfiguration
                {
                    BaudRate = string.Empty,
                    DataBits = SerialDefaultCommParams.DataBits,
                    Parity = SerialDefaultCommParams.Parity,
                    StopBits = SerialDefaultCommParams.StopBits,
                    CommandTimeout = SerialDefaultCommParams.CommandTimeout,
                    EndPointAddress = string.Empty,
                    DeviceAddress = string.Empty
                };

                return config;
            }
        }

        public static USBConfiguration USBConfiguration
        {
            get
            {
                // EndPointAddress is the text "1", matching the serial default end point;
                // DeviceAddress is empty, so its getter yields the first serial port present.
                var config = new USBConfiguration
                {
                    EndPointAddress = "1",
                    CommandTimeout = SerialDefaultCommParams.CommandTimeout,
                    DeviceAddress = string.Empty
                };

                return config;
            }
        }

        /// <summary>
        /// Accepts either a typed SerialCommParams, copied field by field, or an edited
        /// SerialPortConfiguration, whose BaudRate and EndPointAddress strings are parsed with
        /// int.Parse; any other type gives null.
        /// </summary>
        public static SerialCommParams CloneSerialCommParams(ICommParams param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(CloneSerialCommParams));
            }
            if (param is SerialCommParams)
            {
                var cast = param as SerialCommParams;
                var sp = new SerialCommParams
                {
                    CommandTimeout = cast.CommandTimeout,
                    BaudRate = cast.BaudRate,
                    DataBits = cast.DataBits,
                    Parity = cast.Parity,
                    StopBits = cast.StopBits,
                    TransactionTimeout = cast.TransactionTimeout,
                    DeviceAddress = cast.DeviceAddress,
                    EndPointAddress = cast.EndPointAddress
                };
                return sp;
            }

            if (param is SerialPortConfiguration)
            {
                var cast = param as SerialPortConfiguration;
                // int.Parse throws FormatException for text that is not a whole number. The
                // BaudRate getter turns blank text into the first predefined rate, so empty text
                // reaches int.Parse only when that list is empty.
                var sp = new SerialCommParams
                {
                    CommandTimeout = cast.CommandTimeout,
                    BaudRate = int.Parse(cast.BaudRate),
                    DataBits = cast.DataBits,
                    Parity = cast.Parity,
                    StopBits = cast.StopBits,
                    TransactionTimeout = cast.TransactionTimeout,
                    DeviceAddress = cast.DeviceAddress,
                    EndPointAddress = int.Parse(cast.EndPointAddress)
                };
                return sp;
            }
            return null;
        }

        /// <summary>
        /// Same pattern for USB: a UsbParams is copied field by field, a USBConfiguration has its
        /// EndPointAddress string parsed, e.g. "1" becomes 1, and any other type gives null.
        /// </summary>
        public static UsbParams CloneUSBParams(ICommParams param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(CloneUSBParams));
            }
            if (param is UsbParams)
            {
                var cast = param as UsbParams;
                var sp = new UsbParams
                {
                    AsyncRead = cast.AsyncRead,
                    TransactionTimeout = cast.TransactionTimeout,
                    CommandTimeout = cast.CommandTimeout,
                    DeviceAddress = cast.DeviceAddress,
                    EndPointAddress = cast.EndPointAddress
                };
                return sp;
            }

            if (param is USBConfiguration)
            {
                var cast = param as USBConfiguration;
                // USBConfiguration starts with an empty EndPointAddress, and int.Parse throws
                // FormatException on that empty text, so an end point must be set first.
                var sp = new UsbParams
                {
                    AsyncRead = cast.AsyncRead,
                    TransactionTimeout = cast.TransactionTimeout,
                    CommandTimeout = cast.CommandTimeout,
                    DeviceAddress = cast.DeviceAddress,
                    EndPointAddress = int.Parse(cast.EndPointAddress)
                };
                return sp;
            }
            return null;
        }

        /// <summary>
        /// This transforms the CommParams to UI editable property, where its values are all in string format.
        /// </summary>
        /// <param name="connType"></param>
        /// <param name="commParams"></param>
        /// <returns></returns>
        public static ICommParams GetUICommParams(ConnectionType connType, ICommParams commParams)
        {
            // AccessPoint parameters are returned as they are, without conversion.
            switch (connType)
            {
                case ConnectionType.AccessPoint:
                    return commParams;

                // commParams must be a UsbParams in this case; the as-cast gives null for any
                // other type, and the property reads below would then throw
                // NullReferenceException.
                case ConnectionType.USB:
                    var param = commParams as UsbParams;

                    return new USBConfiguration
                    {
                        AsyncRead = param.AsyncRead,
                        CommandTimeout = param.CommandTimeout,
                        DeviceAddress = param.DeviceAddress,
                        EndPointAddress = param.EndPointAddress.ToString(),
                        TransactionTimeout = param.TransactionTimeout
                    };

                // The three serial-style connection types share one conversion. commParams must be
                // a SerialCommParams, and its numeric BaudRate and EndPointAddress become strings,
                // e.g. 115200 becomes "115200".
                case ConnectionType.Modbus:
                case ConnectionType.Serial:
                case ConnectionType.ParallelModbus:
                    var serialParam = commParams as SerialCommParams;
                    return new SerialPortConfiguration
                    {
                        AsyncRead = serialParam.AsyncRead,
                        BaudRate = serialParam.BaudRate.ToString(),
                        TransactionTimeout = serialParam.TransactionTimeout,
                        EndPointAddress = serialParam.EndPointAddress.ToString(),
                        CommandTimeout = serialParam.CommandTimeout,
                        DataBits = serialParam.DataBits,
                        DeviceAddress = serialParam.DeviceAddress,
                        Parity = serialParam.Parity,
                        StopBits = serialParam.StopBits
                    };
                // Unlisted connection types get an empty USBConfiguration instead of an exception,
                // unlike GetCommParams.
                default:
                    return new USBConfiguration();
            }
        }

        /// <summary>
        /// This transforms the data from UI to CommParams.
        /// </summary>
        /// <param name="connType"></param>
        /// <param name="commParams"></param>
        /// <returns></returns>
        public static ICommParams GetCommParams(ConnectionType connType, ICommParams commParams)
        {
            // Reverses GetUICommParams. Both clone methods accept either the edited configuration
            // or a typed object, so values that were never converted come back as copies.
            switch (connType)
            {
                case ConnectionType.Modbus:
                case ConnectionType.Serial:
                case ConnectionType.ParallelModbus:
                    return CloneSerialCommParams(commParams);
                case ConnectionType.USB:
                    return CloneUSBParams(commParams);

                case ConnectionType.AccessPoint:
                    return commParams;
            }
            // Reached only for connection types other than the five listed above.
            throw new NotSupportedException();
        }
    }
}
