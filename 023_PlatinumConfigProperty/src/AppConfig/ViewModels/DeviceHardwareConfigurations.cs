/*
 * Builds a read-only hardware description of a connected device and a part-number string derived
 * from it. The constructor does all device access once: it reads the ID, the firmware and
 * bootloader versions, three output-board versions over I2C, a packed configuration word and a
 * communication-ability word. It then fills the board output codes from the device view model's
 * "Outputs" entry. After construction, nothing is read again. ManufactureConfiguration and the
 * *Display properties recompute from the stored values on every get.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor.SmartSensor;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// DeviceHardwareConfigurationsViewModell
    /// </summary>
    public class DeviceHardwareConfigurations
    {
        /// <summary>
        /// serial communication ability flag
        /// </summary>
        private const uint SerialCommunication = 0x400000u;

        /// <summary>
        /// ethernet communication ability flag
        /// </summary>
        private const uint EthernetCommunication = 0x200000u;

        /// <summary>
        /// device viewmodel
        /// </summary>
        private DeviceViewModel _deviceVM;

        /// <summary>
        /// device brand SMARTSENSOR or CN
        /// </summary>
        public MB_BRAND Brand { get; set; }

        /// <summary>
        /// device model
        /// </summary>
        public MB_Model Model { get; set; }

        /// <summary>
        /// package
        /// </summary>
        public MB_Package Package { get; set; }

        /// <summary>
        /// power
        /// </summary>
        public MB_POWER_SUPPLY Power { get; set; }

        /// <summary>
        /// display type
        /// </summary>
        public MB_DISPLAY_TYPE Display { get; set; }

        /// <summary>
        /// second display type
        /// </summary>
        public MB_DISPLAY_TYPE SecondDisplay { get; set; }

        /// <summary>
        /// device id
        /// </summary>
        public string DeviceID { get; set; } = "--";

        /// <summary>
        /// firmware version
        /// </summary>
        public string Version { get; set; } = "--";

        /// <summary>
        /// bootloader version
        /// </summary>
        public string BootloaderVersion { get; set; } = "--";

        /// <summary>
        /// baseOutoutVern
        /// </summary>
        public string BaseOutputVersion { get; set; } = "--";

        /// <summary>
        /// smartOutputVern
        /// </summary>
        public string SmartOutputVersion { get; set; } = "--";

        /// <summary>
        /// isolatedOutputVern
        /// </summary>
        public string IsolatedOutputVersion { get; set; } = "--";

        /// <summary>
        /// communication model configuration
        /// </summary>
        public string CommunicationConfiguration { get; set; }

        /// <summary>
        /// communications
        /// </summary>
        public uint Communications { get; set; } = uint.MaxValue;

        /// <summary>
        /// manufacturing configuration in string
        /// </summary>
        public string ManufactureConfiguration 
        { 
            get 
            {
                // Rebuilt on each read, so it reflects any later changes to Brand, Model, Package,
                // the outputs or Communications.
                return GetDisplayPartNumber();
            }
        }

        /// <summary>
        /// baseboard output
        /// </summary>
        public string BaseboardOutput { get; set; } = string.Empty;

        /// <summary>
        /// smart output
        /// </summary>
        public string SmartOutput { get; set; } = string.Empty;

        /// <summary>
        /// isolated output
        /// </summary>
        public string IsolatedOutput { get; set; } = string.Empty;


        public ObservableObjects BaseOutputs
        {
            get
            {
                // Each access creates a new option collection. Lookups and GetDisplayPartNumber's
                // BaseOutputs[0] therefore work on a fresh copy every time.
                return PlatinumUIHelper.CreateBaseOutputOptions();
            }
        }

        public ObservableObjects SmartOutputs
        {
            get
            {
                return PlatinumUIHelper.CreateSmartOutputOptions();
            }
        }

        public ObservableObjects IsolatedOutputs
        {
            get
            {
                return PlatinumUIHelper.CreateIsolatedOutputOptions();
            }
        }

        public IList<ObjectCodeName> HardwareOutputTypes { get; set; }

        /// <summary>
        /// baseboard output display
        /// </summary>
        public string BaseBoardOutputDisplay
        {
            get
            {
                // Finds the option whose Code equals BaseboardOutput and removes "(code)" and
                // leading spaces from its Name. For example, a Name "Relay (32-)" with code "32-"
                // gives "Relay". With no matching option, the result is null.
                return (BaseOutputs.Where(qq => ((ObjectCodeName)qq).Code.Equals(BaseboardOutput)).FirstOrDefault() as ObjectCodeName)?.Name
                    .Replace($"({BaseboardOutput})", "")
                    .TrimStart();
            }
        }

        /// <summary>
        /// smartoutput display
        /// </summary>
        public string SmartOutputDisplay
        {
            get
            {
                // Same lookup and trimming as the baseboard display, applied to SmartOutput
                // against the smart-board options.
                return (SmartOutputs.Where(qq => ((ObjectCodeName)qq).Code.Equals(SmartOutput)).FirstOrDefault() as ObjectCodeName)?.Name
                    .Replace($"({SmartOutput})", "")
                    .TrimStart();
            }
        }

        public string IsolatedOutputDisplay
        {
            get
            {
                // Same lookup and trimming, applied to IsolatedOutput against the isolated-board
                // options; null when no option code matches.
                return (IsolatedOutputs.Where(qq => ((ObjectCodeName)qq).Code.Equals(IsolatedOutput)).FirstOrDefault() as ObjectCodeName)?.Name
                    .Replace($"({IsolatedOutput})", "")
                    .TrimStart();
            }
        }


        /// <summary>
        /// constructor
        /// </summary>
        public DeviceHardwareConfigurations(DeviceViewModel vm)
        {
            // Every read in the constructor goes through the device view model's proxy. The
            // register reads below ignore the returned status, unlike the I2C reads.
            _deviceVM = vm;

            //read device id
            uint id;
            _deviceVM.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.DEVICE_ID, out id);
            // Eight uppercase hex digits with zero padding, e.g. an ID of 0x1A2B becomes
            // "00001A2B".
            DeviceID = id.ToString("X8");

            //read version
            uint v;
            _deviceVM.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.VERSION, out v);
            Version = VersionManager.ConvertToVersion(v).ToString();

            //read bootloader
            uint bootv;
            _deviceVM.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.BOOTLOADER_VERSION, out bootv);
            BootloaderVersion = VersionManager.ConvertToVersion(bootv).ToString();

            //output version 
            I2CModbus modbus = new I2CModbus { Proxy = _deviceVM.Proxy };
            // Shared result slot for the three I2C reads. A nonzero status skips the assignment,
            // so that version keeps its "--" default.
            Object value = null;
            //output
            if (modbus.Read(0, 0x50, 4, I2C_Datatypes.U32TYPE, ref value) == 0)
            {
                BaseOutputVersion = VersionManager.ConvertToVersion((uint)value).ToString();
            }

            if (modbus.Read(0, 0x60, 4, I2C_Datatypes.U32TYPE, ref value) == 0)
            {
                SmartOutputVersion = VersionManager.ConvertToVersion((uint)value).ToString();
            }

            if (modbus.Read(0, 0x62, 4, I2C_Datatypes.U32TYPE, ref value) == 0)
            {
                IsolatedOutputVersion = VersionManager.ConvertToVersion((uint)value).ToString();
            }

            uint config;
            _deviceVM.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.CONFIG_SET, out config);

            // Unpacks CONFIG_SET: bits 0-3 display, 4-7 second display, 8-9 power, 10-11 brand,
            // 12-14 package, 16-18 model. For example, 0x00011203 gives Display 3, SecondDisplay
            // 0, Power 2, Brand 0, Package 1, Model 1.
            Display = (MB_DISPLAY_TYPE)(config & 0x0f);
            SecondDisplay = (MB_DISPLAY_TYPE)((((config & 0xf0) >> 4) & 0x0f));
            Power = (MB_POWER_SUPPLY)((config >> 8) & 0x03);
            Brand = (MB_BRAND)((config >> 10) & 0x03);
            Package = (MB_Package)((config >> 12) & 0x07);
            Model = (MB_Model)((config >> 16) & 0x07);

            //COMMUNICATION CONF
            _deviceVM.Proxy.Read<PlatinumRegisters, uint>(PlatinumRegisters.PROTECTED_REGISTERS, out config);
            // The config variable is reused here. From this point it holds the communication word,
            // not CONFIG_SET.
            Communications = config;
            // Bit 22 (0x400000) marks serial and bit 21 (0x200000) marks Ethernet. If neither is
            // set, CommunicationConfiguration stays null.
            if ((Communications & SerialCommunication) != 0)
            {
                CommunicationConfiguration = "Serial";
            }
            if ((Communications & EthernetCommunication) != 0)
            {
                CommunicationConfiguration += ", Ethenet";
            }

            //hardware output type
            ReadDeviceOutputs();
        }

        /// <summary>
        /// ReadDeviceOutputs
        /// </summary>
        private void ReadDeviceOutputs()
        {
            //get hardware outputs
            HardwareOutputTypes = new List<ObjectCodeName>();

            // Requires the device view model to be a PlatinumDeviceViewModel with an entry named
            // "Outputs". Otherwise the cast or lookup yields null, and the loop below throws
            // NullReferenceException.
            OutputConfigureViewModel OutputCollection = (_deviceVM as PlatinumDeviceViewModel).DeviceConfigurableViewModels
                .Where(qq => qq.Name.Equals("Outputs")).FirstOrDefault() as OutputConfigureViewModel;

            int idx = 0;
            // Produces one entry per output: Code is the output's number and Name is a one-digit
            // type code. Afterwards the board strings are assembled from outputs 1-2 plus "-",
            // "--" plus output 3, and outputs 4-6. For example, types 3, 2 and 4 give
            // BaseboardOutput "32-" and SmartOutput "--4". A missing output number adds nothing.
            foreach (var item in OutputCollection.Outputs)
            {
                // Drops the first six characters of the name and parses the rest. A name such as
                // "Output3" gives 3; a non-numeric remainder throws FormatException.
                idx = int.Parse(item.Name.Remove(0, 6));

                // Maps each output type to a code digit 1-7. Null_Output and any unlisted type
                // become "0", so every output still contributes an entry.
                switch ((item as OutputViewModel)._outputType)
                {
                    case OutputTypes.SPSTRelay:
                        //spst
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "1" });
                        break;
                    case OutputTypes.SSR:
                        //ssr
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "2" });
                        break;
                    case OutputTypes.SPDTRelay:
                        //Spdt
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "3" });
                        break;
                    case OutputTypes.DCPulse:
                        //dcpulse
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "4" });
                        break;
                    case OutputTypes.Analog:
                        //Analog
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "5" });
                        break;
                    case OutputTypes.Isolated_Analog:
                        //Isolated_Analog
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "6" });
                        break;
                    case OutputTypes.Isolated_DCPulse:
                        //Isolated_DCPulse
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "7" });
                        break;
                    case OutputTypes.Null_Output:
                    default:
                        //not available or unkown
                        HardwareOutputTypes.Add(new ObjectCodeName { Code = string.Format("{0}", idx), Name = "0" });
                        break;
                }
            }

            //read base board output
            BaseboardOutput = HardwareOutputTypes.Where(qq => qq.Code.Equals("1")).Select(ss => ss.Name).FirstOrDefault() +
                HardwareOutputTypes.Where(qq => qq.Code.Equals("2")).Select(ss => ss.Name).FirstOrDefault() + "-";

            //read smart board output
            SmartOutput = "--" + HardwareOutputTypes.Where(qq => qq.Code.Equals("3")).Select(ss => ss.Name).FirstOrDefault();

            //read isolated board output
            IsolatedOutput = HardwareOutputTypes.Where(qq => qq.Code.Equals("4")).Select(ss => ss.Name).FirstOrDefault()
                + HardwareOutputTypes.Where(qq => qq.Code.Equals("5")).Select(ss => ss.Name).FirstOrDefault()
                + HardwareOutputTypes.Where(qq => qq.Code.Equals("6")).Select(ss => ss.Name).FirstOrDefault();

        }

        /// <summary>
        /// GetDisplayPartNumber
        /// </summary>
        private string GetDisplayPartNumber()
        {
            // Assembles the part number in a fixed order: prefix, package size, display flags,
            // brand suffix, board outputs, isolated outputs, communication options, then power.
            StringBuilder sb = new StringBuilder();
            // Prefix: CN or DP for the PELDENOR brand, PT or PTDP for any other, depending on
            // whether the model is a controller.
            if (Brand == MB_BRAND.PELDENOR)
            {
                if (Model == MB_Model.CONTROLLER)
                {
                    sb.Append("CN");
                }
                else
                {
                    sb.Append("DP");
                }
            }
            else
            {
                if (Model == MB_Model.CONTROLLER)
                {
                    sb.Append("PT");
                }
                else
                {
                    sb.Append("PTDP");
                }
            }

            // Package values other than the three DIN sizes append nothing.
            switch (Package)
            {
                case MB_Package.DIN_32:
                    sb.Append("32");
                    break;
                case MB_Package.DIN_16:
                    sb.Append("16");
                    break;
                case MB_Package.DIN_8:
                    sb.Append("8");
                    break;
            }

            // "D" is added when there is no second display, and "E" when the main display is
            // six-digit.
            if (SecondDisplay == MB_DISPLAY_TYPE.NO_DISPLAY)
            {
                sb.Append("D");
            }

            if (Display == MB_DISPLAY_TYPE.SIX_DIGIT_DISPLAY)
            {
                sb.Append("E");
            }

            if (Brand == MB_BRAND.PELDENOR)
            {
                sb.Append("PT");
            }

            // The board section is added only when BaseboardOutput differs from the first base
            // option's Name. Trimming dashes turns "32-" and "--4" into "-324".
            if (!(BaseOutputs[0] as ObjectCodeName).Name.Equals(BaseboardOutput))
            {
                sb.Append("-");
                //baseboard output
                sb.Append(BaseboardOutput.Trim('-'));

                //smartout
                sb.Append(SmartOutput.Trim('-'));
            }

            // Empty when outputs 4-6 don't exist, in which case no isolated section is written.
            if (!string.IsNullOrEmpty(IsolatedOutput))
            {
                sb.Append("-");
                //isolatedout
                sb.Append(IsolatedOutput);
            }

            // Both flags can apply, giving "-C24-EIP". Worked example: PELDENOR controller,
            // DIN_16, with outputs as above and the serial flag only, yields "CN16PT-324-C24".
            if ((Communications & SerialCommunication) != 0)
            {
                sb.Append("-C24");
            }

            if ((Communications & EthernetCommunication) != 0)
            {
                sb.Append("-EIP");
            }

            if (Power == MB_POWER_SUPPLY.DC_POWER)
            {
                // DC is appended with no separator, after any communication suffixes.
                sb.Append("DC");
            }

            return sb.ToString();
        }
    }
}
