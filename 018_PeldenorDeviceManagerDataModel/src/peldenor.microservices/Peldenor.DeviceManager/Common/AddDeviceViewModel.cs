/*
 * Holds the add-device wizard state: the chosen device definition, its connection types, UI
 * communication parameters for the chosen connection, and the device view model built from them.
 * Setting DeviceVMDef rebuilds SupportedConnections and selects its first entry. That selection in
 * turn asks DeviceManagement for UI parameters, which CommunicationParams converts back on every
 * read. ConnectToDevice creates the device view model by reflection from the definition's
 * ViewModelType. It uses either a supplied CommunicationProxy or fresh DeviceSettings. The
 * constructor starts from the first registered supported device.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Diagnostics;
using System.Reflection;

using Peldenor.UISupport;
using Peldenor.Sensor;
using Peldenor.Sensor.CommLib;

namespace Peldenor.DeviceManager.Common
{
    public class AddDeviceViewModel : ViewModel
    {
        private DeviceViewModelDef _deviceVMDef;
        private ConnectionType _connection;
        private DeviceViewModel _deviceViewModel;
        private ICommParams _paramsUI;
        private ObservableCollection<ConnectionType> _supportedConnections;
        /// <summary>
        /// Set only by the ConnectToDevice(proxy) overload and never cleared, so a later
        /// parameterless call still uses that proxy.
        /// </summary>
        private Sensor.CommunicationProxy _existingProxy = null;
        public DeviceViewModelDef DeviceVMDef
        {
            get { return _deviceVMDef; }
            set
            {
                SetProperty(ref _deviceVMDef, value);
                // Runs after SetProperty so the connection list is built from the new definition.
                SetSelectedConnection();
            }
        }

        public ConnectionType SelectedConnection
        {
            get { return _connection; }
            set
            {
                SetProperty(ref _connection,value);
                // Converts the definition's stored parameters for this connection into UI
                // parameters. When called from SetSelectedConnection, the key comes from that same
                // CommParams' Keys.
                CommunicationParamsUI = DeviceManagement.GetUICommParams(SelectedConnection,_deviceVMDef.CommParams[SelectedConnection]);
               

            }
        }

        public DeviceViewModel DeviceViewModel { get { return _deviceViewModel; } }

        /// <summary>
        /// parameters for CRUD DBO.
        /// </summary>
        public CommParams CommunicationParams
        {
            get {

                // Recomputed from _paramsUI on every read. The "as" cast gives null for any result
                // that is not CommParams, which makes ConnectToDevice return early.
                return DeviceManagement.GetCommParams(SelectedConnection,_paramsUI) as CommParams;
            }
        }

        /// <summary>
        /// parameters for UI usage.
        /// </summary>
        public ICommParams CommunicationParamsUI
        {
            get { return _paramsUI; }
            set { SetProperty(ref _paramsUI, value); }
        }

        


        public ObservableCollection<ConnectionType> SupportedConnections
        {
            get { return _supportedConnections; }
        }

        public void ConnectToDevice(Sensor.CommunicationProxy proxy)
        {
            _existingProxy = proxy;
            ConnectToDevice();
        }

        private string wizardTutorImagePath;
        public string WizardTutorImagePath
        {
            get { return wizardTutorImagePath; }
            set { SetProperty(ref wizardTutorImagePath, value); }
        }

        public void ConnectToDevice()
        {
            if (CommunicationParams == null)
                return;
            if (DeviceVMDef == null)
                return;
            // CommunicationParams is read again here, so the settings get a separate conversion
            // from the one null-checked above.
            Sensor.DeviceSettings settings = new Sensor.DeviceSettings() { 
                CommParams = CommunicationParams,
                Protocol = DeviceVMDef.Protocol
            };
            settings.CommParams.UserDefined = true;
            Type vmType = DeviceVMDef.ViewModelType;
            // With a proxy, vmType needs a constructor taking (proxy, protocol, log). Otherwise it
            // needs one taking (settings, log). Activator throws when no matching constructor
            // exists.
            if (_existingProxy != null)
                _deviceViewModel = Activator.CreateInstance(vmType, _existingProxy, DeviceVMDef.Protocol, App.Container.logViewer.VM) as DeviceViewModel;
            else
                _deviceViewModel = Activator.CreateInstance(vmType, settings, App.Container.logViewer.VM) as DeviceViewModel;
            _deviceViewModel.Model = DeviceVMDef.Model;
            // The ID always comes from the new settings, even when an existing proxy was used.
            _deviceViewModel.DeviceID = settings.GetDeviceID();
            _deviceViewModel.ImageSource = DeviceVMDef.ImagePath;
            if (_deviceViewModel.BackupDataDB == null)
                Debug.WriteLine("BackupDataDB is null!");
        }

        private ObservableCollection<DeviceViewModelDef> _supportedDevices;
        public ObservableCollection<DeviceViewModelDef> SupportedDevices
        {
            get { return _supportedDevices; }
            set
            {
                SetProperty(ref _supportedDevices, value);
            }
        }

        public AddDeviceViewModel()
        {
            // Uses the helper's shared collection. When it is empty, DeviceVMDef, the connections
            // and WizardTutorImagePath are left unset.
            _supportedDevices = DeviceRegisterHelper.Instance.SupportedDevices;
            if (_supportedDevices == null || _supportedDevices.Count == 0)
                return;
            // Assigns the field directly, so no change notification is raised;
            // SetSelectedConnection is called explicitly instead.
            _deviceVMDef = _supportedDevices.First();
            SetSelectedConnection();
            WizardTutorImagePath = @"/Peldenor.DeviceManager;component/images/ODSP_Add_Screen.png";
        }

        private void SetSelectedConnection()
        {
            try
            {
                // Copies the keys into a new collection, so the list is replaced rather than
                // edited.
                ObservableCollection<ConnectionType> conns = new ObservableCollection<ConnectionType>(DeviceVMDef.CommParams.Keys.ToList());
                SetProperty(ref _supportedConnections, conns);
                // With no connections, SelectedConnection and the UI parameters keep their
                // previous values.
                if (_supportedConnections.Count > 0)
                    SelectedConnection = _supportedConnections[0];
            }
            catch(Exception e)
            {
                // Any exception, such as a null DeviceVMDef or CommParams, goes to debug output
                // only.
                Debug.WriteLine(e.Message + "\r\n" + e.StackTrace);
            }
        }
    }
}
