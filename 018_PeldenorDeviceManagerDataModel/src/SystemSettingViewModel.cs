/*
 * Builds an editable copy of the global settings for a settings dialog, then writes it back on
 * Save. The constructor lists the serial ports, each with an AutoScan flag taken from the
 * excluded-port list. It also filters the unit options, applies any stored unit selections and
 * takes a Clone of the display preferences. Save puts a Clone of the edited preferences back into
 * GlobalSettings.Instance and upserts every unit selection. It then rebuilds the excluded ports
 * from ports with AutoScan off and persists, logging any exception instead of throwing it.
 */
using Peldenor.Sensor;
using Peldenor.Sensor.Utils;
using Peldenor.UISupport;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Controls;

namespace Peldenor.DeviceManager
{
    public class SystemSettingViewModel : ViewModel
    {
        private ObservableCollection<DeviceViewModelDef> _supportedDevices;
        /// <summary>
        /// Initialized here because the constructor adds ports to the field directly, before any
        /// setter runs.
        /// </summary>
        private ObservableCollection<COMPort> _comports = new ObservableCollection<COMPort>();
        private bool _unitOptionAllowed;

        public ObservableCollection<DeviceViewModelDef> SupportedDevices
        {
            get { return _supportedDevices; }
            set { SetProperty(ref _supportedDevices, value); }
        }

        public ObservableCollection<COMPort> COMPorts
        {
            get
            {
                return _comports;
            }
            set
            {
                SetProperty(ref _comports, value);
            }
        }
        public List<UnitOption> UnitOptions { get; set; }
        public DisplayPreference DisplaySettings { get; set; }
        public bool UnitOptionAllowed
        {
            get 
            {
                return _unitOptionAllowed;
            }
            set
            {
                SetProperty(ref _unitOptionAllowed, value);
            }
        }

        public SystemSettingViewModel()
        {
            // Distinct keeps one entry per port name, so a name reported twice yields a single
            // row.
            foreach (var port in SerialPort.GetPortNames().ToList().Distinct().ToList())
            {
                // A port gets AutoScan true only when it is absent from ExcludedComPorts; with an
                // excluded list of {"COM3"}, COM3 is false and COM4 is true.
                var devicePortName = GlobalSettings.Instance.DisplaySettings.ExcludedComPorts.FirstOrDefault(qq=> qq.Equals(port));
                _comports.Add(new COMPort
                {
                    Port = port,
                    AutoScan = devicePortName == null
                });
            }
            _supportedDevices = DeviceRegisterHelper.Instance.AllDevices;
            // Keeps only types with a real choice: the selected unit is neither the Unknown name
            // nor "*", there are at least two units, and the type is not DewPoint.
            UnitOptions = MeasurementUtil.Instance.TypeUnitOptions.Where(qq=> !qq.SelectedUnit.Equals((MeasurementTypes.Unknown).ToString()) && !qq.SelectedUnit.Equals("*") && qq.UnitOptions.Count > 1 && !qq.MeasurementType.Equals("DewPoint")).ToList();
            foreach (var unitOption in UnitOptions)
            {
                // A stored selection replaces the option's default unit; types with no stored
                // entry keep their default.
                if (GlobalSettings.Instance.UnitSelections.ContainsKey(unitOption.MeasurementType))
                {
                    unitOption.SelectedUnit = GlobalSettings.Instance.UnitSelections[unitOption.MeasurementType];
                }
            }
            UnitOptionAllowed = GlobalSettings.Instance.DisplayUnitOptions;
            DisplaySettings = GlobalSettings.Instance.Clone(GlobalSettings.Instance.DisplaySettings);
        }

        public void Save()
        {
            try
            {
                // The global preferences are replaced first, so the ports added below go into this
                // newly assigned object.
                GlobalSettings.Instance.DisplaySettings = GlobalSettings.Instance.Clone(DisplaySettings);
                foreach (var unitOption in UnitOptions)
                {
                    // Upsert: an existing key is overwritten and a new one added, so Add never
                    // meets a duplicate key.
                    if (GlobalSettings.Instance.UnitSelections.ContainsKey(unitOption.MeasurementType))
                    {
                        GlobalSettings.Instance.UnitSelections[unitOption.MeasurementType] = unitOption.SelectedUnit;
                    }
                    else
                    {
                        GlobalSettings.Instance.UnitSelections.Add(unitOption.MeasurementType, unitOption.SelectedUnit);
                    }
                };
                GlobalSettings.Instance.ClearComPort();
                foreach (var port in COMPorts.Where(qq=> qq.AutoScan == false).Select(ss=> ss))
                {
                    // If DisplaySettings or its list is null, the port is skipped silently.
                    GlobalSettings.Instance.DisplaySettings?.ExcludedComPorts?.Add(port.Port);
                }
                GlobalSettings.Instance.Save();
            }
            catch (Exception ef)
            {
                // Errors are logged with their stack trace and Save returns normally, so the
                // caller cannot tell the save failed.
                App.Container.logViewer.VM.LogDebug("Storing system setting", ef.Message + "\r\n" + ef.StackTrace);
            }
        }
    }
}
