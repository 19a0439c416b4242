/*
 * Reads the controller's current model and maximum zone count when constructed, and offers every
 * CN6xxModels value for selection. Apply writes the chosen model as a single register, then reads
 * the whole device again and reports the outcome in Status.
 */
using System;
using System.Collections.ObjectModel;
using Peldenor.UISupport;

namespace Peldenor.Configuration.CN6xx
{
    /// <summary>
    /// The model setup of the controller (CN6xxZonesViewModel.ModelSetup): the model held in Factory_Model, which decides
    /// the zones and whether they have PID loops. A new model is written and the device read again.
    /// </summary>
    public class CN6xxModelSetupWndViewModel : ViewModel
    {
        private readonly DeviceViewModel _dvm;
        private CN6xxModels _selectedModel;
        private string _status;

        public CN6xxModelSetupWndViewModel(DeviceViewModel dvm)
        {
            _dvm = dvm;
            Models = new ObservableCollection<CN6xxModels>((CN6xxModels[])Enum.GetValues(typeof(CN6xxModels)));

            ushort value;
            _dvm.Proxy.Read(CalRegisters.Factory_Model, out value);
            // The raw register value is cast straight to the enum, so a number with no named
            // member still appears as that number.
            _selectedModel = (CN6xxModels)value;

            _dvm.Proxy.Read(CN6xxSystemRegisters.MAX_ZONES, out value);
            MaxZones = value;
        }

        public ObservableCollection<CN6xxModels> Models { get; private set; }

        public CN6xxModels SelectedModel
        {
            get { return _selectedModel; }
            set { SetProperty(ref _selectedModel, value); }
        }

        public ushort MaxZones { get; private set; }

        public string Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        public void Apply()
        {
            // A rejected write stops here, so the device is read again only after it has accepted
            // the model.
            if (!CN6xxHelper.SingleRegisterWrite(_dvm, (int)CalRegisters.Factory_Model, (ushort)SelectedModel))
            {
                Status = "The device did not accept the model.";
                return;
            }

            // A false result from RefreshDevice still means the model was written; only reading
            // the device back failed.
            Status = _dvm.RefreshDevice() ? "Model set to " + SelectedModel + "." : "Model set; the device could not be read again.";
        }
    }
}
