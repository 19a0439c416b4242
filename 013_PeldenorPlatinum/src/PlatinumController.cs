/*
 * Wraps one controller's Modbus register map in typed getters and setters, built on the shared
 * Controller base. During setup the code picks TCP or RTU framing from the channel type. The
 * constructor fills an empty polling list with four float registers. Each grouped Get method is a
 * series of single-value reads, and each Set method is a series of single-value writes that stops
 * at the first failure. Every write must first pass the IsExtensionEnabled gate, and each read or
 * write locks the instance separately. Two USB-only helpers sit beside these: a factory reset
 * through the gated write path, and a sender of fixed text lines that writes straight to a serial
 * port outside the proxy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

using System.IO.Ports;

using System.Text;

namespace Peldenor.Platinum
{
    /// <summary>
    /// Implementation of the controller's high level Modbus communication.
    /// </summary>
    /// <seealso cref="Peldenor.Sensor.Controller" />
    public class PlatinumController : Controller
    {
        private Object syncObj = new Object();

        /// <summary>
        /// Initializes a new instance of the <see cref="Peldenor.Platinum.PlatinumController"/> class.
        /// </summary>
        public PlatinumController()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Peldenor.Platinum.PlatinumController"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="proxy">The proxy.</param>
        /// <param name="meta">The meta.</param>
        public PlatinumController(DeviceSettings settings, CommunicationProxy proxy = null, DeviceDescripter meta = null)
            : base(settings, proxy, meta)
        {
            // A null list is first replaced by an empty one, so the Count test below runs without
            // its own null check. Both a null and an empty list end up holding the default pull
            // table. A list the caller already filled is kept unchanged.
            if (settings.DevicePullDefs.RegisterRequestList == null)
            {
                settings.DevicePullDefs.RegisterRequestList = new List<RegisterDescripter>();
            }

            if (settings.DevicePullDefs.RegisterRequestList.Count == 0)
            {
                // This replaces the list reference on the settings object, so the caller's
                // DeviceSettings also sees the four default registers after construction.
                settings.DevicePullDefs.RegisterRequestList = GetAvailablePullTable();
            }
        }

        /// <summary>
        /// Sets the command encoder.
        /// </summary>
        public override void SetCommandEncoder()
        {
            // With no proxy there is nothing to configure, so the call returns without doing
            // anything. SetFrameAssembler has the same guard.
            if (_commProxy == null)
            {
                return;
            }

            // This is an is test, so a CommClientTcp or any class derived from it gets TCP
            // framing. Every other channel falls to RTU. SetFrameAssembler makes the same test, so
            // the encoder and the assembler picked for a channel match.
            if (_commProxy.CommChannel is CommClientTcp)
            {
                _commProxy.SetEncoder(new ModbusTCPIPEncoder());
            }
            else
            {
                _commProxy.SetEncoder(new ModbusRTUEncoder());
            }

            // The model is set after the encoder is chosen, so it reaches whichever encoder was
            // installed above. SetFrameAssembler passes the model through the Model initializer
            // instead.
            _commProxy.Encoder.SetModel(Settings.Model);
        }

        // Workflow is [encoder]->[CommunicationProxy]->[assembler]

        /// <summary>
        /// Sets the frame assembler.
        /// </summary>
        public override void SetFrameAssembler()
        {
            if (_commProxy == null)
            {
                return;
            }

            // Uses the same channel test as SetCommandEncoder. Changing one test without the other
            // would pair a TCP encoder with an RTU assembler, or the reverse.
            if (_commProxy.CommChannel is CommClientTcp)
            {
                _commProxy.SetAssembler(new ModbusTCPFrameAssembler { Model = Settings.Model });
            }
            else
            {
                _commProxy.SetAssembler(new ModbusRTUFrameAssembler { Model = Settings.Model });
            }
        }

        /// <summary>
        /// Connects this instance.
        /// </summary>
        /// <returns>whether the connection is ready.</returns>
        public override bool Connect()
        {
            // A connected proxy returns true before the Settings check runs, so a live connection
            // reports success even when Settings is null.
            if (_commProxy != null && _commProxy.IsConnected)
            {
                return true;
            }

            // Without settings the method throws instead of returning false. Callers such as
            // WriteDeviceParams can therefore get an InvalidParametersException rather than a
            // false result.
            if (Settings == null)
            {
                throw new InvalidParametersException("Device parameters is empty");
            }

            // Opening the channel is left to the base class.
            return base.Connect();
        }

        /// <summary>
        /// Disconnects this instance.
        /// </summary>
        /// <returns>The operation result.</returns>
        public override bool Disconnect()
        {
            // The proxy is disposed and dropped, so the next Connect goes through the base path
            // again. The method returns true whether or not a proxy existed. A second call only
            // skips the Dispose, because the field is already null.
            if (_commProxy != null)
            {
                _commProxy.Dispose();
            }

            _commProxy = null;
            return true;
        }

        /// <summary>
        /// Reads the meta of device.
        /// </summary>
        public override void ReadDeviceMeta()
        {
            // Base metadata is read first. Then register 514 is read as a 32-bit value and turned
            // into text by ConvertUtil.VersionToString. GetSystemInfo reads the same register as
            // VERSION_NUMBER.
            base.ReadDeviceMeta();
            UInt32 ver;
            this.Read(514, out ver);
            string s = ConvertUtil.VersionToString(ref ver);
            // The same version string goes to the device state's Firmware and to the Firmware
            // attribute, so the two always agree after this call.
            _deviceStates.Firmware = s;
            Meta.UpdateDescAttr("Firmware", s);

            // These fixed attributes are set after the base call, so for the same keys they are
            // the later updates. No register is read for them.
            Meta.UpdateDescAttr("Hardware", "Not supported");
            Meta.UpdateDescAttr("Manufacturer", "Peldenor Engineering");
            Meta.UpdateDescAttr("Family", "Controller");
            Meta.UpdateDescAttr("Model", "Platinum");
        }

        /// <summary>
        /// Gets the available pull table.
        /// </summary>
        /// <returns></returns>
        protected override List<RegisterDescripter> GetAvailablePullTable()
        {
            // A new list is built on every call, so changing the returned list does not affect
            // later calls. Register 528 is also CURRENT_INPUT_VALUE in GetInputValues, and 554 is
            // also PID_OUTPUT in GetCalculatedValues. No grouped getter reads 544 or 546.
            List<RegisterDescripter> cl = new List<RegisterDescripter>();

            // Each entry is marked as a float that is enabled, allows unit change and has an empty
            // unit string.
            cl.Add(new RegisterDescripter() { Register = 528, Unit = "", Name = "ProcessValue", Type = "System.Single", AllowUnitChange = true, ValueType = "float", Enabled = true });
            cl.Add(new RegisterDescripter() { Register = 544, Unit = "", Name = "SetPoint1", Type = "System.Single", AllowUnitChange = true, ValueType = "float", Enabled = true });
            cl.Add(new RegisterDescripter() { Register = 546, Unit = "", Name = "SetPoint2", Type = "System.Single", AllowUnitChange = true, ValueType = "float", Enabled = true });
            cl.Add(new RegisterDescripter() { Register = 554, Unit = "", Name = "ControlValue", Type = "System.Single", AllowUnitChange = true, ValueType = "float", Enabled = true });

            return cl;
        }

        /// <summary>
        /// Writes the device parameters.
        /// </summary>
        /// <typeparam name="T">The type of output value</typeparam>
        /// <param name="source">The source.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// The operation result.
        /// </returns>
        public override bool WriteDeviceParams<T>(string source, string channel, T value)
        {
            // If the proxy is not connected, Connect is tried first. If Connect returns false,
            // nothing is written and the method returns false; if Settings is null, Connect throws
            // instead.
            if (!Proxy.IsConnected && !Connect())
            {
                return false;
            }

            bool ret = false;

            // Only the two set-point names lead to a write. Any other source leaves ret false, but
            // the disconnect step below still runs. Both writes go through the base Write rather
            // than WriteValue, so the IsExtensionEnabled gate does not apply here. A zero result
            // counts as success.
            switch (source)
            {
                // SetPoint1 goes to 738 and SetPoint2 to 746, which GetSetPoints reads as
                // SETPOINT_1 and ABSOLUTE_SETPOINT_2. These are not the 544 and 546 entries of the
                // same names in the pull table.
                case "SetPoint1":
                    ret = this.Write<int, T>(738, value) == 0; break;
                case "SetPoint2":
                    ret = this.Write<int, T>(746, value) == 0; break;
            }

            // When the settings ask for a disconnect after each access, the link is dropped
            // whatever the write returned, so the next call starts by reconnecting.
            if (Settings.DisconnectAfterRead)
            {
                DisconnectWithoutStop();
            }

            return ret;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public override void Dispose()
        {
            // Disposing works the same as Disconnect: the proxy is disposed and the field cleared,
            // and the boolean result is discarded.
            Disconnect();
        }

        /// <summary>
        /// Sets the endpoint slave identifier.
        /// </summary>
        /// <param name="slaveID">The slave identifier.</param>
        public override void SetEndPointAddr(int slaveID)
        {
            // Writes straight into the proxy's channel parameters, so a proxy must exist. With no
            // proxy this throws a NullReferenceException instead of returning.
            _commProxy.CommChannel.CommParams.EndPointAddress = slaveID;
        }

        /// <summary>
        /// Reads one value of type T at register plus offset, passing 2 as the size argument and
        /// the offset again as the last argument. For example, ReadValue&lt;ushort&gt;(600, 2) asks
        /// the proxy for address 602 with offset 2. No connection check is made first.
        /// </summary>
        public T ReadValue<T>(int register, int offset = 0)
        {
            T val;

            // Every Read and Write helper here locks on this same instance, so single reads and
            // writes never overlap. A sequence of calls is still not atomic as a whole.
            lock (this)
            {
                _commProxy.Read<int, T>(register + offset, out val, 2, offset);
                return val;
            }
        }

        /// <summary>
        /// Generic write path. Returns false without touching the device unless IsExtensionEnabled
        /// is true. Then a zero result from the proxy's Write counts as success and any other
        /// result as failure.
        /// </summary>
        public bool WriteValue<T>(int register, T value)
        {
            lock (this)
            {
                if (!ValidCheck(register))
                {
                    return false;
                }
                if (_commProxy.Write<int, T>((int)register, value) == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads a 32-bit float at register plus offset, passing 4 as the size argument. Every
        /// float field in the grouped getters comes from here, which is why their addresses step by
        /// two, e.g. 528, 530 and 532 in GetInputValues.
        /// </summary>
        public virtual float ReadFloatValue(int register, int offset = 0)
        {
            float val;

            lock (this)
            {
                val = float.NaN;

                _commProxy.Read<int, float>(register + offset, out val, 4, offset);
                return val;
            }
        }

        /// <summary>
        /// Reads a ushort at register plus offset, passing 2 as the size argument. Neighbouring
        /// ushort fields sit one address apart, e.g. 560 to 564 in GetOutputValues.
        /// </summary>
        public virtual ushort ReadIntValue(int register, int offset = 0)
        {
            ushort val;

            lock (this)
            {
                val = 0;
                _commProxy.Read<int, ushort>(register + offset, out val, 2, offset);
                return val;
            }
        }
        /// <summary>
        /// Reads a uint with 4 as the size argument, the same as floats, so each uint also takes
        /// two addresses. GetSystemInfo's fields at 512, 514, 516 and 518 all come through here.
        /// </summary>
        public virtual uint ReadLongValue(int register, int offset = 0)
        {
            uint val;

            lock (this)
            {
                val = 0;

                _commProxy.Read<int, uint>(register + offset, out val, 4, offset);
                return val;
            }
        }

        /// <summary>
        /// Writes a float after the IsExtensionEnabled gate. A refusal by the gate and a non-zero
        /// proxy result both come back as false, so callers cannot tell a blocked write from a
        /// failed one.
        /// </summary>
        public virtual bool WriteFloatValue(int register, float value)
        {
            lock (this)
            {
                if (!ValidCheck(register))
                {
                    return false;
                }
                if (_commProxy.Write<int, float>((int)register, value) == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Writes one ushort under the same gate and lock as WriteFloatValue. Only a zero proxy
        /// result counts as success.
        /// </summary>
        public virtual bool WriteIntValue(int register, ushort value)
        {
            lock (this)
            {
                if (!ValidCheck(register))
                {
                    return false;
                }
                if (_commProxy.Write<int, ushort>((int)register, value) == 0)
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Writes a uint under the same gate and lock. It is used for the 32-bit integer fields
        /// such as DEVICE_ID, RAMP_TIME and the two password values.
        /// </summary>
        public virtual bool WriteLongValue(int register, uint value)
        {
            lock (this)
            {
                if (!ValidCheck(register))
                {
                    return false;
                }
                if (_commProxy.Write<int, uint>((int)register, value) == 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// A bool auto-property starts as false. Until a caller sets it to true, every WriteValue,
        /// WriteFloatValue, WriteIntValue and WriteLongValue call returns false, and with them
        /// every writing Set method and FactoryReset. WriteDeviceParams does not check it.
        /// </summary>
        public bool IsExtensionEnabled { get; set; }
        /// <summary>
        /// The channel type must match CommClientUsb exactly, so even a class derived from it is
        /// refused, and the error is a plain Exception. After the check the reset is a write of 1
        /// to register 577 through WriteIntValue. That write still needs IsExtensionEnabled, so
        /// with the gate off the method returns false without writing.
        /// </summary>
        public bool FactoryReset()
        {
            if (Proxy.CommChannel.GetType() != typeof(CommClientUsb))
            {
                throw new Exception("Factory reset is not allowed over connections other than USB.");
            }
            return WriteIntValue(577, 1);
        }

        /// <summary>
        /// Checks the settings' parameter type rather than the live channel, again by exact type
        /// match, and throws a plain Exception for anything other than UsbParams.
        /// </summary>
        public void ForceUSBModbusRTU()
        {
            if (Settings.CommParams.GetType() != typeof(UsbParams))
            {
                throw new Exception("Force USB modbus RTU not allowed over connections other than USB.");
            }

            // Opens a new SerialPort on the settings' DeviceAddress with the library's default
            // line settings, bypassing both the proxy and the instance lock. Open can fail if that
            // port is already open, for example through the proxy.
            var port = new SerialPort(Settings.CommParams.DeviceAddress);
            port.Open();
            // Each WriteLine sends the fixed text followed by the port's NewLine string, a line
            // feed by default. The two lines are sent in this order.
            port.WriteLine("*W320 10000");
            port.WriteLine(":0106060E0000E5");
            // The port is closed right after the second line, without reading any reply, so the
            // method cannot tell whether the device accepted the commands.
            port.Close();
        }

        /// <summary>
        /// The register argument is not used. The result depends only on IsExtensionEnabled, so
        /// every address is allowed or refused together.
        /// </summary>
        bool
        ValidCheck(int register)
        {
            if (IsExtensionEnabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each field is a separate locked read, so a value changed between two reads can mix old
        /// and new data in one result. The four 32-bit values sit two addresses apart from 512, and
        /// VERSION_NUMBER at 514 is the register ReadDeviceMeta turns into the firmware string.
        /// </summary>
        public CSystemInfo GetSystemInfo()
        {
            CSystemInfo output = new CSystemInfo();

            output.DEVICE_ID = ReadLongValue(512);
            output.VERSION_NUMBER = ReadLongValue(514);
            output.SYSTEM_STATUS = ReadLongValue(516);
            output.FEATURE_SET = ReadLongValue(518);
            return output;
        }

        /// <summary>
        /// The three floats take 528 to 533, then the ushort jumps to 542, skipping the addresses
        /// between. 528 is also the ProcessValue entry of the default pull table.
        /// </summary>
        public CInputValues GetInputValues()
        {
            CInputValues output = new CInputValues();

            output.CURRENT_INPUT_VALUE = ReadFloatValue(528);
            output.REMOTE_SENSOR_VALUE = ReadFloatValue(530);
            output.REMOTE_SETPOINT_VALUE = ReadFloatValue(532);
            output.INPUT_DIGITAL = ReadIntValue(542);
            return output;
        }

        /// <summary>
        /// Four floats from 548 to 555 are followed by three ushorts at 556, 557 and 558.
        /// ALARM_STATE is read as a ushort here and cast to ushort again when SetCCalculatedValues
        /// writes it.
        /// </summary>
        public CCalculatedValues GetCalculatedValues()
        {
            CCalculatedValues output = new CCalculatedValues();

            output.CONTROL_SETPOINT = ReadFloatValue(548);
            output.PEAK_VALUE = ReadFloatValue(550);
            output.VALLEY_VALUE = ReadFloatValue(552);
            output.PID_OUTPUT = ReadFloatValue(554);
            output.CURRENT_INPUT_VALID = ReadIntValue(556);
            output.ALARM_STATE = ReadIntValue(557);
            output.RAMP_SOAK_STATE = ReadIntValue(558);
            return output;
        }

        /// <summary>
        /// Five ushorts in a row from 560 to 564: one state per output, then the display alarm
        /// control.
        /// </summary>
        public COutputValues GetOutputValues()
        {
            COutputValues output = new COutputValues();

            output.OUTPUT_1_STATE = ReadIntValue(560);
            output.OUTPUT_2_STATE = ReadIntValue(561);
            output.OUTPUT_3_STATE = ReadIntValue(562);
            output.OUTPUT_4_STATE = ReadIntValue(563);
            output.DISPLAY_ALARM_CONTROL = ReadIntValue(564);
            return output;
        }

        /// <summary>
        /// Five ushorts from 576 to 580. 577 is also the register that FactoryReset writes 1 to.
        /// </summary>
        public CControlFunctions GetControlFunctions()
        {
            CControlFunctions output = new CControlFunctions();

            output.RUN_MODE = ReadIntValue(576);
            output.FACTORY_RESET = ReadIntValue(577);
            output.LATCH_RESET = ReadIntValue(578);
            output.PID_AUTOTUNE_START = ReadIntValue(579);
            output.PID_AUTOTUNE_DONE = ReadIntValue(580);
            return output;
        }

        /// <summary>
        /// Five ushorts in a row from 584 to 588.
        /// </summary>
        public CDisplay GetDisplay()
        {
            CDisplay output = new CDisplay();

            output.READING_DECIMAL_POSITION = ReadIntValue(584);
            output.DISPLAY_UNITS = ReadIntValue(585);
            output.DISPLAY_COLOR_NORMAL = ReadIntValue(586);
            output.DISPLAY_BRIGHTNESS = ReadIntValue(587);
            output.TIME_FORMAT = ReadIntValue(588);
            return output;
        }

        /// <summary>
        /// Two ushorts at 592 and 593 are followed by seven floats from 594 to 607, each two
        /// addresses after the one before.
        /// </summary>
        public CUserCal GetUserCal()
        {
            CUserCal output = new CUserCal();

            output.TCAL_TYPE = ReadIntValue(592);
            output.SET_ICE_POINT = ReadIntValue(593);
            output.SET_TCAL_1_POINT = ReadFloatValue(594);
            output.SET_TCAL_2_POINT_LOW = ReadFloatValue(596);
            output.SET_TCAL_2_POINT_HIGH = ReadFloatValue(598);
            output.TCAL_ICE_POINT_OFFSET = ReadFloatValue(600);
            output.TCAL_1_POINT_OFFSET = ReadFloatValue(602);
            output.TCAL_2_POINT_OFFSET = ReadFloatValue(604);
            output.TCAL_2_POINT_GAIN = ReadFloatValue(606);
            return output;
        }

        /// <summary>
        /// Ushorts from 608 to 617 are followed by floats and uints of two addresses each, then a
        /// final ushort at 628. CONTROL_SETPOINT at 624 and RAMP_SOAK_STATE at 628 are different
        /// registers from the fields of the same names at 548 and 558 in GetCalculatedValues.
        /// </summary>
        public CRampSoak GetRampSoak()
        {
            CRampSoak output = new CRampSoak();

            output.RAMP_SOAK_MODE = ReadIntValue(608);
            output.RAMP_SOAK_PROFILE_SELECT = ReadIntValue(609);
            output.CURRENT_PROFILE = ReadIntValue(610);
            output.CURRENT_SEGMENT = ReadIntValue(611);
            output.SEGMENTS_PER_PROFILE = ReadIntValue(612);
            output.SOAK_ACTION = ReadIntValue(613);
            output.SOAK_LINK = ReadIntValue(614);
            output.TRACKING_TYPE = ReadIntValue(615);
            output.RAMP_EVENT = ReadIntValue(616);
            output.SOAK_EVENT = ReadIntValue(617);
            output.SOAK_PROCESS_VALUE = ReadFloatValue(618);
            output.RAMP_TIME = ReadLongValue(620);
            output.SOAK_TIME = ReadLongValue(622);
            output.CONTROL_SETPOINT = ReadFloatValue(624);
            output.RAMP_SOAK_REMAINING_TIME = ReadLongValue(626);
            output.RAMP_SOAK_STATE = ReadIntValue(628);
            return output;
        }

        /// <summary>
        /// The float at 640 is a different register from CURRENT_INPUT_VALUE at 528 in
        /// GetInputValues. After the ushorts at 642 to 647, the read jumps to 655.
        /// </summary>
        public CInput GetInput()
        {
            CInput output = new CInput();

            output.CURRENT_INPUT_VALUE = ReadFloatValue(640);
            output.INPUT_SENSOR = ReadIntValue(642);
            output.TC_TYPE = ReadIntValue(643);
            output.RTD_WIRE = ReadIntValue(644);
            output.RTD_ACRV_OHM_TYPE = ReadIntValue(645);
            output.THERMISTOR_VALUE = ReadIntValue(646);
            output.PROCESS_RANGE = ReadIntValue(647);
            output.READING_FILTER_CONSTANT = ReadIntValue(655);
            return output;
        }

        /// <summary>
        /// Two ushorts at 672 and 673 come first. Then a uint at 674, five floats up to 687, a uint
        /// at 688 and a float at 690.
        /// </summary>
        public CPID GetPID()
        {
            CPID output = new CPID();

            output.PID_ADAPTIVE_CONTROL_ENABLE = ReadIntValue(672);
            output.PID_ACTION = ReadIntValue(673);
            output.PID_AUTOTUNE_TIMEOUT = ReadLongValue(674);
            output.PID_P_ = ReadFloatValue(676);
            output.PID_I_ = ReadFloatValue(678);
            output.PID_D_ = ReadFloatValue(680);
            output.PID_PERCENT_LOW = ReadFloatValue(682);
            output.PID_PERCENT_HIGH = ReadFloatValue(684);
            output.PID_MAX_RATE = ReadFloatValue(686);
            output.PID_STABILITY_TIMEOUT = ReadLongValue(688);
            output.PID_STABILITY_RATE = ReadFloatValue(690);
            return output;
        }

        /// <summary>
        /// Starts at 704 and jumps from 714 to 720. The uints at 722 and 726 hold PASSWORD_INIT and
        /// PASSWORD_PROGRAM, each read as a plain 32-bit number like any other field.
        /// </summary>
        public CSafety GetSafety()
        {
            CSafety output = new CSafety();

            output.SAFETY_DELAYED_POWER_ON_RUN = ReadIntValue(704);
            output.SAFETY_DELAYED_OPER_RUN = ReadIntValue(705);
            output.SAFETY_SETPOINT_LIMIT_LOW = ReadFloatValue(706);
            output.SAFETY_SETPOINT_LIMIT_HIGH = ReadFloatValue(708);
            output.LOOP_BREAK_ENABLE = ReadIntValue(710);
            output.LOOP_BREAK_TIME = ReadLongValue(712);
            output.OPEN_CIRCUIT_ENABLE = ReadIntValue(714);
            output.PASSWORD_INIT_ENABLE = ReadIntValue(720);
            output.PASSWORD_INIT = ReadLongValue(722);
            output.PASSWORD_PROGRAM_ENABLE = ReadIntValue(724);
            output.PASSWORD_PROGRAM = ReadLongValue(726);
            return output;
        }

        /// <summary>
        /// Each set point's mode ushort comes before its floats: 736 before 738, and 744 before 746
        /// and 748. WriteDeviceParams writes 738 and 746 for SetPoint1 and SetPoint2.
        /// </summary>
        public CSetPoints GetSetPoints()
        {
            CSetPoints output = new CSetPoints();

            output.SETPOINT_1_MODE = ReadIntValue(736);
            output.SETPOINT_1 = ReadFloatValue(738);
            output.SETPOINT_2_MODE = ReadIntValue(744);
            output.ABSOLUTE_SETPOINT_2 = ReadFloatValue(746);
            output.DEVIATION_SETPOINT_2 = ReadFloatValue(748);
            return output;
        }

        /// <summary>
        /// Returns a new, empty object without reading anything. The five DB_ variants below read
        /// their own register blocks.
        /// </summary>
        public CProcessRangeScaling GetProcessRangeScaling()
        {
            CProcessRangeScaling output = new CProcessRangeScaling();
            return output;
        }

        /// <summary>
        /// One ushort at 768, then eight floats from 770 to 785. The four DB_ variants below use
        /// the same layout, each starting 32 addresses later: 800, 832, 864 and 896.
        /// </summary>
        public CProcessRangeScaling_DB_4_20 GetProcessRangeScaling_DB_4_20()
        {
            CProcessRangeScaling_DB_4_20 output = new CProcessRangeScaling_DB_4_20();

            output.DB_4_20_MANUAL_LIVE = ReadIntValue(768);
            output.DB_4_20_MANUAL_READING_1 = ReadFloatValue(770);
            output.DB_4_20_MANUAL_INPUT_1 = ReadFloatValue(772);
            output.DB_4_20_MANUAL_READING_2 = ReadFloatValue(774);
            output.DB_4_20_MANUAL_INPUT_2 = ReadFloatValue(776);
            output.DB_4_20_LIVE_READING_1 = ReadFloatValue(778);
            output.DB_4_20_LIVE_INPUT_1 = ReadFloatValue(780);
            output.DB_4_20_LIVE_READING_2 = ReadFloatValue(782);
            output.DB_4_20_LIVE_INPUT_2 = ReadFloatValue(784);
            return output;
        }

        /// <summary>
        /// Same layout as the 4_20 block, based at 800: the ushort there, then floats from 802 to
        /// 816.
        /// </summary>
        public CProcessRangeScaling_DB_0_24 GetProcessRangeScaling_DB_0_24()
        {
            CProcessRangeScaling_DB_0_24 output = new CProcessRangeScaling_DB_0_24();

            output.DB_0_24_MANUAL_LIVE = ReadIntValue(800);
            output.DB_0_24_MANUAL_READING_1 = ReadFloatValue(802);
            output.DB_0_24_MANUAL_INPUT_1 = ReadFloatValue(804);
            output.DB_0_24_MANUAL_READING_2 = ReadFloatValue(806);
            output.DB_0_24_MANUAL_INPUT_2 = ReadFloatValue(808);
            output.DB_0_24_LIVE_READING_1 = ReadFloatValue(810);
            output.DB_0_24_LIVE_INPUT_1 = ReadFloatValue(812);
            output.DB_0_24_LIVE_READING_2 = ReadFloatValue(814);
            output.DB_0_24_LIVE_INPUT_2 = ReadFloatValue(816);
            return output;
        }

        /// <summary>
        /// Same layout based at 832: the ushort there, then floats from 834 to 848.
        /// </summary>
        public CProcessRangeScaling_DB_10 GetProcessRangeScaling_DB_10()
        {
            CProcessRangeScaling_DB_10 output = new CProcessRangeScaling_DB_10();

            output.DB_10_MANUAL_LIVE = ReadIntValue(832);
            output.DB_10_MANUAL_READING_1 = ReadFloatValue(834);
            output.DB_10_MANUAL_INPUT_1 = ReadFloatValue(836);
            output.DB_10_MANUAL_READING_2 = ReadFloatValue(838);
            output.DB_10_MANUAL_INPUT_2 = ReadFloatValue(840);
            output.DB_10_LIVE_READING_1 = ReadFloatValue(842);
            output.DB_10_LIVE_INPUT_1 = ReadFloatValue(844);
            output.DB_10_LIVE_READING_2 = ReadFloatValue(846);
            output.DB_10_LIVE_INPUT_2 = ReadFloatValue(848);
            return output;
        }

        /// <summary>
        /// Same layout based at 864: the ushort there, then floats from 866 to 880.
        /// </summary>
        public CProcessRangeScaling_DB_1 GetProcessRangeScaling_DB_1()
        {
            CProcessRangeScaling_DB_1 output = new CProcessRangeScaling_DB_1();

            output.DB_1_MANUAL_LIVE = ReadIntValue(864);
            output.DB_1_MANUAL_READING_1 = ReadFloatValue(866);
            output.DB_1_MANUAL_INPUT_1 = ReadFloatValue(868);
            output.DB_1_MANUAL_READING_2 = ReadFloatValue(870);
            output.DB_1_MANUAL_INPUT_2 = ReadFloatValue(872);
            output.DB_1_LIVE_READING_1 = ReadFloatValue(874);
            output.DB_1_LIVE_INPUT_1 = ReadFloatValue(876);
            output.DB_1_LIVE_READING_2 = ReadFloatValue(878);
            output.DB_1_LIVE_INPUT_2 = ReadFloatValue(880);
            return output;
        }

        /// <summary>
        /// Same layout based at 896: the ushort there, then floats from 898 to 912. This is the
        /// last of the five blocks.
        /// </summary>
        public CProcessRangeScaling_DB_POINT_1 GetProcessRangeScaling_DB_POINT_1()
        {
            CProcessRangeScaling_DB_POINT_1 output = new CProcessRangeScaling_DB_POINT_1();

            output.DB_POINT_1_MANUAL_LIVE = ReadIntValue(896);
            output.DB_POINT_1_MANUAL_READING_1 = ReadFloatValue(898);
            output.DB_POINT_1_MANUAL_INPUT_1 = ReadFloatValue(900);
            output.DB_POINT_1_MANUAL_READING_2 = ReadFloatValue(902);
            output.DB_POINT_1_MANUAL_INPUT_2 = ReadFloatValue(904);
            output.DB_POINT_1_LIVE_READING_1 = ReadFloatValue(906);
            output.DB_POINT_1_LIVE_INPUT_1 = ReadFloatValue(908);
            output.DB_POINT_1_LIVE_READING_2 = ReadFloatValue(910);
            output.DB_POINT_1_LIVE_INPUT_2 = ReadFloatValue(912);
            return output;
        }

        /// <summary>
        /// Two ushorts at 976 and 978 come first. Then sixteen floats from 984 to 1015, in four
        /// groups of setpoint minimum, input minimum, setpoint maximum and input maximum. 977 and
        /// 979 to 983 are not read.
        /// </summary>
        public CAuxiliaryInputScaling GetAuxiliaryInputScaling()
        {
            CAuxiliaryInputScaling output = new CAuxiliaryInputScaling();

            output.RSP_PROCESS_RANGE = ReadIntValue(976);
            output.RSP_ENABLE = ReadIntValue(978);
            output.RSP_4_20_SETPOINT_MIN = ReadFloatValue(984);
            output.RSP_4_20_INPUT_MIN = ReadFloatValue(986);
            output.RSP_4_20_SETPPOINT_MAX = ReadFloatValue(988);
            output.RSP_4_20_INPUT_MAX = ReadFloatValue(990);
            output.RSP_0_24_SETPOINT_MIN = ReadFloatValue(992);
            output.RSP_0_24_INPUT_MIN = ReadFloatValue(994);
            output.RSP_0_24_SETPOINT_MAX = ReadFloatValue(996);
            output.RSP_0_24_INPUT_MAX = ReadFloatValue(998);
            output.RSP_0_10_SETPOINT_MIN = ReadFloatValue(1000);
            output.RSP_0_10_INPUT_MIN = ReadFloatValue(1002);
            output.RSP_0_10_SETPOINT_MAX = ReadFloatValue(1004);
            output.RSP_0_10_INPUT_MAX = ReadFloatValue(1006);
            output.RSP_0_1_SETPOINT_MIN = ReadFloatValue(1008);
            output.RSP_0_1_INPUT_MIN = ReadFloatValue(1010);
            output.RSP_0_1_SETPOINT_MAX = ReadFloatValue(1012);
            output.RSP_0_1_INPUT_MAX = ReadFloatValue(1014);
            return output;
        }

        /// <summary>
        /// Returns a new, empty object without reading anything. Per-output settings come from the
        /// four numbered getters below.
        /// </summary>
        public COutputConfiguration GetOutputConfiguration()
        {
            COutputConfiguration output = new COutputConfiguration();
            return output;
        }

        /// <summary>
        /// The output blocks are 32 addresses apart, at 1024, 1056, 1088 and 1120. Each has four
        /// ushorts, two floats, a ushort at base plus 8 and four floats ending at base plus 17; for
        /// this block that ends at 1041.
        /// </summary>
        public COutputConfiguration_OUTPUT_1 GetOutputConfiguration_OUTPUT_1()
        {
            COutputConfiguration_OUTPUT_1 output = new COutputConfiguration_OUTPUT_1();

            output.OUTPUT_1_HW_TYPE = ReadIntValue(1024);
            output.OUTPUT_1_MODE = ReadIntValue(1025);
            output.OUTPUT_1_ON_OFF_ACTION = ReadIntValue(1026);
            output.OUTPUT_1_SETPOINT = ReadIntValue(1027);
            output.OUTPUT_1_PULSE_LENGTH = ReadFloatValue(1028);
            output.OUTPUT_1_ON_OFF_DEADBAND = ReadFloatValue(1030);
            output.OUTPUT_1_OUTPUT_RANGE = ReadIntValue(1032);
            output.OUTPUT_1_RETRAN_READING_1 = ReadFloatValue(1034);
            output.OUTPUT_1_RETRAN_OUTPUT_1 = ReadFloatValue(1036);
            output.OUTPUT_1_RETRAN_READING_2 = ReadFloatValue(1038);
            output.OUTPUT_1_RETRAN_OUTPUT_2 = ReadFloatValue(1040);
            return output;
        }

        /// <summary>
        /// Same layout as OUTPUT_1, based at 1056 and ending at 1073.
        /// </summary>
        public COutputConfiguration_OUTPUT_2 GetOutputConfiguration_OUTPUT_2()
        {
            COutputConfiguration_OUTPUT_2 output = new COutputConfiguration_OUTPUT_2();

            output.OUTPUT_2_HW_TYPE = ReadIntValue(1056);
            output.OUTPUT_2_MODE = ReadIntValue(1057);
            output.OUTPUT_2_ON_OFF_ACTION = ReadIntValue(1058);
            output.OUTPUT_2_SETPOINT = ReadIntValue(1059);
            output.OUTPUT_2_PULSE_LENGTH = ReadFloatValue(1060);
            output.OUTPUT_2_ON_OFF_DEADBAND = ReadFloatValue(1062);
            output.OUTPUT_2_OUTPUT_RANGE = ReadIntValue(1064);
            output.OUTPUT_2_RETRAN_READING_1 = ReadFloatValue(1066);
            output.OUTPUT_2_RETRAN_OUTPUT_1 = ReadFloatValue(1068);
            output.OUTPUT_2_RETRAN_READING_2 = ReadFloatValue(1070);
            output.OUTPUT_2_RETRAN_OUTPUT_2 = ReadFloatValue(1072);
            return output;
        }

        /// <summary>
        /// Same layout as OUTPUT_1, based at 1088 and ending at 1105.
        /// </summary>
        public COutputConfiguration_OUTPUT_3 GetOutputConfiguration_OUTPUT_3()
        {
            COutputConfiguration_OUTPUT_3 output = new COutputConfiguration_OUTPUT_3();

            output.OUTPUT_3_HW_TYPE = ReadIntValue(1088);
            output.OUTPUT_3_MODE = ReadIntValue(1089);
            output.OUTPUT_3_ON_OFF_ACTION = ReadIntValue(1090);
            output.OUTPUT_3_SETPOINT = ReadIntValue(1091);
            output.OUTPUT_3_PULSE_LENGTH = ReadFloatValue(1092);
            output.OUTPUT_3_ON_OFF_DEADBAND = ReadFloatValue(1094);
            output.OUTPUT_3_OUTPUT_RANGE = ReadIntValue(1096);
            output.OUTPUT_3_RETRAN_READING_1 = ReadFloatValue(1098);
            output.OUTPUT_3_RETRAN_OUTPUT_1 = ReadFloatValue(1100);
            output.OUTPUT_3_RETRAN_READING_2 = ReadFloatValue(1102);
            output.OUTPUT_3_RETRAN_OUTPUT_2 = ReadFloatValue(1104);
            return output;
        }

        /// <summary>
        /// Same layout as OUTPUT_1, based at 1120. Its last field, OUTPUT_4_RETRAN_OUTPUT_28, is
        /// read from 1136.
        /// </summary>
        public COutputConfiguration_OUTPUT_4 GetOutputConfiguration_OUTPUT_4()
        {
            COutputConfiguration_OUTPUT_4 output = new COutputConfiguration_OUTPUT_4();

            output.OUTPUT_4_HW_TYPE = ReadIntValue(1120);
            output.OUTPUT_4_MODE = ReadIntValue(1121);
            output.OUTPUT_4_ON_OFF_ACTION = ReadIntValue(1122);
            output.OUTPUT_4_SETPOINT = ReadIntValue(1123);
            output.OUTPUT_4_PULSE_LENGTH = ReadFloatValue(1124);
            output.OUTPUT_4_ON_OFF_DEADBAND = ReadFloatValue(1126);
            output.OUTPUT_4_OUTPUT_RANGE = ReadIntValue(1128);
            output.OUTPUT_4_RETRAN_READING_1 = ReadFloatValue(1130);
            output.OUTPUT_4_RETRAN_OUTPUT_1 = ReadFloatValue(1132);
            output.OUTPUT_4_RETRAN_READING_2 = ReadFloatValue(1134);
            output.OUTPUT_4_RETRAN_OUTPUT_28 = ReadFloatValue(1136);
            return output;
        }

        /// <summary>
        /// Returns a new, empty object without reading anything. Alarm settings come from the two
        /// numbered getters below.
        /// </summary>
        public CAlarmConfiguration GetAlarmConfiguration()
        {
            CAlarmConfiguration output = new CAlarmConfiguration();
            return output;
        }

        /// <summary>
        /// Eight ushorts from 1280 to 1287, then seven floats from 1288 to 1301. Alarm_2 uses the
        /// same layout 32 addresses higher. Each class has its own ALARM_STATE field, read from its
        /// block's base address.
        /// </summary>
        public CAlarmConfiguration_Alarm_1 GetAlarmConfiguration_Alarm_1()
        {
            CAlarmConfiguration_Alarm_1 output = new CAlarmConfiguration_Alarm_1();

            output.ALARM_STATE = ReadIntValue(1280);
            output.ALARM_1_TYPE = ReadIntValue(1281);
            output.ALARM_1_MODE = ReadIntValue(1282);
            output.ALARM_1_DISPLAY_COLOR = ReadIntValue(1283);
            output.ALARM_1_HIGH_HIGH_MODE = ReadIntValue(1284);
            output.ALARM_1_LATCH_TYPE = ReadIntValue(1285);
            output.ALARM_1_CONTACT_CLOSURE_TYPE = ReadIntValue(1286);
            output.ALARM_1_POWER_ON_STATE = ReadIntValue(1287);
            output.ABSOLUTE_ALARM_1_LOW = ReadFloatValue(1288);
            output.ABSOLUTE_ALARM_1_HIGH = ReadFloatValue(1290);
            output.DEVIATION_ALARM_1_LOW = ReadFloatValue(1292);
            output.DEVIATION_ALARM_1_HIGH = ReadFloatValue(1294);
            output.ALARM_1_HIGH_HIGH_OFFSET = ReadFloatValue(1296);
            output.ALARM_1_ON_DELAY = ReadFloatValue(1298);
            output.ALARM_1_OFF_DELAY = ReadFloatValue(1300);
            return output;
        }

        /// <summary>
        /// Same layout as Alarm_1 based at 1312, ending with the float at 1332.
        /// </summary>
        public CAlarmConfiguration_Alarm_2 GetAlarmConfiguration_Alarm_2()
        {
            CAlarmConfiguration_Alarm_2 output = new CAlarmConfiguration_Alarm_2();

            output.ALARM_STATE = ReadIntValue(1312);
            output.ALARM_2_TYPE = ReadIntValue(1313);
            output.ALARM_2_MODE = ReadIntValue(1314);
            output.ALARM_2_DISPLAY_COLOR = ReadIntValue(1315);
            output.ALARM_2_HIGH_HIGH_MODE = ReadIntValue(1316);
            output.ALARM_2_LATCH_TYPE = ReadIntValue(1317);
            output.ALARM_2_CONTACT_CLOSURE_TYPE = ReadIntValue(1318);
            output.ALARM_2_POWER_ON_STATE = ReadIntValue(1319);
            output.ABSOLUTE_ALARM_2_LOW = ReadFloatValue(1320);
            output.ABSOLUTE_ALARM_2_HIGH = ReadFloatValue(1322);
            output.DEVIATION_ALARM_2_LOW = ReadFloatValue(1324);
            output.DEVIATION_ALARM_2_HIGH = ReadFloatValue(1326);
            output.ALARM_2_HIGH_HIGH_OFFSET = ReadFloatValue(1328);
            output.ALARM_2_ON_DELAY = ReadFloatValue(1330);
            output.ALARM_2_OFF_DELAY = ReadFloatValue(1332);
            return output;
        }

        /// <summary>
        /// A single ushort read at 1472.
        /// </summary>
        public CExcitationVoltage GetExcitationVoltage()
        {
            CExcitationVoltage output = new CExcitationVoltage();

            output.EXCITATION_VOLTAGE = ReadIntValue(1472);
            return output;
        }

        /// <summary>
        /// Returns a new, empty object without reading anything.
        /// </summary>
        public CAnnunciator GetAnnunciator()
        {
            CAnnunciator output = new CAnnunciator();
            return output;
        }

        /// <summary>
        /// Two ushorts at 1504 and 1505. Annunciator 2 follows four addresses later.
        /// </summary>
        public CAnnunciator_Annunciator_1 GetAnnunciator_Annunciator_1()
        {
            CAnnunciator_Annunciator_1 output = new CAnnunciator_Annunciator_1();

            output.DB_ANNUNCIATOR_STATE = ReadIntValue(1504);
            output.DB_ANNUNCIATOR_1_MODE = ReadIntValue(1505);
            return output;
        }

        /// <summary>
        /// Same two-ushort layout at 1508 and 1509.
        /// </summary>
        public CAnnunciator_Annunciator_2 GetAnnunciator_Annunciator_2()
        {
            CAnnunciator_Annunciator_2 output = new CAnnunciator_Annunciator_2();

            output.DB_ANNUNCIATOR_STATE = ReadIntValue(1508);
            output.DB_ANNUNCIATOR_2_MODE = ReadIntValue(1509);
            return output;
        }

        /// <summary>
        /// Four ushorts from 1536 to 1539, a float at 1540, then ushorts from 1542 to 1551. In this
        /// block the separation character is at 1547 and the line feed at 1548.
        /// </summary>
        public CUSBControl GetUSBControl()
        {
            CUSBControl output = new CUSBControl();

            output.USB_PROTOCOL = ReadIntValue(1536);
            output.USB_RECOGNITION_CHARACTER = ReadIntValue(1537);
            output.USB_DATA_FLOW = ReadIntValue(1538);
            output.USB_ECHO_MODE = ReadIntValue(1539);
            output.USB_CONTINUOUS_DATA_PERIOD = ReadFloatValue(1540);
            output.USB_DATA_FORMAT_STATUS = ReadIntValue(1542);
            output.USB_DATA_FORMAT_READING = ReadIntValue(1543);
            output.USB_DATA_FORMAT_PEAK = ReadIntValue(1544);
            output.USB_DATA_FORMAT_VALLEY = ReadIntValue(1545);
            output.USB_DATA_FORMAT_UNIT = ReadIntValue(1546);
            output.USB_SEPARATION_CHAR = ReadIntValue(1547);
            output.USB_LINE_FEED = ReadIntValue(1548);
            output.USB_DEVICE_ADDRESS = ReadIntValue(1549);
            output.USB_MODBUS_MODE = ReadIntValue(1550);
            output.USB_MODBUS_EOL = ReadIntValue(1551);
            return output;
        }

        /// <summary>
        /// Same shape as the USB block 32 addresses higher, at 1568. The one difference is that the
        /// line feed at 1579 comes before the separation character at 1580, the reverse of the USB
        /// order.
        /// </summary>
        public CEthernetControl GetEthernetControl()
        {
            CEthernetControl output = new CEthernetControl();

            output.ETH_PROTOCOL = ReadIntValue(1568);
            output.ETH_RECOGNITION_CHARACTER = ReadIntValue(1569);
            output.ETH_DATA_FLOW = ReadIntValue(1570);
            output.ETH_ECHO_MODE = ReadIntValue(1571);
            output.ETH_CONTINUOUS_DATA_PERIO = ReadFloatValue(1572);
            output.ETH_DATA_FORMAT_STATUS = ReadIntValue(1574);
            output.ETH_DATA_FORMAT_READING = ReadIntValue(1575);
            output.ETH_DATA_FORMAT_PEAK = ReadIntValue(1576);
            output.ETH_DATA_FORMAT_VALLEY = ReadIntValue(1577);
            output.ETH_DATA_FORMAT_UNIT = ReadIntValue(1578);
            output.ETH_LINE_FEED = ReadIntValue(1579);
            output.ETH_SEPARATION_CHAR = ReadIntValue(1580);
            output.ETH_DEVICE_ADDRESS = ReadIntValue(1581);
            output.ETH_MODBUS_MODE = ReadIntValue(1582);
            output.ETH_MODBUS_EOF = ReadIntValue(1583);
            return output;
        }

        /// <summary>
        /// Same shape as the Ethernet block, based at 1600, with the line feed at 1611 and the
        /// separation character at 1612.
        /// </summary>
        public CSerialControl GetSerialControl()
        {
            CSerialControl output = new CSerialControl();

            output.SERIAL_PROTOCOL = ReadIntValue(1600);
            output.SERIAL_RECOGNITION_CHARAC = ReadIntValue(1601);
            output.SERIAL_DATA_FLOW = ReadIntValue(1602);
            output.SERIAL_ECHO_MODE = ReadIntValue(1603);
            output.SERIAL_CONTINUOUS_DATA_PE = ReadFloatValue(1604);
            output.SERIAL_DATA_FORMAT_STATUS = ReadIntValue(1606);
            output.SERIAL_DATA_FORMAT_READIN = ReadIntValue(1607);
            output.SERIAL_DATA_FORMAT_PEAK = ReadIntValue(1608);
            output.SERIAL_DATA_FORMAT_VALLEY = ReadIntValue(1609);
            output.SERIAL_DATA_FORMAT_UNIT = ReadIntValue(1610);
            output.SERIAL_LINE_FEED = ReadIntValue(1611);
            output.SERIAL_SEPARATION_CHAR = ReadIntValue(1612);
            output.SERIAL_DEVICE_ADDRESS = ReadIntValue(1613);
            output.SERIAL_MODBUS_MODE = ReadIntValue(1614);
            output.SERIAL_MODBUS_EOF = ReadIntValue(1615);
            return output;
        }

        /// <summary>
        /// Five ushorts from 1616 to 1620, directly after the serial control block.
        /// </summary>
        public CSerialCommunication GetSerialCommunication()
        {
            CSerialCommunication output = new CSerialCommunication();

            output.SERIAL_232_485 = ReadIntValue(1616);
            output.SERIAL_BAUD_RATE = ReadIntValue(1617);
            output.SERIAL_PARITY = ReadIntValue(1618);
            output.SERIAL_DATABITS = ReadIntValue(1619);
            output.SERIAL_STOPBITS = ReadIntValue(1620);
            return output;
        }

        /// <summary>
        /// Two ushorts at 1728 and 1729, then seven floats from 1730 to 1743.
        /// </summary>
        public CSimulatorInput GetSimulatorInput()
        {
            CSimulatorInput output = new CSimulatorInput();

            output.SIM_INPUT_MODE = ReadIntValue(1728);
            output.SIM_INPUT_RATE = ReadIntValue(1729);
            output.SIM_INPUT_ADJ = ReadFloatValue(1730);
            output.SIM_INPUT_MAX = ReadFloatValue(1732);
            output.SIM_INPUT_MIN = ReadFloatValue(1734);
            output.SIM_INPUT_C0 = ReadFloatValue(1736);
            output.SIM_INPUT_C1 = ReadFloatValue(1738);
            output.SIM_INPUT_C2 = ReadFloatValue(1740);
            output.SIM_INPUT_C3 = ReadFloatValue(1742);
            return output;
        }

        /// <summary>
        /// Same layout as GetSimulatorInput 16 addresses higher, from 1744 to 1759, for the
        /// auxiliary input.
        /// </summary>
        public CSimulatorAuxInput GetSimulatorAuxInput()
        {
            CSimulatorAuxInput output = new CSimulatorAuxInput();

            output.SIM_AUX_INPUT_MODE = ReadIntValue(1744);
            output.SIM_AUX_INPUT_RATE = ReadIntValue(1745);
            output.SIM_AUX_INPUT_ADJ = ReadFloatValue(1746);
            output.SIM_AUX_INPUT_MAX = ReadFloatValue(1748);
            output.SIM_AUX_INPUT_MIN = ReadFloatValue(1750);
            output.SIM_AUX_INPUT_C0 = ReadFloatValue(1752);
            output.SIM_AUX_INPUT_C1 = ReadFloatValue(1754);
            output.SIM_AUX_INPUT_C2 = ReadFloatValue(1756);
            output.SIM_AUX_INPUT_C3 = ReadFloatValue(1758);
            return output;
        }

        /// <summary>
        /// Writes each field to the register its getter reads, in the same order, and returns false
        /// at the first failed write; writes already made stay on the device. With
        /// IsExtensionEnabled false the first write is refused, so nothing is written. A null
        /// argument throws NullReferenceException before any write, because the first field is read
        /// to build the first call.
        /// </summary>
        public bool SetCSystemInfo(CSystemInfo val)
        {
            if (!WriteLongValue(512, val.DEVICE_ID))
            {
                return false;
            }
            if (!WriteLongValue(514, val.VERSION_NUMBER))
            {
                return false;
            }
            if (!WriteLongValue(516, val.SYSTEM_STATUS))
            {
                return false;
            }
            if (!WriteLongValue(518, val.FEATURE_SET))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same stop-at-first-failure pattern over 528, 530, 532 and 542. If the write to 532
        /// fails, the values at 528 and 530 are already written.
        /// </summary>
        public bool SetCInputValues(CInputValues val)
        {
            if (!WriteFloatValue(528, val.CURRENT_INPUT_VALUE))
            {
                return false;
            }
            if (!WriteFloatValue(530, val.REMOTE_SENSOR_VALUE))
            {
                return false;
            }
            if (!WriteFloatValue(532, val.REMOTE_SETPOINT_VALUE))
            {
                return false;
            }
            if (!WriteIntValue(542, val.INPUT_DIGITAL))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Floats go to 548 through 554 and ushorts to 556, 557 and 558, in that order.
        /// </summary>
        public bool SetCCalculatedValues(CCalculatedValues val)
        {
            if (!WriteFloatValue(548, val.CONTROL_SETPOINT))
            {
                return false;
            }
            if (!WriteFloatValue(550, val.PEAK_VALUE))
            {
                return false;
            }
            if (!WriteFloatValue(552, val.VALLEY_VALUE))
            {
                return false;
            }
            if (!WriteFloatValue(554, val.PID_OUTPUT))
            {
                return false;
            }
            if (!WriteIntValue(556, val.CURRENT_INPUT_VALID))
            {
                return false;
            }
            // ALARM_STATE is cast to ushort before the write. In the default unchecked context a
            // wider value keeps only its low 16 bits, so 65537 would be written as 1.
            if (!WriteIntValue(557, (ushort)val.ALARM_STATE))
            {
                return false;
            }
            if (!WriteIntValue(558, val.RAMP_SOAK_STATE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 560 to 564 in ascending order, stopping at the first failure.
        /// </summary>
        public bool SetCOutputValues(COutputValues val)
        {
            if (!WriteIntValue(560, val.OUTPUT_1_STATE))
            {
                return false;
            }
            if (!WriteIntValue(561, val.OUTPUT_2_STATE))
            {
                return false;
            }
            if (!WriteIntValue(562, val.OUTPUT_3_STATE))
            {
                return false;
            }
            if (!WriteIntValue(563, val.OUTPUT_4_STATE))
            {
                return false;
            }
            if (!WriteIntValue(564, val.DISPLAY_ALARM_CONTROL))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes val.FACTORY_RESET to 577 without the USB-only check that FactoryReset applies.
        /// Passing back an object read by GetControlFunctions writes back whatever 577 held.
        /// </summary>
        public bool SetCControlFunctions(CControlFunctions val)
        {
            if (!WriteIntValue(576, val.RUN_MODE))
            {
                return false;
            }
            if (!WriteIntValue(577, val.FACTORY_RESET))
            {
                return false;
            }
            if (!WriteIntValue(578, val.LATCH_RESET))
            {
                return false;
            }
            if (!WriteIntValue(579, val.PID_AUTOTUNE_START))
            {
                return false;
            }
            if (!WriteIntValue(580, val.PID_AUTOTUNE_DONE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 584 to 588 in order, stopping at the first failure.
        /// </summary>
        public bool SetCDisplay(CDisplay val)
        {
            if (!WriteIntValue(584, val.READING_DECIMAL_POSITION))
            {
                return false;
            }
            if (!WriteIntValue(585, val.DISPLAY_UNITS))
            {
                return false;
            }
            if (!WriteIntValue(586, val.DISPLAY_COLOR_NORMAL))
            {
                return false;
            }
            if (!WriteIntValue(587, val.DISPLAY_BRIGHTNESS))
            {
                return false;
            }
            if (!WriteIntValue(588, val.TIME_FORMAT))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two ushort writes come before seven float writes. If a write fails part-way, the earlier
        /// calibration values are already on the device.
        /// </summary>
        public bool SetCUserCal(CUserCal val)
        {
            if (!WriteIntValue(592, val.TCAL_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(593, val.SET_ICE_POINT))
            {
                return false;
            }
            if (!WriteFloatValue(594, val.SET_TCAL_1_POINT))
            {
                return false;
            }
            if (!WriteFloatValue(596, val.SET_TCAL_2_POINT_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(598, val.SET_TCAL_2_POINT_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(600, val.TCAL_ICE_POINT_OFFSET))
            {
                return false;
            }
            if (!WriteFloatValue(602, val.TCAL_1_POINT_OFFSET))
            {
                return false;
            }
            if (!WriteFloatValue(604, val.TCAL_2_POINT_OFFSET))
            {
                return false;
            }
            if (!WriteFloatValue(606, val.TCAL_2_POINT_GAIN))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sixteen writes in the same order as GetRampSoak. RAMP_TIME, SOAK_TIME and
        /// RAMP_SOAK_REMAINING_TIME go through WriteLongValue, so each takes two addresses.
        /// </summary>
        public bool SetCRampSoak(CRampSoak val)
        {
            if (!WriteIntValue(608, val.RAMP_SOAK_MODE))
            {
                return false;
            }
            if (!WriteIntValue(609, val.RAMP_SOAK_PROFILE_SELECT))
            {
                return false;
            }
            if (!WriteIntValue(610, val.CURRENT_PROFILE))
            {
                return false;
            }
            if (!WriteIntValue(611, val.CURRENT_SEGMENT))
            {
                return false;
            }
            if (!WriteIntValue(612, val.SEGMENTS_PER_PROFILE))
            {
                return false;
            }
            if (!WriteIntValue(613, val.SOAK_ACTION))
            {
                return false;
            }
            if (!WriteIntValue(614, val.SOAK_LINK))
            {
                return false;
            }
            if (!WriteIntValue(615, val.TRACKING_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(616, val.RAMP_EVENT))
            {
                return false;
            }
            if (!WriteIntValue(617, val.SOAK_EVENT))
            {
                return false;
            }
            if (!WriteFloatValue(618, val.SOAK_PROCESS_VALUE))
            {
                return false;
            }
            if (!WriteLongValue(620, val.RAMP_TIME))
            {
                return false;
            }
            if (!WriteLongValue(622, val.SOAK_TIME))
            {
                return false;
            }
            if (!WriteFloatValue(624, val.CONTROL_SETPOINT))
            {
                return false;
            }
            if (!WriteLongValue(626, val.RAMP_SOAK_REMAINING_TIME))
            {
                return false;
            }
            if (!WriteIntValue(628, val.RAMP_SOAK_STATE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes follow GetInput's order and jump from 647 to 655, just as the read does.
        /// </summary>
        public bool SetCInput(CInput val)
        {
            if (!WriteFloatValue(640, val.CURRENT_INPUT_VALUE))
            {
                return false;
            }
            if (!WriteIntValue(642, val.INPUT_SENSOR))
            {
                return false;
            }
            if (!WriteIntValue(643, val.TC_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(644, val.RTD_WIRE))
            {
                return false;
            }
            if (!WriteIntValue(645, val.RTD_ACRV_OHM_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(646, val.THERMISTOR_VALUE))
            {
                return false;
            }
            if (!WriteIntValue(647, val.PROCESS_RANGE))
            {
                return false;
            }
            if (!WriteIntValue(655, val.READING_FILTER_CONSTANT))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows GetPID's layout, using WriteLongValue for the two timeout fields at 674 and 688.
        /// </summary>
        public bool SetCPID(CPID val)
        {
            if (!WriteIntValue(672, val.PID_ADAPTIVE_CONTROL_ENABLE))
            {
                return false;
            }
            if (!WriteIntValue(673, val.PID_ACTION))
            {
                return false;
            }
            if (!WriteLongValue(674, val.PID_AUTOTUNE_TIMEOUT))
            {
                return false;
            }
            if (!WriteFloatValue(676, val.PID_P_))
            {
                return false;
            }
            if (!WriteFloatValue(678, val.PID_I_))
            {
                return false;
            }
            if (!WriteFloatValue(680, val.PID_D_))
            {
                return false;
            }
            if (!WriteFloatValue(682, val.PID_PERCENT_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(684, val.PID_PERCENT_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(686, val.PID_MAX_RATE))
            {
                return false;
            }
            if (!WriteLongValue(688, val.PID_STABILITY_TIMEOUT))
            {
                return false;
            }
            if (!WriteFloatValue(690, val.PID_STABILITY_RATE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The password values at 722 and 726 are written as plain uints in the same pass as the
        /// limits and enable flags, so a failure part-way can leave some of them updated.
        /// </summary>
        public bool SetCSafety(CSafety val)
        {
            if (!WriteIntValue(704, val.SAFETY_DELAYED_POWER_ON_RUN))
            {
                return false;
            }
            if (!WriteIntValue(705, val.SAFETY_DELAYED_OPER_RUN))
            {
                return false;
            }
            if (!WriteFloatValue(706, val.SAFETY_SETPOINT_LIMIT_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(708, val.SAFETY_SETPOINT_LIMIT_HIGH))
            {
                return false;
            }
            if (!WriteIntValue(710, val.LOOP_BREAK_ENABLE))
            {
                return false;
            }
            if (!WriteLongValue(712, val.LOOP_BREAK_TIME))
            {
                return false;
            }
            if (!WriteIntValue(714, val.OPEN_CIRCUIT_ENABLE))
            {
                return false;
            }
            if (!WriteIntValue(720, val.PASSWORD_INIT_ENABLE))
            {
                return false;
            }
            if (!WriteLongValue(722, val.PASSWORD_INIT))
            {
                return false;
            }
            if (!WriteIntValue(724, val.PASSWORD_PROGRAM_ENABLE))
            {
                return false;
            }
            if (!WriteLongValue(726, val.PASSWORD_PROGRAM))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes each mode before its values: 736 before 738, and 744 before 746 and 748.
        /// </summary>
        public bool SetCSetPoints(CSetPoints val)
        {
            if (!WriteIntValue(736, val.SETPOINT_1_MODE))
            {
                return false;
            }
            if (!WriteFloatValue(738, val.SETPOINT_1))
            {
                return false;
            }
            if (!WriteIntValue(744, val.SETPOINT_2_MODE))
            {
                return false;
            }
            if (!WriteFloatValue(746, val.ABSOLUTE_SETPOINT_2))
            {
                return false;
            }
            if (!WriteFloatValue(748, val.DEVIATION_SETPOINT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes nothing and returns true, matching the empty GetProcessRangeScaling.
        /// </summary>
        public bool SetCProcessRangeScaling(CProcessRangeScaling val)
        {
            return true;
        }

        /// <summary>
        /// Nine writes: a ushort at 768, then floats from 770 to 784. The four methods below repeat
        /// this shape at bases 800, 832, 864 and 896.
        /// </summary>
        public bool SetCProcessRangeScaling_DB_4_20(CProcessRangeScaling_DB_4_20 val)
        {
            if (!WriteIntValue(768, val.DB_4_20_MANUAL_LIVE))
            {
                return false;
            }
            if (!WriteFloatValue(770, val.DB_4_20_MANUAL_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(772, val.DB_4_20_MANUAL_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(774, val.DB_4_20_MANUAL_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(776, val.DB_4_20_MANUAL_INPUT_2))
            {
                return false;
            }
            if (!WriteFloatValue(778, val.DB_4_20_LIVE_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(780, val.DB_4_20_LIVE_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(782, val.DB_4_20_LIVE_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(784, val.DB_4_20_LIVE_INPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same nine-write shape based at 800, floats from 802 to 816.
        /// </summary>
        public bool SetCProcessRangeScaling_DB_0_24(CProcessRangeScaling_DB_0_24 val)
        {
            if (!WriteIntValue(800, val.DB_0_24_MANUAL_LIVE))
            {
                return false;
            }
            if (!WriteFloatValue(802, val.DB_0_24_MANUAL_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(804, val.DB_0_24_MANUAL_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(806, val.DB_0_24_MANUAL_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(808, val.DB_0_24_MANUAL_INPUT_2))
            {
                return false;
            }
            if (!WriteFloatValue(810, val.DB_0_24_LIVE_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(812, val.DB_0_24_LIVE_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(814, val.DB_0_24_LIVE_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(816, val.DB_0_24_LIVE_INPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same nine-write shape based at 832, floats from 834 to 848.
        /// </summary>
        public bool SetCProcessRangeScaling_DB_10(CProcessRangeScaling_DB_10 val)
        {
            if (!WriteIntValue(832, val.DB_10_MANUAL_LIVE))
            {
                return false;
            }
            if (!WriteFloatValue(834, val.DB_10_MANUAL_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(836, val.DB_10_MANUAL_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(838, val.DB_10_MANUAL_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(840, val.DB_10_MANUAL_INPUT_2))
            {
                return false;
            }
            if (!WriteFloatValue(842, val.DB_10_LIVE_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(844, val.DB_10_LIVE_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(846, val.DB_10_LIVE_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(848, val.DB_10_LIVE_INPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same nine-write shape based at 864, floats from 866 to 880.
        /// </summary>
        public bool SetCProcessRangeScaling_DB_1(CProcessRangeScaling_DB_1 val)
        {
            if (!WriteIntValue(864, val.DB_1_MANUAL_LIVE))
            {
                return false;
            }
            if (!WriteFloatValue(866, val.DB_1_MANUAL_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(868, val.DB_1_MANUAL_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(870, val.DB_1_MANUAL_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(872, val.DB_1_MANUAL_INPUT_2))
            {
                return false;
            }
            if (!WriteFloatValue(874, val.DB_1_LIVE_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(876, val.DB_1_LIVE_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(878, val.DB_1_LIVE_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(880, val.DB_1_LIVE_INPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same nine-write shape based at 896, floats from 898 to 912.
        /// </summary>
        public bool SetCProcessRangeScaling_DB_POINT_1(CProcessRangeScaling_DB_POINT_1 val)
        {
            if (!WriteIntValue(896, val.DB_POINT_1_MANUAL_LIVE))
            {
                return false;
            }
            if (!WriteFloatValue(898, val.DB_POINT_1_MANUAL_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(900, val.DB_POINT_1_MANUAL_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(902, val.DB_POINT_1_MANUAL_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(904, val.DB_POINT_1_MANUAL_INPUT_2))
            {
                return false;
            }
            if (!WriteFloatValue(906, val.DB_POINT_1_LIVE_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(908, val.DB_POINT_1_LIVE_INPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(910, val.DB_POINT_1_LIVE_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(912, val.DB_POINT_1_LIVE_INPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two ushort writes at 976 and 978, then sixteen float writes from 984 to 1014, each two
        /// addresses apart.
        /// </summary>
        public bool SetCAuxiliaryInputScaling(CAuxiliaryInputScaling val)
        {
            if (!WriteIntValue(976, val.RSP_PROCESS_RANGE))
            {
                return false;
            }
            if (!WriteIntValue(978, val.RSP_ENABLE))
            {
                return false;
            }
            if (!WriteFloatValue(984, val.RSP_4_20_SETPOINT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(986, val.RSP_4_20_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(988, val.RSP_4_20_SETPPOINT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(990, val.RSP_4_20_INPUT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(992, val.RSP_0_24_SETPOINT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(994, val.RSP_0_24_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(996, val.RSP_0_24_SETPOINT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(998, val.RSP_0_24_INPUT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1000, val.RSP_0_10_SETPOINT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1002, val.RSP_0_10_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1004, val.RSP_0_10_SETPOINT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1006, val.RSP_0_10_INPUT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1008, val.RSP_0_1_SETPOINT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1010, val.RSP_0_1_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1012, val.RSP_0_1_SETPOINT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1014, val.RSP_0_1_INPUT_MAX))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes nothing and returns true, matching the empty GetOutputConfiguration.
        /// </summary>
        public bool SetCOutputConfiguration(COutputConfiguration val)
        {
            return true;
        }

        /// <summary>
        /// Eleven writes following the OUTPUT_1 getter's layout at base 1024, ending with the float
        /// at 1040.
        /// </summary>
        public bool SetCOutputConfiguration_OUTPUT_1(COutputConfiguration_OUTPUT_1 val)
        {
            if (!WriteIntValue(1024, val.OUTPUT_1_HW_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1025, val.OUTPUT_1_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1026, val.OUTPUT_1_ON_OFF_ACTION))
            {
                return false;
            }
            if (!WriteIntValue(1027, val.OUTPUT_1_SETPOINT))
            {
                return false;
            }
            if (!WriteFloatValue(1028, val.OUTPUT_1_PULSE_LENGTH))
            {
                return false;
            }
            if (!WriteFloatValue(1030, val.OUTPUT_1_ON_OFF_DEADBAND))
            {
                return false;
            }
            if (!WriteIntValue(1032, val.OUTPUT_1_OUTPUT_RANGE))
            {
                return false;
            }
            if (!WriteFloatValue(1034, val.OUTPUT_1_RETRAN_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(1036, val.OUTPUT_1_RETRAN_OUTPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(1038, val.OUTPUT_1_RETRAN_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(1040, val.OUTPUT_1_RETRAN_OUTPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Eleven writes with the same layout at base 1056, ending with the float at 1072.
        /// </summary>
        public bool SetCOutputConfiguration_OUTPUT_2(COutputConfiguration_OUTPUT_2 val)
        {
            if (!WriteIntValue(1056, val.OUTPUT_2_HW_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1057, val.OUTPUT_2_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1058, val.OUTPUT_2_ON_OFF_ACTION))
            {
                return false;
            }
            if (!WriteIntValue(1059, val.OUTPUT_2_SETPOINT))
            {
                return false;
            }
            if (!WriteFloatValue(1060, val.OUTPUT_2_PULSE_LENGTH))
            {
                return false;
            }
            if (!WriteFloatValue(1062, val.OUTPUT_2_ON_OFF_DEADBAND))
            {
                return false;
            }
            if (!WriteIntValue(1064, val.OUTPUT_2_OUTPUT_RANGE))
            {
                return false;
            }
            if (!WriteFloatValue(1066, val.OUTPUT_2_RETRAN_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(1068, val.OUTPUT_2_RETRAN_OUTPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(1070, val.OUTPUT_2_RETRAN_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(1072, val.OUTPUT_2_RETRAN_OUTPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Eleven writes with the same layout at base 1088, ending with the float at 1104.
        /// </summary>
        public bool SetCOutputConfiguration_OUTPUT_3(COutputConfiguration_OUTPUT_3 val)
        {
            if (!WriteIntValue(1088, val.OUTPUT_3_HW_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1089, val.OUTPUT_3_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1090, val.OUTPUT_3_ON_OFF_ACTION))
            {
                return false;
            }
            if (!WriteIntValue(1091, val.OUTPUT_3_SETPOINT))
            {
                return false;
            }
            if (!WriteFloatValue(1092, val.OUTPUT_3_PULSE_LENGTH))
            {
                return false;
            }
            if (!WriteFloatValue(1094, val.OUTPUT_3_ON_OFF_DEADBAND))
            {
                return false;
            }
            if (!WriteIntValue(1096, val.OUTPUT_3_OUTPUT_RANGE))
            {
                return false;
            }
            if (!WriteFloatValue(1098, val.OUTPUT_3_RETRAN_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(1100, val.OUTPUT_3_RETRAN_OUTPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(1102, val.OUTPUT_3_RETRAN_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(1104, val.OUTPUT_3_RETRAN_OUTPUT_2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Eleven writes with the same layout at base 1120, ending with OUTPUT_4_RETRAN_OUTPUT_28
        /// at 1136.
        /// </summary>
        public bool SetCOutputConfiguration_OUTPUT_4(COutputConfiguration_OUTPUT_4 val)
        {
            if (!WriteIntValue(1120, val.OUTPUT_4_HW_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1121, val.OUTPUT_4_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1122, val.OUTPUT_4_ON_OFF_ACTION))
            {
                return false;
            }
            if (!WriteIntValue(1123, val.OUTPUT_4_SETPOINT))
            {
                return false;
            }
            if (!WriteFloatValue(1124, val.OUTPUT_4_PULSE_LENGTH))
            {
                return false;
            }
            if (!WriteFloatValue(1126, val.OUTPUT_4_ON_OFF_DEADBAND))
            {
                return false;
            }
            if (!WriteIntValue(1128, val.OUTPUT_4_OUTPUT_RANGE))
            {
                return false;
            }
            if (!WriteFloatValue(1130, val.OUTPUT_4_RETRAN_READING_1))
            {
                return false;
            }
            if (!WriteFloatValue(1132, val.OUTPUT_4_RETRAN_OUTPUT_1))
            {
                return false;
            }
            if (!WriteFloatValue(1134, val.OUTPUT_4_RETRAN_READING_2))
            {
                return false;
            }
            if (!WriteFloatValue(1136, val.OUTPUT_4_RETRAN_OUTPUT_28))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes nothing and returns true, matching the empty GetAlarmConfiguration.
        /// </summary>
        public bool SetCAlarmConfiguration(CAlarmConfiguration val)
        {
            return true;
        }

        /// <summary>
        /// Fifteen writes starting with ALARM_STATE at 1280: eight ushorts, then seven floats up to
        /// 1300.
        /// </summary>
        public bool SetCAlarmConfiguration_Alarm_1(CAlarmConfiguration_Alarm_1 val)
        {
            if (!WriteIntValue(1280, val.ALARM_STATE))
            {
                return false;
            }
            if (!WriteIntValue(1281, val.ALARM_1_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1282, val.ALARM_1_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1283, val.ALARM_1_DISPLAY_COLOR))
            {
                return false;
            }
            if (!WriteIntValue(1284, val.ALARM_1_HIGH_HIGH_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1285, val.ALARM_1_LATCH_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1286, val.ALARM_1_CONTACT_CLOSURE_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1287, val.ALARM_1_POWER_ON_STATE))
            {
                return false;
            }
            if (!WriteFloatValue(1288, val.ABSOLUTE_ALARM_1_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(1290, val.ABSOLUTE_ALARM_1_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(1292, val.DEVIATION_ALARM_1_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(1294, val.DEVIATION_ALARM_1_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(1296, val.ALARM_1_HIGH_HIGH_OFFSET))
            {
                return false;
            }
            if (!WriteFloatValue(1298, val.ALARM_1_ON_DELAY))
            {
                return false;
            }
            if (!WriteFloatValue(1300, val.ALARM_1_OFF_DELAY))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The same fifteen writes as Alarm_1, based at 1312 and ending at 1332.
        /// </summary>
        public bool SetCAlarmConfiguration_Alarm_2(CAlarmConfiguration_Alarm_2 val)
        {
            if (!WriteIntValue(1312, val.ALARM_STATE))
            {
                return false;
            }
            if (!WriteIntValue(1313, val.ALARM_2_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1314, val.ALARM_2_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1315, val.ALARM_2_DISPLAY_COLOR))
            {
                return false;
            }
            if (!WriteIntValue(1316, val.ALARM_2_HIGH_HIGH_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1317, val.ALARM_2_LATCH_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1318, val.ALARM_2_CONTACT_CLOSURE_TYPE))
            {
                return false;
            }
            if (!WriteIntValue(1319, val.ALARM_2_POWER_ON_STATE))
            {
                return false;
            }
            if (!WriteFloatValue(1320, val.ABSOLUTE_ALARM_2_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(1322, val.ABSOLUTE_ALARM_2_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(1324, val.DEVIATION_ALARM_2_LOW))
            {
                return false;
            }
            if (!WriteFloatValue(1326, val.DEVIATION_ALARM_2_HIGH))
            {
                return false;
            }
            if (!WriteFloatValue(1328, val.ALARM_2_HIGH_HIGH_OFFSET))
            {
                return false;
            }
            if (!WriteFloatValue(1330, val.ALARM_2_ON_DELAY))
            {
                return false;
            }
            if (!WriteFloatValue(1332, val.ALARM_2_OFF_DELAY))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A single ushort write at 1472; its result is the method's result.
        /// </summary>
        public bool SetCExcitationVoltage(CExcitationVoltage val)
        {
            if (!WriteIntValue(1472, val.EXCITATION_VOLTAGE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes nothing and returns true, matching the empty GetAnnunciator.
        /// </summary>
        public bool SetCAnnunciator(CAnnunciator val)
        {
            return true;
        }

        /// <summary>
        /// Writes 1504, then 1505, stopping if the first write fails.
        /// </summary>
        public bool SetCAnnunciator_Annunciator_1(CAnnunciator_Annunciator_1 val)
        {
            if (!WriteIntValue(1504, val.DB_ANNUNCIATOR_STATE))
            {
                return false;
            }
            if (!WriteIntValue(1505, val.DB_ANNUNCIATOR_1_MODE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 1508, then 1509, stopping if the first write fails.
        /// </summary>
        public bool SetCAnnunciator_Annunciator_2(CAnnunciator_Annunciator_2 val)
        {
            if (!WriteIntValue(1508, val.DB_ANNUNCIATOR_STATE))
            {
                return false;
            }
            if (!WriteIntValue(1509, val.DB_ANNUNCIATOR_2_MODE))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fifteen writes in GetUSBControl's order. The float at 1540 is the only two-address
        /// value.
        /// </summary>
        public bool SetCUSBControl(CUSBControl val)
        {
            if (!WriteIntValue(1536, val.USB_PROTOCOL))
            {
                return false;
            }
            if (!WriteIntValue(1537, val.USB_RECOGNITION_CHARACTER))
            {
                return false;
            }
            if (!WriteIntValue(1538, val.USB_DATA_FLOW))
            {
                return false;
            }
            if (!WriteIntValue(1539, val.USB_ECHO_MODE))
            {
                return false;
            }
            if (!WriteFloatValue(1540, val.USB_CONTINUOUS_DATA_PERIOD))
            {
                return false;
            }
            if (!WriteIntValue(1542, val.USB_DATA_FORMAT_STATUS))
            {
                return false;
            }
            if (!WriteIntValue(1543, val.USB_DATA_FORMAT_READING))
            {
                return false;
            }
            if (!WriteIntValue(1544, val.USB_DATA_FORMAT_PEAK))
            {
                return false;
            }
            if (!WriteIntValue(1545, val.USB_DATA_FORMAT_VALLEY))
            {
                return false;
            }
            if (!WriteIntValue(1546, val.USB_DATA_FORMAT_UNIT))
            {
                return false;
            }
            if (!WriteIntValue(1547, val.USB_SEPARATION_CHAR))
            {
                return false;
            }
            if (!WriteIntValue(1548, val.USB_LINE_FEED))
            {
                return false;
            }
            if (!WriteIntValue(1549, val.USB_DEVICE_ADDRESS))
            {
                return false;
            }
            if (!WriteIntValue(1550, val.USB_MODBUS_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1551, val.USB_MODBUS_EOL))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the Ethernet order, writing the line feed at 1579 before the separation
        /// character at 1580.
        /// </summary>
        public bool SetCEthernetControl(CEthernetControl val)
        {
            if (!WriteIntValue(1568, val.ETH_PROTOCOL))
            {
                return false;
            }
            if (!WriteIntValue(1569, val.ETH_RECOGNITION_CHARACTER))
            {
                return false;
            }
            if (!WriteIntValue(1570, val.ETH_DATA_FLOW))
            {
                return false;
            }
            if (!WriteIntValue(1571, val.ETH_ECHO_MODE))
            {
                return false;
            }
            if (!WriteFloatValue(1572, val.ETH_CONTINUOUS_DATA_PERIO))
            {
                return false;
            }
            if (!WriteIntValue(1574, val.ETH_DATA_FORMAT_STATUS))
            {
                return false;
            }
            if (!WriteIntValue(1575, val.ETH_DATA_FORMAT_READING))
            {
                return false;
            }
            if (!WriteIntValue(1576, val.ETH_DATA_FORMAT_PEAK))
            {
                return false;
            }
            if (!WriteIntValue(1577, val.ETH_DATA_FORMAT_VALLEY))
            {
                return false;
            }
            if (!WriteIntValue(1578, val.ETH_DATA_FORMAT_UNIT))
            {
                return false;
            }
            if (!WriteIntValue(1579, val.ETH_LINE_FEED))
            {
                return false;
            }
            if (!WriteIntValue(1580, val.ETH_SEPARATION_CHAR))
            {
                return false;
            }
            if (!WriteIntValue(1581, val.ETH_DEVICE_ADDRESS))
            {
                return false;
            }
            if (!WriteIntValue(1582, val.ETH_MODBUS_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1583, val.ETH_MODBUS_EOF))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows GetSerialControl's order from 1600 to 1615, with the float at 1604.
        /// </summary>
        public bool SetCSerialControl(CSerialControl val)
        {
            if (!WriteIntValue(1600, val.SERIAL_PROTOCOL))
            {
                return false;
            }
            if (!WriteIntValue(1601, val.SERIAL_RECOGNITION_CHARAC))
            {
                return false;
            }
            if (!WriteIntValue(1602, val.SERIAL_DATA_FLOW))
            {
                return false;
            }
            if (!WriteIntValue(1603, val.SERIAL_ECHO_MODE))
            {
                return false;
            }
            if (!WriteFloatValue(1604, val.SERIAL_CONTINUOUS_DATA_PE))
            {
                return false;
            }
            if (!WriteIntValue(1606, val.SERIAL_DATA_FORMAT_STATUS))
            {
                return false;
            }
            if (!WriteIntValue(1607, val.SERIAL_DATA_FORMAT_READIN))
            {
                return false;
            }
            if (!WriteIntValue(1608, val.SERIAL_DATA_FORMAT_PEAK))
            {
                return false;
            }
            if (!WriteIntValue(1609, val.SERIAL_DATA_FORMAT_VALLEY))
            {
                return false;
            }
            if (!WriteIntValue(1610, val.SERIAL_DATA_FORMAT_UNIT))
            {
                return false;
            }
            if (!WriteIntValue(1611, val.SERIAL_LINE_FEED))
            {
                return false;
            }
            if (!WriteIntValue(1612, val.SERIAL_SEPARATION_CHAR))
            {
                return false;
            }
            if (!WriteIntValue(1613, val.SERIAL_DEVICE_ADDRESS))
            {
                return false;
            }
            if (!WriteIntValue(1614, val.SERIAL_MODBUS_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1615, val.SERIAL_MODBUS_EOF))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes the five line settings from 1616 to 1620 in order. A failure part-way leaves some
        /// settings written and others not.
        /// </summary>
        public bool SetCSerialCommunication(CSerialCommunication val)
        {
            if (!WriteIntValue(1616, val.SERIAL_232_485))
            {
                return false;
            }
            if (!WriteIntValue(1617, val.SERIAL_BAUD_RATE))
            {
                return false;
            }
            if (!WriteIntValue(1618, val.SERIAL_PARITY))
            {
                return false;
            }
            if (!WriteIntValue(1619, val.SERIAL_DATABITS))
            {
                return false;
            }
            if (!WriteIntValue(1620, val.SERIAL_STOPBITS))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Two ushort writes at 1728 and 1729, then seven float writes from 1730 to 1742.
        /// </summary>
        public bool SetCSimulatorInput(CSimulatorInput val)
        {
            if (!WriteIntValue(1728, val.SIM_INPUT_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1729, val.SIM_INPUT_RATE))
            {
                return false;
            }
            if (!WriteFloatValue(1730, val.SIM_INPUT_ADJ))
            {
                return false;
            }
            if (!WriteFloatValue(1732, val.SIM_INPUT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1734, val.SIM_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1736, val.SIM_INPUT_C0))
            {
                return false;
            }
            if (!WriteFloatValue(1738, val.SIM_INPUT_C1))
            {
                return false;
            }
            if (!WriteFloatValue(1740, val.SIM_INPUT_C2))
            {
                return false;
            }
            if (!WriteFloatValue(1742, val.SIM_INPUT_C3))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same layout as SetCSimulatorInput 16 addresses higher, from 1744 to 1758.
        /// </summary>
        public bool SetCSimulatorAuxInput(CSimulatorAuxInput val)
        {
            if (!WriteIntValue(1744, val.SIM_AUX_INPUT_MODE))
            {
                return false;
            }
            if (!WriteIntValue(1745, val.SIM_AUX_INPUT_RATE))
            {
                return false;
            }
            if (!WriteFloatValue(1746, val.SIM_AUX_INPUT_ADJ))
            {
                return false;
            }
            if (!WriteFloatValue(1748, val.SIM_AUX_INPUT_MAX))
            {
                return false;
            }
            if (!WriteFloatValue(1750, val.SIM_AUX_INPUT_MIN))
            {
                return false;
            }
            if (!WriteFloatValue(1752, val.SIM_AUX_INPUT_C0))
            {
                return false;
            }
            if (!WriteFloatValue(1754, val.SIM_AUX_INPUT_C1))
            {
                return false;
            }
            if (!WriteFloatValue(1756, val.SIM_AUX_INPUT_C2))
            {
                return false;
            }
            if (!WriteFloatValue(1758, val.SIM_AUX_INPUT_C3))
            {
                return false;
            }
            return true;
        }
    }
}
