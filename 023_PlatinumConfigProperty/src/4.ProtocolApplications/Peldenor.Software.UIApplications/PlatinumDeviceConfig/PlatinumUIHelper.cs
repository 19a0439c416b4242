using System;
using System.Collections.ObjectModel;
using Peldenor.UISupport;
using Peldenor.Sensor;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Static factories and lookups for the Platinum configuration screens. Each Create* call
    /// builds a new collection, so callers may edit or bind it without affecting other callers.
    /// Most codes are enum member names from ToString, so renaming an enum member also changes the
    /// code stored for a selection.
    /// </summary>
    public class PlatinumUIHelper
    {
        public const string InputString = "Inputs";
        public const string OutputString = "Outputs";
        public const string AnnunciatorString = "Annunciators";
        public const string SetpointString = "Setpoints";
        public const string ControlString = "PID";
        public const string RampSoakString = "Ramp & Soak";
        public const string AlarmString = "Alarms";
        public const string SettingsString = "Device Settings";

        /// <summary>
        /// Display texts returned by RunModeDisplay for the raw run-mode values.
        /// </summary>
        public const string RunModeLoading = "LOADING";
        public const string RunModeInputAdjust = "INPUT_ADJUST";
        public const string RunModeOutputAdjust = "OUTPUT_ADJUST";
        public const string RunModeSystemMofify = "SYSTEM_MODIFY";
        public const string RunModeWait = "RUN_WAIT";
        public const string RunModeRunning = "RUNNING";
        public const string RunModeStandBy = "STANDBY";
        public const string RunModeStop = "STOP";
        public const string RunModePause = "PAUSE";
        public const string RunModeFault = "FAULT";
        public const string RunModeShutdown = "SHUTDOWN";
        public const string RunModeAutotune = "AUTOTUNE";
        public const string RunModeIdle = "IDLE";

        public const string MeasureTypeTemperature = "Temperature";
        public const string MeasureTypeCurrent = "Current";
        public const string MeasureTypeVoltage = "Voltage";

        public const string MeasurementUnitmA = "mA";
        public const string MeasurementUnitv = "V";
        public const string MeasurementUnitC = "°C";
        public const string MeasurementUnitF = "°F";

        /// <summary>
        /// Same unit letters as MeasurementUnitC and MeasurementUnitF, but without the degree sign.
        /// </summary>
        public const string MeasurementUnitGlobalC = "C";
        public const string MeasurementUnitGlobalF = "F";

        /// <summary>
        /// These texts are both picker labels and match keys in GetStandardMeasurementType.
        /// </summary>
        public const string ProcessRange4_20mA = "4-20 mA";
        public const string ProcessRange0_24mA = "0-24 mA";
        public const string ProcessRange10v = "-/+ 10 v";
        public const string ProcessRange1v = "-/+ 1.0 v";
        public const string ProcessRange01v = "-/+ 0.1 v";
        public const string ProcessRange005v = "-/+ 0.05 v";

        public const string OutputSPSTRelay = "SPST Relay";
        public const string OutputSSR = "SSR";
        public const string OutputSPDTRelay = "SPDT Relay";
        public const string OutputDCPulse = "DCPulse";
        public const string OutputIsolatedDCPulse = "Isolated DCPulse";
        public const string OutputAnalog = "Analog";
        public const string OutputIsolatedAnalog = "Isolated Analog";

        /// <summary>
        /// The low twelve bits of an output register word hold the output type.
        /// </summary>
        public const int OutputTypeMask = 0x0FFF;
        /// <summary>
        /// 0x000C is 12. The output number sits in the bits above the type mask, so shifting the
        /// word right by 12 yields it.
        /// </summary>
        public const int OutputNumberShift = 0x000C;

        /// <summary>
        /// Maps a raw run-mode value to its display text. Any value without a case, including 1 and
        /// everything above 0x0D, shows as IDLE, the same as 0x0D itself.
        /// </summary>
        public static string RunModeDisplay(uint value)
        {
            switch (value)
            {
                case 0:
                    return RunModeLoading;
                case 0x00000002:
                    return RunModeInputAdjust;
                case 0x00000003:
                    return RunModeOutputAdjust;
                case 0x00000004:
                    return RunModeSystemMofify;
                case 0x00000005:
                    return RunModeWait;
                case 0x00000006:
                    return RunModeRunning;
                case 0x00000007:
                    return RunModeStandBy;
                case 0x00000008:
                    return RunModeStop;
                case 0x00000009:
                    return RunModePause;
                case 0x0000000A:
                    return RunModeFault;
                case 0x0000000B:
                    return RunModeShutdown;
                case 0x0000000C:
                    return RunModeAutotune;
                case 0x0000000D:
                default:
                    return RunModeIdle;
            }
        }

        /// <summary>
        /// Code and Name are both the enum member name, so the displayed text changes if the enum
        /// is renamed.
        /// </summary>
        public static ObservableObjects ProcessInputs()
        {
            ObservableObjects inputs = new ObservableObjects();
            inputs.Add(new ObjectCodeName()
            {
                Code = ProcessInputTypes.Thermocouple.ToString(),
                Name = ProcessInputTypes.Thermocouple.ToString(),

            });

            inputs.Add(new ObjectCodeName()
            {
                Code = ProcessInputTypes.RTD.ToString(),
                Name = ProcessInputTypes.RTD.ToString(),
            });


            inputs.Add(new ObjectCodeName()
            {
                Code = ProcessInputTypes.Process.ToString(),
                Name = ProcessInputTypes.Process.ToString(),
            });

            inputs.Add(new ObjectCodeName()
            {
                Code = ProcessInputTypes.Thermistors.ToString(),
                Name = ProcessInputTypes.Thermistors.ToString(),
            });
                return inputs;
        }

        /// <summary>
        /// Codes are ThermistorType names, and labels show the nominal value only.
        /// </summary>
        public static ObservableObjects CreateThermistorInputs()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = ThermistorType.THERMISTOR_2_25_K.ToString(),
                Name = "2.25 k",
            });

            options.Add(new ObjectCodeName()
            {
                Code = ThermistorType.THERMISTOR_5_K.ToString(),
                Name = "5.0 k",

            });

            options.Add(new ObjectCodeName()
            {
                Code = ThermistorType.THERMISTOR_10_K.ToString(),
                Name = "10 k",
            });

            return options;
        }

        public static ObservableObjects CreateRTDWires()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = RTDWires.RTD_2_WIRE.ToString(),
                Name = "2 Wire",
            });

            options.Add(new ObjectCodeName()
            {
                Code = RTDWires.RTD_3_WIRE.ToString(),
                Name = "3 Wire",
            });

            options.Add(new ObjectCodeName()
            {
                Code = RTDWires.RTD_4_WIRE.ToString(),
                Name = "4 Wire",
            });

            return options;
        }

        /// <summary>
        /// Labels join the two parts of each RTD type name with a slash, e.g. "385/100".
        /// </summary>
        public static ObservableObjects CreateRTDTypeInputs()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = RTDTypes.RTD_385_100_TYPE.ToString(),
                Name ="385/100",
            });


            options.Add(new ObjectCodeName()
            {
                Code = RTDTypes.RTD_385_500_TYPE.ToString(),
                Name = "385/500",
            });

            options.Add(new ObjectCodeName()
            {
                Code = RTDTypes.RTD_385_1000_TYPE.ToString(),
                Name = "385/1000",
            });


            options.Add(new ObjectCodeName()
            {
                Code = RTDTypes.RTD_392_100_TYPE.ToString(),
                Name = "392/100",
            });

            options.Add(new ObjectCodeName()
            {
                Code = RTDTypes.RTD_3916_100_TYPE.ToString(),
                Name = "3916/100",
            });

            return options;
        }

        public static ObservableObjects CreateProcessRangeInputs()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_4_20_MA.ToString(),
                Name = PlatinumUIHelper.ProcessRange4_20mA,
            });

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_0_24_MA.ToString(),
                Name = PlatinumUIHelper.ProcessRange0_24mA,
            });

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_P_M_10_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange10v,
            });

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_P_M_1_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange1v,

            });

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_P_M_P1_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange01v,
            });

            options.Add(new ObjectCodeName()
            {
                Code = ProcessRange.PROCESS_P_M_P05_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange005v,
            });


            return options;
        }

        /// <summary>
        /// The auxiliary list reuses the same display constants as the main process ranges, so
        /// GetStandardMeasurementType classifies auxiliary selections the same way. It has four
        /// entries and offers no ±0.1 or ±0.05 ranges.
        /// </summary>
        public static ObservableObjects CreateAuxiliaryProcessRangeInputs()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = AuxiliaryProcessRange.AUXILIARY_4_20_MA.ToString(),
                Name = PlatinumUIHelper.ProcessRange4_20mA,
            });

            options.Add(new ObjectCodeName()
            {
                Code = AuxiliaryProcessRange.AUXILIARY_0_24_MA.ToString(),
                Name = PlatinumUIHelper.ProcessRange0_24mA,
            });

            options.Add(new ObjectCodeName()
            {
                Code = AuxiliaryProcessRange.AUXILIARY_0_10_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange10v,
            });

            options.Add(new ObjectCodeName()
            {
                Code = AuxiliaryProcessRange.AUXILIARY_0_1_V.ToString(),
                Name = PlatinumUIHelper.ProcessRange1v,

            });

            return options;
        }

        public static ObservableObjects CreateAllProcessTypeOptions()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = RangeTypeOption.SNGL.ToString(),
                Name = "Single Ended Voltage",
            });

            options.Add(new ObjectCodeName()
            {
                Code = RangeTypeOption.dIFF.ToString(),
                Name = "Differential Voltage",

            });

            options.Add(new ObjectCodeName()
            {
                Code = RangeTypeOption.RTIo.ToString(),
                Name = "Ratiometric Reading",
            });

            return options;
        }

        /// <summary>
        /// Same as CreateAllProcessTypeOptions minus the single-ended entry, so SNGL is never
        /// offered from this list.
        /// </summary>
        public static ObservableObjects CreateProcessTypeOption05V()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = RangeTypeOption.dIFF.ToString(),
                Name = "Differential Voltage",

            });

            options.Add(new ObjectCodeName()
            {
                Code = RangeTypeOption.RTIo.ToString(),
                Name = "Ratiometric Reading",
            });

            return options;
        }

        /// <summary>
        /// Codes here are the strings "0", "1" and "2", not enum names. Whatever reads the
        /// selection must parse or compare these literal values.
        /// </summary>
        public static ObservableObjects CreateManualInputRange()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = "0",
                Name = "+/- 100",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "1",
                Name = "0 - 1000",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "2",
                Name = "+/- 1000",
            });

            return options;
        }

        /// <summary>
        /// Setpoint 1 offers Remote and Ramp and Soak. Setpoint 2 offers Deviation instead. Both
        /// lists start with Absolute.
        /// </summary>
        public static ObservableObjects CreateSetpointOneMode()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = Setpoint_Modes.ABSOLUTE.ToString(),
                Name = "Absolute",
            });

            options.Add(new ObjectCodeName()
            {
                Code = Setpoint_Modes.REMOTE.ToString(),
                Name = "Remote",

            });

            options.Add(new ObjectCodeName()
            {
                Code = Setpoint_Modes.RAMP_SOAK.ToString(),
                Name = "Ramp and Soak",
            });

            return options;
        }

        /// <summary>
        /// Unlike setpoint 1, there is no Remote or Ramp and Soak choice here.
        /// </summary>
        public static ObservableObjects CreateSetpointTwoMode()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = Setpoint_Modes.ABSOLUTE.ToString(),
                Name = "Absolute",
            });

            options.Add(new ObjectCodeName()
            {
                Code = Setpoint_Modes.DEVIATION.ToString(),
                Name = "Deviation",

            });

            return options;
        }

        /// <summary>
        /// Codes are DeviceControlAction names, and the combined action is labelled
        /// "Reverse/Direct".
        /// </summary>
        public static ObservableObjects CreateControlActions()
        {
            ObservableObjects infomations = new ObservableObjects();

            infomations.Add(new ObjectCodeName()
            {
                Code = DeviceControlAction.Reverse.ToString(),
                Name = "Reverse",

            });

            infomations.Add(new ObjectCodeName()
            {
                Code = DeviceControlAction.Direct.ToString(),
                Name = "Direct",

            });

            infomations.Add(new ObjectCodeName()
            {
                Code = DeviceControlAction.RevDirect.ToString(),
                Name = "Reverse/Direct",

            });


            return infomations;
        }

        /// <summary>
        /// Builds the output-mode picker for one output type. Relay, SSR and pulse types get
        /// switching modes and alarms but no RETRANS. Analog types get only OFF, PID, RETRANS and
        /// PID 2. A null output offers OFF alone. Any type not listed falls through to the full
        /// set, which combines both groups.
        /// </summary>
        public static ObservableObjects CreateOutputModes(OutputTypes type)
        {
            switch (type)
            {
                case OutputTypes.SPSTRelay:
                case OutputTypes.SSR:
                case OutputTypes.SPDTRelay:
                case OutputTypes.DCPulse:
                case OutputTypes.Isolated_DCPulse:
                    {
                        ObservableObjects options = new ObservableObjects();

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OFF.ToString(),
                            Name = OutputModes.OFF.ToString(),
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID.ToString(),
                            Name = OutputModes.PID.ToString(),

                        });

                        // The code stays the enum name while the label uses a dot, so never
                        // compare a selection against the label.
                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ON_OFF.ToString(),
                            Name = "ON.OFF",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ALM1.ToString(),
                            Name = "ALARM 1",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ALM2.ToString(),
                            Name = "ALARM 2",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.RE_ON.ToString(),
                            Name = "RAMP ON (RE)",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.SE_ON.ToString(),
                            Name = "SOAK ON (SE)",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID_2.ToString(),
                            Name = "PID 2",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.SENSOR_ERROR.ToString(),
                            Name = "SENSOR ERROR",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OPEN_LOOP.ToString(),
                            Name = "OPEN LOOP",
                        });
                        return options;
                    }
                case OutputTypes.Analog:
                case OutputTypes.Isolated_Analog:
                    {
                        ObservableObjects options = new ObservableObjects();

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OFF.ToString(),
                            Name = OutputModes.OFF.ToString(),
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID.ToString(),
                            Name = OutputModes.PID.ToString(),

                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.RETRANS.ToString(),
                            Name = OutputModes.RETRANS.ToString(),

                        });


                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID_2.ToString(),
                            Name = "PID 2",
                        });

                        return options;
                    }
                case OutputTypes.Null_Output:
                    {
                        ObservableObjects options = new ObservableObjects();

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OFF.ToString(),
                            Name = OutputModes.OFF.ToString(),
                        });

                        return options;
                    }
                default:
                    {
                        ObservableObjects options = new ObservableObjects();

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OFF.ToString(),
                            Name = OutputModes.OFF.ToString(),
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID.ToString(),
                            Name = OutputModes.PID.ToString(),

                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ON_OFF.ToString(),
                            Name = "ON.OFF",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.RETRANS.ToString(),
                            Name = OutputModes.RETRANS.ToString(),

                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ALM1.ToString(),
                            Name = "ALARM 1",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.ALM2.ToString(),
                            Name = "ALARM 2",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.RE_ON.ToString(),
                            Name = "RAMP ON (RE)",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.SE_ON.ToString(),
                            Name = "SOAK ON (SE)",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.PID_2.ToString(),
                            Name = "PID 2",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.SENSOR_ERROR.ToString(),
                            Name = "SENSOR ERROR",
                        });

                        options.Add(new ObjectCodeName()
                        {
                            Code = OutputModes.OPEN_LOOP.ToString(),
                            Name = "OPEN LOOP",
                        });

                        return options;
                    }
            }
        }

        /// <summary>
        /// Codes are literal three-character strings, not enum names, and every name repeats its
        /// code in parentheses. Keep the two in step when adding or changing an entry.
        /// </summary>
        public static ObservableObjects CreateBaseOutputOptions()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = "00-",
                Name = "(00-) NULL",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "10-",
                Name = "(10-) SPST Relay",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "11-",
                Name = "(11-) SPST Relay, SPST Relay",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "12-",
                Name = "(12-) SPST Relay, SSR",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "14-",
                Name = "(14-) SPST Relay, DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "20-",
                Name = "(20-) SSR",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "22-",
                Name = "(22-) SSR, SSR",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "24-",
                Name = "(24-) SSR, DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "30-",
                Name = "(30-) DPDT Relay",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "33-",
                Name = "(33-) DPDT Relay, DPDT Relay",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "34-",
                Name = "(34-) DPDT Relay, DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "40-",
                Name = "(40-) DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "42-",
                Name = "(42-) DC Pulse, SSR",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "44-",
                Name = "(44-) DC Pulse, DC Pulse",
            });

            return options;
        }

        /// <summary>
        /// Only the last character of these codes varies; the first two are always dashes.
        /// </summary>
        public static ObservableObjects CreateSmartOutputOptions()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = "--0",
                Name = "(--0) NULL",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "--4",
                Name = "(--4) DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "--5",
                Name = "(--5) Analog",
            });

            return options;
        }

        /// <summary>
        /// Codes in this list set all three characters, and "000" is the empty choice.
        /// </summary>
        public static ObservableObjects CreateIsolatedOutputOptions()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = "000",
                Name = "(000) NULL",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "006",
                Name = "(006) Isolated Analog",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "770",
                Name = "(770) Isolated DC Pulse",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "776",
                Name = "(776) Isolated DC Pulse, DC Pulse, Analog",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "076",
                Name = "(076) Isolated null, DC Pulse, Analog",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "706",
                Name = "(706) Isolated DC Pulse, null, Analog",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "070",
                Name = "(070) Isolated null, DC Pulse, null",
            });

            options.Add(new ObjectCodeName()
            {
                Code = "700",
                Name = "(700) Isolated DC Pulse, null, null",
            });

            return options;
        }

        public static ObservableObjects CreateAnnunciatorModes(CommunicationProxy proxy, TCPCommunicationProxy tcpProxy = null)
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.None.ToString(),
                Name = "Disabled",
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.Alarm1.ToString(),
                Name = "Alarm 1",
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.Alarm2.ToString(),
                Name = "Alarm 2",
            });

            ushort val=0;

            // Six output slots are probed on the device, one register read per slot, and on every
            // call. Each slot holding a supported output adds one entry named after that output.
            // Empty or unsupported slots add nothing, so the list can have anywhere from zero to
            // six of these entries.
            for (int i = 0; i < 6; i++)
            {
                // When a TCP proxy is supplied it is used for every read and proxy is never
                // touched, so proxy may be null in that case. Without a TCP proxy, proxy must be
                // non-null.
                if (tcpProxy != null)
                {
                    // Slot registers are 0x20 apart starting at 1024: slot 0 reads register 1024,
                    // slot 1 reads 1056, and slot 5 reads 1184. The word read here is decoded
                    // below as a packed number and type, so each of these registers must hold that
                    // layout.
                    tcpProxy.Read<PlatinumRegisters, ushort>((PlatinumRegisters)(1024 + (i * 0x0020)), out val);
                }
                else
                {
                    proxy.Read<PlatinumRegisters, ushort>((PlatinumRegisters)(1024 + (i * 0x0020)), out val);
                }

                // The top four bits carry the output number and the low twelve bits carry the
                // output type. For a read value of 0x2003, number is 2 and type is 3. Because the
                // register is 16 bits wide, number is always 0 to 15.
                int number = (val >> OutputNumberShift);
                int type = val & OutputTypeMask;

                // Type values not defined in OutputTypes are skipped entirely. No placeholder is
                // added, so the list simply has fewer entries.
                if (Enum.IsDefined(typeof(OutputTypes), type))
                {
                    switch (type)
                    {
                        // An empty slot contributes no entry.
                        case (int)OutputTypes.Null_Output:
                            break;

                        case (int)OutputTypes.SPSTRelay:
                            {
                                // The code is annunciator mode 3 + i, tied to the slot position
                                // rather than to the number decoded from the register. Slot 0
                                // gives mode 3 and slot 5 gives mode 8. The displayed text uses
                                // the decoded number instead, e.g. "SPST Relay 2". Reordering the
                                // slots or the enum breaks this pairing.
                                string output = string.Format("{0} {1}", OutputSPSTRelay.ToString(), number);

                                options.Add(new ObjectCodeName()
                                {
                                    Code = ((MB_Annunciator_Mode)(3 + i)).ToString(),
                                    Name = output,
                                });
                            }
                            break;

                        case (int)OutputTypes.SSR:
                            {
                                string output = string.Format("{0} {1}", OutputSSR, number);

                                options.Add(new ObjectCodeName()
                                {
                                    Code = ((MB_Annunciator_Mode)(3 + i)).ToString(),
                                    Name = output,
                                });

                            }
                            break;

                        case (int)OutputTypes.SPDTRelay:
                            {
                                string output = string.Format("{0} {1}", OutputSPDTRelay, number);


                                options.Add(new ObjectCodeName()
                                {
                                    Code = ((MB_Annunciator_Mode)(3 + i)).ToString(),
                                    Name = output,
                                });
                            }
                            break;

                        case (int)OutputTypes.DCPulse:
                            {
                                string output = string.Format("{0} {1}", OutputDCPulse, number);


                                options.Add(new ObjectCodeName()
                                {
                                    Code = ((MB_Annunciator_Mode)(3 + i)).ToString(),
                                    Name = output,
                                });

                            }
                            break;

                        case (int)OutputTypes.Isolated_DCPulse:
                            {
                                string output = string.Format("{0} {1}", OutputIsolatedDCPulse, number);

                                options.Add(new ObjectCodeName()
                                {
                                    Code = ((MB_Annunciator_Mode)(3 + i)).ToString(),
                                    Name = output,
                                });



                            }
                            break;

                        // Defined types without a case here, such as Analog and Isolated_Analog,
                        // add no entry.
                        default:
                            {

                            }
                            break;
                    }


                }

            }

            // These fixed entries always follow the per-slot entries, so their index in the list
            // depends on how many slots produced an entry. Names come from the enum text; for
            // example, RE_ON is shown as "RE_ON (RE)".
            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.RE_ON.ToString(),
                Name = MB_Annunciator_Mode.RE_ON.ToString() + " (RE)",
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.SE_ON.ToString(),
                Name = MB_Annunciator_Mode.SE_ON.ToString() + " (SE)",
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.RAMP_ACTIVE.ToString(),
                Name = MB_Annunciator_Mode.RAMP_ACTIVE.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.SOAK_ACTIVE.ToString(),
                Name = MB_Annunciator_Mode.SOAK_ACTIVE.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.SENSOR_ERROR.ToString(),
                Name = MB_Annunciator_Mode.SENSOR_ERROR.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = MB_Annunciator_Mode.OUTPUT_ERROR.ToString(),
                Name = MB_Annunciator_Mode.OUTPUT_ERROR.ToString(),
            });

            return options;
        }

        /// <summary>
        /// Values without a case show as "No Display", so a new enum member reads as missing until
        /// a case is added.
        /// </summary>
        public static string GetPrimaryDisplay(MB_DISPLAY_TYPE type)
        {
            switch (type)
            {
                case MB_DISPLAY_TYPE.LARGE_DISPLAY:
                    return "Large";
                case MB_DISPLAY_TYPE.SMALL_DISPLAY:
                    return "Small";
                case MB_DISPLAY_TYPE.SIX_DIGIT_DISPLAY:
                    return "6 Char";
                case MB_DISPLAY_TYPE.LCD_DISPLAY:
                    return "LCD";
                default:
                    return "No Display";
            }
        }

        /// <summary>
        /// Values without a case show as "No Power".
        /// </summary>
        public static string GetPower(MB_POWER_SUPPLY type)
        {
            switch (type)
            {
                case MB_POWER_SUPPLY.AC_DC_POWER:
                    return "AC/DC";
                case MB_POWER_SUPPLY.AC_POWER:
                    return "AC";
                case MB_POWER_SUPPLY.DC_POWER:
                    return "DC";
                default:
                    return "No Power";
            }
        }

        /// <summary>
        /// Values without a case show as "No Brand".
        /// </summary>
        public static string GetBrand(MB_BRAND type)
        {
            switch (type)
            {
                case MB_BRAND.PELDENOR:
                    return "PELDENOR";
                case MB_BRAND.PELREVAN:
                    return "PELREVAN";
                case MB_BRAND.CUSTOM:
                    return "CUSTOM";
                default:
                    return "No Brand";
            }
        }

        /// <summary>
        /// Values without a case show as "No Package".
        /// </summary>
        public static string GetPackage(MB_Package type)
        {
            switch (type)
            {
                case MB_Package.DIN_32:
                    return "1/32 DIN";
                case MB_Package.DIN_16:
                    return "1/16 DIN";
                case MB_Package.DIN_8:
                    return "1/8 DIN";
                default:
                    return "No Package";
            }
        }

        /// <summary>
        /// These lists carry the enum value itself as Code rather than its name, so selections need
        /// no parsing back to the enum.
        /// </summary>
        public static ObservableCollection<ObjectCodeName<Ramp_Soak_Modes>> CreateRampSoakModes()
        {
            return new ObservableCollection<ObjectCodeName<Ramp_Soak_Modes>>()
            {
                new ObjectCodeName<Ramp_Soak_Modes>() {Code=Ramp_Soak_Modes.OFF,Name="OFF",},
                new ObjectCodeName<Ramp_Soak_Modes>() {Code=Ramp_Soak_Modes.PANEL_START,Name="PANEL START"},
                new ObjectCodeName<Ramp_Soak_Modes>() {Code=Ramp_Soak_Modes.PANEL_DIN_START,Name="PANEL DIN START"},
                new ObjectCodeName<Ramp_Soak_Modes>() {Code=Ramp_Soak_Modes.DIN_ENABLED,Name="DIN ENABLED"},
            };

        }

        public static ObservableCollection<ObjectCodeName<TrackingModes>> CreateTrackingModes()
        {
            return new ObservableCollection<ObjectCodeName<TrackingModes>>()
            {
                new ObjectCodeName<TrackingModes>() {Code=TrackingModes.RAMP,Name=TrackingModes.RAMP.ToString()},
                new ObjectCodeName<TrackingModes>() {Code=TrackingModes.SOAK,Name=TrackingModes.SOAK.ToString()},
                new ObjectCodeName<TrackingModes>() {Code=TrackingModes.CYCLE,Name=TrackingModes.CYCLE.ToString()},
            };

        }


        public static ObservableCollection<ObjectCodeName<EndActions>> CreateEndActions()
        {
            return new ObservableCollection<ObjectCodeName<EndActions>>()
            {
                new ObjectCodeName<EndActions>() {Code=EndActions.STOP,Name=EndActions.STOP.ToString()},
                new ObjectCodeName<EndActions>() {Code=EndActions.HOLD,Name=EndActions.HOLD.ToString()},
                new ObjectCodeName<EndActions>() {Code=EndActions.LINK,Name=EndActions.LINK.ToString()},
            };

        }


        /// <summary>
        /// Changes how a property appears in a property grid. A null descriptor or an unknown
        /// property name is ignored. An empty displayName keeps the current name, but browsability
        /// is still applied, so a call with only a property name makes that property visible.
        /// </summary>
        public static void SetPropertyDisplayName(DynamicCustomTypeDescriptor descripter, string property, string displayName = "", bool browsalbe = true)
        {
            CustomPropertyDescriptor des = descripter?.GetProperty(property);

            if (des == null)
                return;

            if (!string.IsNullOrEmpty(displayName))
            {
                des.SetDisplayName(displayName);
            }

            des.SetIsBrowsable(browsalbe);
        }


        /// <summary>
        /// Unlike SetPropertyDisplayName, the descriptor itself must not be null; only an unknown
        /// property name is ignored. The default marks the property read-only, and passing false
        /// makes it editable again.
        /// </summary>
        public static void SetPropertyReadOnly(DynamicCustomTypeDescriptor descripter, string property, bool readOnly = true)
        {
            CustomPropertyDescriptor des = descripter.GetProperty(property);

            if (des == null)
                return;
            des.SetIsReadOnly(readOnly);
        }


        /// <summary>
        /// Unlike the other lists, the entries are CalibrationOption wrappers rather than
        /// ObjectCodeName, each starting unselected. Consumers reading a code must go through
        /// CalibrationCodeName.
        /// </summary>
        public static ObservableObjects CreateCalibrationOptions()
        {
            ObservableObjects options = new ObservableObjects();
            options.Add(new CalibrationOption()
            {
                IsSelected = false,
                CalibrationCodeName = new ObjectCodeName() { Code = CalibrationType.None.ToString(), Name = "None" }
            });

            options.Add(new CalibrationOption()
            {
                IsSelected = false,
                CalibrationCodeName = new ObjectCodeName() { Code = CalibrationType.SinglePoint.ToString(), Name = "1 Point" }
            });

            options.Add(new CalibrationOption()
            {
                IsSelected = false,
                CalibrationCodeName = new ObjectCodeName() { Code = CalibrationType.DualPoint.ToString(), Name = "2 Point" }

            });

            options.Add(new CalibrationOption()
            {
                IsSelected = false,
                CalibrationCodeName = new ObjectCodeName() { Code = CalibrationType.ICEPoint.ToString(), Name = "ICE Point" }

            });

            return options;
        }

        /// <summary>
        /// Ordered from three decimal places down to none. The name shows the digit layout; for
        /// example, Float2 displays as "FF.FF".
        /// </summary>
        public static ObservableObjects CreateDecimalPoints()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = DecimalPoint.Float3.ToString(),
                Name = "F.FFF",
            });

            options.Add(new ObjectCodeName()
            {
                Code = DecimalPoint.Float2.ToString(),
                Name = "FF.FF",
            });

            options.Add(new ObjectCodeName()
            {
                Code = DecimalPoint.Float1.ToString(),
                Name = "FFF.F",
            });

            options.Add(new ObjectCodeName()
            {
                Code = DecimalPoint.Float0.ToString(),
                Name = "FFFF",
            });

            return options;
        }

        /// <summary>
        /// NODISPLAY and NOCHANGE get a space inserted after their second character, giving "NO
        /// DISPLAY" and "NO CHANGE", while their codes keep the enum names.
        /// </summary>
        public static ObservableObjects CreateDisplayColors()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = DisplayColors.NODISPLAY.ToString(),
                Name = DisplayColors.NODISPLAY.ToString().Insert(2," "),
            });

            options.Add(new ObjectCodeName()
            {
                Code = DisplayColors.GREEN.ToString(),
                Name = DisplayColors.GREEN.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = DisplayColors.RED.ToString(),
                Name = DisplayColors.RED.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = DisplayColors.AMBER.ToString(),
                Name = DisplayColors.AMBER.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = DisplayColors.NOCHANGE.ToString(),
                Name = DisplayColors.NOCHANGE.ToString().Insert(2," "),
            });

            return options;
        }

        /// <summary>
        /// OFF keeps the enum name as its label, while the voltage entries show only the number.
        /// </summary>
        public static ObservableObjects CreateExcitationVoltage()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = ExcitationVoltage.OFF.ToString(),
                Name = ExcitationVoltage.OFF.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = ExcitationVoltage.Voltage5.ToString(),
                Name = "5",
            });

            options.Add(new ObjectCodeName()
            {
                Code = ExcitationVoltage.Voltage10.ToString(),
                Name = "10",
            });

            options.Add(new ObjectCodeName()
            {
                Code = ExcitationVoltage.Voltage12.ToString(),
                Name = "12",
            });

            options.Add(new ObjectCodeName()
            {
                Code = ExcitationVoltage.Voltage24.ToString(),
                Name = "24",
            });

            return options;
        }

        public static ObservableObjects CreateOpenRunModes()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = OpenRunMode.ReturnToRun.ToString(),
                Name = "Return To Run",
            });
            options.Add(new ObjectCodeName()
            {
                Code = OpenRunMode.ReturnToWait.ToString(),
                Name = "Return To Wait",
            });

            return options;
        }

        public static ObservableObjects CreateDataBits()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = DataBits.Bit7.ToString(),
                Name = "7 Bits",
            });

            options.Add(new ObjectCodeName()
            {
                Code = DataBits.Bit8.ToString(),
                Name = "8 Bits",
            });

            return options;
        }

        /// <summary>
        /// Ordered slowest to fastest. Codes are BaudRates member names while names are the plain
        /// rate.
        /// </summary>
        public static ObservableObjects CreateBaudRates()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B300.ToString(),
                Name = "300",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B600.ToString(),
                Name = "600",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B1200.ToString(),
                Name = "1200",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B2400.ToString(),
                Name = "2400",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B4800.ToString(),
                Name = "4800",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B9600.ToString(),
                Name = "9600",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B19200.ToString(),
                Name = "19200",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B38400.ToString(),
                Name = "38400",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B57600.ToString(),
                Name = "57600",
            });

            options.Add(new ObjectCodeName()
            {
                Code = BaudRates.B115200.ToString(),
                Name = "115200",
            });

            return options;
        }

        public static ObservableObjects CreateStopBits()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = StopBits.One.ToString(),
                Name = StopBits.One.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = StopBits.Two.ToString(),
                Name = StopBits.Two.ToString(),
            });

            return options;
        }

        public static ObservableObjects CreateParity()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = Parity_Types.None.ToString(),
                Name = Parity_Types.None.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = Parity_Types.Odd.ToString(),
                Name = Parity_Types.Odd.ToString(),
            });

            options.Add(new ObjectCodeName()
            {
                Code = Parity_Types.Even.ToString(),
                Name = Parity_Types.Even.ToString(),
            });

            return options;
        }

        public static ObservableObjects CreateModbusModes()
        {
            ObservableObjects options = new ObservableObjects();

            options.Add(new ObjectCodeName()
            {
                Code = Modbus_Modes.RTU.ToString(),
                Name = "RTU",
            });

            options.Add(new ObjectCodeName()
            {
                Code = Modbus_Modes.ASCII.ToString(),
                Name = "ASCII",
            });

            return options;
        }

        /// <summary>
        /// The argument is a process-range display string, not an enum code, because the switch
        /// compares against the ProcessRange* text constants. Callers must pass the Name of an
        /// option from CreateProcessRangeInputs or CreateAuxiliaryProcessRangeInputs. Any other
        /// text, including null, falls to Temperature. Editing a constant's text changes both the
        /// picker label and this match together.
        /// </summary>
        public static string GetStandardMeasurementType(string processRange)
        {
            switch (processRange)
            {
                case ProcessRange4_20mA:
                case ProcessRange0_24mA:
                    {
                        return MeasureTypeCurrent;
                    }
                case ProcessRange10v:
                case ProcessRange1v:
                case ProcessRange01v:
                case ProcessRange005v:
                    {
                        return MeasureTypeVoltage;
                    }

                default:
                    return MeasureTypeTemperature;
            }
        }
    }
}
