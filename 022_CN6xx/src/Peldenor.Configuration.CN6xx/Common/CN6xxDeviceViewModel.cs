/*
 * Presents a CN6xx controller as a device view model that talks Modbus RTU through a
 * CommunicationProxy. Construction only records static settings. CreateCommunicationProxy builds
 * the link, and Init then reads the identity and zone registers, takes the first reading, builds
 * the "System" zones view model and creates the status view model. RefreshData polls alarm,
 * sensor-bitmap and decimal-point registers and fills DeviceInputData with one entry per supported
 * zone, using the ActiveZones mask and sensor type read at attach time. When live recording is on,
 * the readings and the zones view model's ramp/soak setpoints are passed on through the WPF
 * dispatcher.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using Peldenor.Logger;
using Peldenor.Sensor;
using Peldenor.UISupport;


namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// Zone configuration is reached through the "System" entry of DeviceConfigurableViewModels, so
    /// RefreshData depends on InitConfigViewModels having run.
    /// </summary>
    public class CN6xxDeviceViewModel : DeviceViewModel
    {
        private CN6xxModels _modelNo;
        public CN6xxModels ModelNo 
        {
            get { return _modelNo; }
            set { SetProperty(ref _modelNo, value); }
        }

        /// <summary>
        /// Bit mask of enabled zones, read once in ReadDeviceAttributes: bit i covers zone i+1.
        /// </summary>
        public ushort ActiveZones { get; set; }

        public ushort SensorType { get; set; }
        public ushort SubType { get; set; }
        /// <summary>
        /// Copy of the SENSOR_BITMAP register from the latest RefreshData.
        /// </summary>
        public ushort SensorStatus { get; set; }
        /// <summary>
        /// Decimal places from the DECIMAL_POINT register, used to round each zone reading.
        /// </summary>
        public ushort Digits { get; set; }

        /// <summary>
        /// Path for a device known from saved settings; the proxy is built later by
        /// CreateCommunicationProxy.
        /// </summary>
        public CN6xxDeviceViewModel(DeviceSettings ds, IUILogger iLog) : base(ds)
        {
            IniModel(ds);
            UILogger = iLog;
            GlobalSettingOption();

        }
     
        /// <summary>
        /// Path for an already open proxy: the settings are rebuilt from the proxy's parameters,
        /// and GlobalSettingOption is not called here.
        /// </summary>
        public CN6xxDeviceViewModel(CommunicationProxy proxy, ProtocolType protocolType, IUILogger iLog) : base(proxy)
        {
            Proxy = proxy;
            IniModel(new DeviceSettings() { CommParams = proxy.CommunicationParams, Protocol = protocolType });
            UILogger = iLog;
           
        }

        /// <summary>
        /// Returns true on success and never returns false; any failure while building the proxy is
        /// rethrown.
        /// </summary>
        public override bool CreateCommunicationProxy(DeviceSettings ds)
        {
            try
            {
                Proxy = new CommunicationProxy(ds.CommParams);
                Proxy.BusAddress = ds.CommParams.EndPointAddress;
                Proxy.SetEncoder(new ModbusRTUEncoder());
                Proxy.SetAssembler(new ModbusRTUFrameAssembler());

            }
            catch (Exception ex)
            {
                // The new exception names the port, and its inner exception carries the original
                // message and stack trace as text.
                throw new Exception("Couldn't connect to the device at the port (" + ds.CommParams.DeviceAddress + ").  This could be caused by the connection being used by another instance.", new Exception(ex.Message + "\r\n" + ex.StackTrace));
            }
            return true;

        }

        /// <summary>
        /// Returns false and logs when the factory model register reads zero; otherwise it marks
        /// the device connected.
        /// </summary>
        public override bool Init()
        {
            if (!ReadDeviceAttributes())
            {
                UILogger.LogInformation("Init", "The device (" + DeviceID + ") is not attached properly.");
                return false;
            }


            // This runs before InitConfigViewModels, so if no "System" view model exists yet,
            // RefreshData returns once the three status registers are read.
            RefreshData();

            InitConfigViewModels();

            Status = new CN6xxStatusViewModel(this);

            IsConnected = true;

            PeldenorSFGlobalSettings.Instance.DisplayUnitOptions = false;

            return true;
        }

      

        /// <summary>
        /// Rebuilds the collection with one zones view model that must be named "System", because
        /// RefreshData looks it up by that name.
        /// </summary>
        public void InitConfigViewModels()
        {

            DeviceConfigurableViewModels = new ObservableCollection<ConfigurableViewModel>();
            DeviceConfigurableViewModels.Add(new CN6xxZonesViewModel(this) { Name = "System" });
            SwitchViewModel("System");


        }

        private void IniModel(DeviceSettings ds)
        {
            SupportLiveData = true;
            SupportDataExtract = false;
            ImageSource = "/Peldenor.DeviceManager;component/images/CN606_612_s.jpg";
            _deviceID = ds.GetDeviceID();
            Model = ds.Model;
            HelpURL = "https://manuals.example/manualpdf/M5685.pdf";
        }

       
        /// <summary>
        /// Reuses the single ushort 'model' as the buffer for every register read after the first.
        /// Only a zero factory model makes it return false.
        /// </summary>
        private bool ReadDeviceAttributes()
        {
            ushort model = 0;
            uint version = 0;

            Proxy.Read<CalRegisters, ushort>(CalRegisters.Factory_Model, out model);

            //the device is not attached at this port
            if (model == 0)
                return false;

            // GetModelNos also sets Model, so the "Model" attribute added next holds its result.
            ModelNo = GetModelNos(model);
            AddAttributes("Model", Model);



            // Getting version of Firmware using version_high_register<<16 + version_low_register
            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.FW_VERISON_HIGH, out model);
            // Example: a high word of 2 and a low word of 5 give (2 << 16) + 5 = 131077.
            version = ((uint)model) << 16;
            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.FW_VERSION_LOW, out model);
            version += model;
            AddAttributes("Firmware", ConvertUtil.VersionToString(ref version));

            // MAX_ZONES sets NumSensors, which bounds the zone loop in RefreshData.
            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.MAX_ZONES, out model);
            AddAttributes("Supported Zones", model.ToString());
            NumSensors = (int)model;


            //4. Gather the other significant details such as communication Info, etc. 
            AddAttributes("Port/IP Address", Proxy.CommunicationParams.DeviceAddress);//Com port
            AddAttributes("Bus Address", Proxy.CommunicationParams.EndPointAddress.ToString());//Bus Address

            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.ACTIVE_ZONES, out model);
            ActiveZones = model;

            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.SENSOR_TYPE, out model);
            SensorType = model;

            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.SENSOR_SUBTYPE, out model);
            SubType = model;

            // Picks a different manual for CN616A; every other model keeps the one set in
            // IniModel.
            HelpURL = ModelNo == CN6xxModels.CN616A? "https://manuals.example/manualpdf/M5704.pdf": "https://manuals.example/manualpdf/M5685.pdf";

            return true;

        }

        /// <summary>
        /// Does nothing without a connected proxy. DeviceInputData is cleared and refilled on every
        /// call, one entry per zone up to NumSensors.
        /// </summary>
        public override void RefreshData()
        {
            if (Proxy == null || !Proxy.IsConnected)
                return;
            var currTime = System.DateTime.Now.ToOADate();

            ushort sensorStatus;
            ushort availableChannel;
            ushort getSensor;
            ushort getDigit;

            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.ALARM_STATUS, out sensorStatus);
            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.SENSOR_BITMAP, out availableChannel);
            Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.DECIMAL_POINT, out getDigit);
            Digits = getDigit;

            // Returns early when the collection is empty, null or has no "System" entry.
            var sys = DeviceConfigurableViewModels?.Count > 0 ? DeviceConfigurableViewModels?.FirstOrDefault(vm => vm.Name == "System") : null;
            if (sys == null)
                return;

            CN6xxZonesViewModel zm = sys as CN6xxZonesViewModel;
            zm.RetrieveZoneStatus();
          

            // SensorStatus tracks the sensor bitmap register; the alarm bits are kept in the local
            // sensorStatus and used only for flags.
            if (availableChannel != SensorStatus)
                SensorStatus = availableChannel;

            float value = float.NaN;
            DeviceInputData.Clear();

            //iterate thru input channels
            for (var i = 0; i < NumSensors; i++)
            {
                // Example: with ActiveZones 0b1010, zones 2 and 4 (i = 1 and 3) are enabled.
                bool isChannelEnabled = (ActiveZones & (1 << i)) != 0;
                if (isChannelEnabled)
                {
                    // Zone registers are spaced two addresses apart, so i = 2 reads ZONE1 + 4.
                    Proxy.Read<CN6xxCurrTempRegisters, float>((CN6xxCurrTempRegisters)((int)CN6xxCurrTempRegisters.ZONE1 + i * 2), out value);
                }
                var name = string.Format("Zone{0}", i + 1);

                // An enabled reading is rounded to the Digits read this cycle, e.g. 23.456 with
                // Digits 1 gives 23.5; a disabled zone gets NaN.
                ChannelData channelData = new ChannelData()
                {
                    Name = name,                    
                    Value = isChannelEnabled ? (float)Math.Round(value, getDigit) : float.NaN,
                };

                // An unlisted sensor type leaves Units and Type unset. Temperature units follow
                // the base Unit: 0 gives °C, anything else °F.
                switch ((CN6xxSensorTypes)SensorType)
                {
                    case CN6xxSensorTypes.ThermoCouple:
                    case CN6xxSensorTypes.RTD2Wire:
                    case CN6xxSensorTypes.RTD3Wire:
                        channelData.Units = Unit == 0? "°C" : "°F";
                        channelData.Type = MeasurementTypes.Temperature.ToString();
                        break;
                    case CN6xxSensorTypes.Current:
                        channelData.Units = "mA";
                        channelData.Type = MeasurementTypes.Current.ToString();
                        break;
                    case CN6xxSensorTypes.Voltage:
                        channelData.Units = "mV";
                        channelData.Type = MeasurementTypes.Voltage.ToString();
                        break;
                }

                // Flag 2 marks a disabled zone; an enabled zone gets -1 when its bit in
                // ALARM_STATUS is set and 0 otherwise.
                if (!isChannelEnabled)
                {
                    channelData.Flag = 2;
                }
                else
                {

                    channelData.Flag = ((sensorStatus >> i) & 1) != 0 ? -1 : 0;

                }

                DeviceInputData.Add(channelData);
            }





            // Readings are always stored in DeviceInputData, but they are only sent on to
            // HandleChannelDataReceived while recording live. Each dispatch is skipped when there
            // is no WPF Application.
            if (!RecordingLive)
                return;

            //Two Layers of dispatching the Value from Reading.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                HandleChannelDataReceived(DeviceInputData);
            });

            // The ramp/soak setpoints go out as a second batch, after the zone readings.
            var additionalData = zm.GetRampSoakSetpoint();

            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                HandleChannelDataReceived(additionalData);
            });
        }

        /// <summary>
        /// Determine the model number from the factory model register.
        /// </summary>
        /// <param name="ctrlWord"></param>
        /// <returns></returns>
        private CN6xxModels GetModelNos(ushort ctrlWord)
        {
            // A numeric string is accepted by Enum.TryParse whether or not a member has that
            // value, so Model gets the member name, or the digits for an undefined value.
            if (Enum.TryParse<CN6xxModels>(ctrlWord.ToString(), out var model))
            {
                Model = model.ToString();
                return model;
            }
            return (CN6xxModels)ctrlWord;
            
        }

        /// <summary>
        /// Use the attritbue read function to verify.
        /// </summary>
        /// <returns></returns>
        public override bool IsMe()
        {
            // Identifies the device by a read of the firmware-high register whose return value is
            // zero. A missing or disconnected proxy yields false without any read.
            if (Proxy == null || !Proxy.IsConnected)
                return false;

            ushort model = 0;

            var ret = Proxy.Read<CN6xxSystemRegisters, ushort>(CN6xxSystemRegisters.FW_VERISON_HIGH, out model);

            return ret == 0;
        }
    }


    



}
