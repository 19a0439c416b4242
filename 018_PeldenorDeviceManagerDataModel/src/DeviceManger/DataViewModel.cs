using Peldenor.Sensor;
using Peldenor.UISupport;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// What the workspace shows: the device screens, or the loading panel while devices are probed.
    /// </summary>
    public enum Mode
    {
        Device,
        Loading
    }

    /// <summary>
    /// The data-log extraction of the selected device: its extraction options and the running extraction.
    /// </summary>
    public class DataViewModel : ViewModel
    {
        private static DataViewModel _instance;
        private DeviceViewModel _device;
        private DataExtractViewModel _extractViewModel;
        private CancellationTokenSource _extractToken;

        public static DataViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The extraction options of the selected device (null when it has no data log).
        /// </summary>
        public DataExtractViewModel ExtractViewModel
        {
            get { return _extractViewModel; }
            set { SetProperty(ref _extractViewModel, value); }
        }

        public bool IsExtracting
        {
            get { return _extractToken != null; }
        }

        public void SetDeviceViewModel(DeviceViewModel dvm)
        {
            if (ReferenceEquals(_device, dvm))
                return;

            StopExtract();
            _device = dvm;
            ExtractViewModel = dvm != null && dvm.SupportDataExtract ? dvm.GetDeviceDataExtractViewMode(StartExtract) : null;
        }

        /// <summary>
        /// Runs the device's extraction with these settings (the extraction options call it).
        /// </summary>
        public void StartExtract(DataExtractionSetting setting)
        {
            var device = _device;
            if (device == null)
                return;

            StopExtract();
            var token = new CancellationTokenSource();
            _extractToken = token;
            OnPropertyChanged(nameof(IsExtracting));
            Task.Run(() =>
            {
                try
                {
                    device.ExtractData(setting, token.Token);
                }
                catch (Exception ex)
                {
                    device.UILogger?.LogError("ExtractData", ex.Message + "\r\n" + ex.StackTrace);
                }
                finally
                {
                    if (Interlocked.CompareExchange(ref _extractToken, null, token) == token)
                        OnPropertyChanged(nameof(IsExtracting));
                }
            });
        }

        public void StopExtract()
        {
            var token = Interlocked.Exchange(ref _extractToken, null);
            if (token == null)
                return;
            token.Cancel();
            OnPropertyChanged(nameof(IsExtracting));
        }
    }

    /// <summary>
    /// Knows the device the user works with and tells the previous one when another is selected.
    /// </summary>
    public class DeviceViewModelHelper
    {
        private static DeviceViewModelHelper _instance;

        public static DeviceViewModelHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceViewModelHelper();
                }
                return _instance;
            }
        }

        public DeviceViewModel ActiveDeviceViewModel { get; private set; }

        public void SetActiveDeviceViewModel(DeviceViewModel dvm)
        {
            var previous = ActiveDeviceViewModel;
            ActiveDeviceViewModel = dvm;
            if (previous != null && !ReferenceEquals(previous, dvm))
                previous.HandleDeselectEvent();
        }
    }
}
