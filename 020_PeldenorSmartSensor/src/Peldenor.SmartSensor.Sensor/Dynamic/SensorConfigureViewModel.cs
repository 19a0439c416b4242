/*
 * Runs a device configuration page that lists a smart sensor's channel options and its sensor or
 * output entries. From it the user picks input channels, saves settings, calibrates, and edits
 * alarm and control function blocks. The constructor reads the device's channel list, takes the
 * current channel choice from ChannelSetupRegister, and builds one child view model per sensor or
 * per output, depending on the category passed in. Changing a channel writes the new option index
 * to the device and starts a 400 ms timer whose ticks poll StatusRegister, then rebuild the IO
 * list on the UI thread. Alarm and control edits go through modal dialogs and are written back
 * through the device's ProgramManager before the per-IO indicators are refreshed; the Refreshed
 * flag is shared by the UI, timer and background tasks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using Peldenor.Sensor.CommLib;
using Peldenor.Sensor;
using Peldenor.UISupport;
using Peldenor.Sensor.SmartSensor;
using System.Text;

namespace Peldenor.Configuration.SmartSensor
{
    [DisplayName("Sensor Configuration")]
    public class SensorConfigureViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// Register addresses used with DeviceVM.Proxy. The channel setup register holds the
        /// selected option index in its high byte, and the status register is polled after a
        /// channel change. The trigger register receives the value 6 right after a new channel
        /// setup is written.
        /// </summary>
        private const int ChannelSetupRegister = 61446;
        private const int StatusRegister = 61458;
        private const int TriggerRegister = 61459;

        /// <summary>
        /// Position of the selected entry in _ios. It serves as the sensor or output index for
        /// alarm and control lookups and is restored after the list is rebuilt.
        /// </summary>
        private int _selectedIndex = 0;
        /// <summary>
        /// Channel combination strings read from the device. An entry's position is the number
        /// stored in the high byte of ChannelSetupRegister.
        /// </summary>
        private List<string> _options = new List<string>();
        /// <summary>
        /// Text of the last channel list read from the device; DeviceChanged compares each fresh
        /// read against it.
        /// </summary>
        private string _currentDeviceChannelData;
        /// <summary>
        /// Both the watchdog timer and its cancellation source are replaced by each StartTimer
        /// call.
        /// </summary>
        private Timer _timer = null;
        private CancellationTokenSource _tokenSource;

        /// <summary>
        /// Owner's callback. It receives false when a channel change starts and the Refreshed
        /// result once the IOs are rebuilt.
        /// </summary>
        private Action<bool> ioUpdated;
        private bool refreshed = true;
        private bool deviceUpdated = true;

        /// <summary>
        /// Lock used when clearing the device's live data and when replacing
        /// _currentDeviceChannelData on background threads.
        /// </summary>
        private object sensorObj = new object();
        /// <summary>
        /// Set when a control block is deleted. It is cleared by the control dialog's close
        /// callback, or by the next InvokeControlEditor or ControlCRUDDialog call, which then
        /// returns without opening anything.
        /// </summary>
        private bool deleting;

        /// <summary>
        /// Control dialog currently open, kept so that CRUDControlFunction can close it after
        /// writing changes.
        /// </summary>
        private SmartSensorControlWindowView win;
        private string _device;
        public override string Type
        {
            get
            {
                return _device;
            }
            set
            {
                SetProperty(ref _device, value);
            }
        }

        /// <summary>
        /// True only for an IOCategory.Input page. It decides between sensor and output entries,
        /// between alarm and control indicators, and whether channel 1 is selectable.
        /// </summary>
        private bool isSensorType;

        private string _deviceName;
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                SetProperty(ref _deviceName, value);
            }
        }

        public ObservableCollection<ObjectCodeName> Channel1 { get; set; }

        public ObservableCollection<ObjectCodeName> Channel2 { get; set; }

        private ObjectCodeName _selectedChannel1;
        public ObjectCodeName SelectedChannel1
        {
            get
            {
                return _selectedChannel1;
            }
            set
            {
                SetProperty(ref _selectedChannel1, value);
                // UpdateChannel is not awaited, so the device write continues after the setter
                // returns. Code that only needs to show the current choice sets the backing field
                // instead, as SetIOOptions does.
                UpdateChannel();
            }
        }

        private ObjectCodeName _selectedChannel2;
        public ObjectCodeName SelectedChannel2
        {
            get
            {
                return _selectedChannel2;
            }
            set
            {
                SetProperty(ref _selectedChannel2, value);
                UpdateChannel();
            }
        }

        private bool _channel1Selectable;
        public bool Channel1Selectable
        {
            get { return _channel1Selectable; }
            set
            {
                SetProperty(ref _channel1Selectable, value);
            }
        }

        private bool _channel2Selectable;
        public bool Channel2Selectable
        {
            get { return _channel2Selectable; }
            set
            {
                SetProperty(ref _channel2Selectable, value);
            }
        }

        private Visibility _applySettingVisible;
        public Visibility ApplySettingVisible
        {
            get
            {
                // Every evaluation of the getter reads EXTENSION_SIZE from the device. On a sensor
                // page, a value other than 0xFFFF shows the control outright. Otherwise it is
                // shown only for a selected sensor with parameters or with more than one range.
                ushort status = 0;
                DeviceVM.Proxy.Read(SS_Modbus_ZW_Extension_Register.EXTENSION_SIZE, out status, 0, 0);
                if (status != (ushort)0xFFFF && isSensorType)
                {
                    return Visibility.Visible;
                }

                SensorViewModel s = SelectedConfigurableViewModel as SensorViewModel;
                if (s != null)
                {
                    _applySettingVisible = (s != null && (s._parameters?.Count > 0 || s?.SensorRangeCount > 1)) ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    _applySettingVisible = Visibility.Collapsed;
                }
                return _applySettingVisible;
            }
            set
            {
                // The value is stored and change notification is raised, but the getter recomputes
                // its result instead of returning the stored field.
                SetProperty(ref _applySettingVisible, value);
            }
        }

        [Browsable(false)]
        public bool Refreshed
        {
            get { return refreshed; }
            set
            {
                SetProperty(ref refreshed, value);
            }
        }

        public bool DeviceUpdated
        {
            get { return deviceUpdated; }
            set
            {
                SetProperty(ref deviceUpdated, value);
            }
        }

        private bool _calibrator = false;
        public bool Calibrator
        {
            get { return _calibrator; }
            set
            {
                SetProperty(ref _calibrator, value);
            }
        }

        private ObservableCollection<ConfigurableViewModel> _ios = new ObservableCollection<ConfigurableViewModel>();
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(3)]
        [Description("Channel 2 has 2 wires")]
        public ObservableCollection<ConfigurableViewModel> IOs
        {
            get { return _ios; }
            set
            {
                SetProperty(ref _ios, value);
            }
        }

        private ConfigurableViewModel _selectedConfigurableViewModel;
        public ConfigurableViewModel SelectedConfigurableViewModel
        {
            get
            {
                return _selectedConfigurableViewModel;
            }
            set
            {
                SetProperty(ref _selectedConfigurableViewModel, value);
                if (SelectedConfigurableViewModel != null)
                {
                    // IndexOf gives -1 if the item is not in _ios.
                    _selectedIndex = _ios.IndexOf(SelectedConfigurableViewModel);
                    SelectedConfigurableViewModel?.RefreshDynamicProperties();

                    // Only sensor entries update Calibrator and ApplySettingVisible; selecting an
                    // output leaves both as they were.
                    SensorViewModel s = SelectedConfigurableViewModel as SensorViewModel;
                    if (s != null)
                    {
                        Calibrator = s.IsCalibration();
                        ApplySettingVisible = (s?.SensorRangeCount > 1) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
            }
        }

        public override bool RefreshDynamicProperties()
        {
            return (SelectedConfigurableViewModel == null) ? false : SelectedConfigurableViewModel.RefreshDynamicProperties();
        }

        internal int GetSensorIndex()
        {
            return _selectedIndex;
        }

        public SensorConfigureViewModel(DeviceViewModel vm, IOCategory category, Action<bool> ioCallback) : base(vm)
        {
            Channel1 = new ObservableCollection<ObjectCodeName>();
            Channel2 = new ObservableCollection<ObjectCodeName>();
            Refreshed = true;
            ioUpdated = ioCallback;
            // Only IOCategory.Input gives a sensor page; every other category builds an output
            // page.
            isSensorType = category.Equals(IOCategory.Input) ? true : false;

            // The IO list must exist before the alarm or control indicators can be set on its
            // entries.
            EnumerateIOs();
            UpdateFunctionControlStatus();
        }

        private void EnumerateIOs()
        {
            _ios.Clear();
            Channel1.Clear();
            Channel2.Clear();

            var vm = DeviceVM as SmartSensorDeviceViewModel;

            // Reads the channel list starting at register 61600. A null or empty result leaves
            // Channel1, Channel2 and the IO list empty.
            byte[] data = DeviceVM.Proxy.ReadToEnd(61600, 256, String_Escape_Codes.ENDOFLIST);
            if (data == null || data.Length == 0)
            {
                return;
            }

            // Keeps the text between the first and last byte as the reference that DeviceChanged
            // compares against.
            _currentDeviceChannelData = PeldenorEncoder.GetString(data, 1, data.Length - 2);

            string model = vm.DeviceAttributes.Where(qq => qq.Name.Equals("Model")).Select(ss => ss.Name).FirstOrDefault();
            // With no Model attribute, Type and vm.Model are filled from the start of data.
            // _device is assigned directly, so no change notification for Type is raised.
            if (string.IsNullOrEmpty(model))
            {
                _device = StringParser.ByteArrayToString(data, 1, (byte)0xFC);
                vm.Model = _device;
            }

            DeviceName = vm.ReadDeviceName();

            // Example: data of length 10 with the first 0xFC at index 4 gives len 6. Bytes 5
            // through 9 fill channelData[0..4], and channelData[5] stays 0. If no 0xFC exists, idx
            // is -1 and the whole array is copied with one trailing 0.
            int idx = Array.IndexOf(data, (byte)0xFC);
            int len = data.Length - idx;

            byte[] channelData = new byte[len];
            Array.Copy(data, (idx + 1), channelData, 0, (len - 1));     // -1 due to the ending NULL char removal

            StringParser.SmartSensorDeviceListByteArrayToChannelObjects(channelData, Channel1, Channel2, _options);
            SetIOOptions(vm);
        }

        private void SetIOOptions(SmartSensorDeviceViewModel vm)
        {
            ushort status = 0;
            // The high byte selects the current option; for example, 0x0203 selects _options[2].
            // An index past the end of _options skips channel selection and the IO rebuild.
            DeviceVM.Proxy.Read(ChannelSetupRegister, out status, 0, 0);

            byte val = (byte)((status) >> 8);
            if (val < _options.Count())
            {
                // An option such as "A/B" gives the codes for channel 1 and channel 2, and a
                // missing part becomes "No available". A code not found in its collection falls
                // back to the collection's first item, or to null when the collection is empty.
                string[] options = _options[val].Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                string chan1 = options.Count() > 0 ? options[0] : "No available";
                string chan2 = options.Count() > 1 ? options[1] : "No available";

                // The backing fields are assigned directly because the property setters call
                // UpdateChannel, which writes to the device and may prompt the user.
                _selectedChannel1 = Channel1?.Where(qq => qq.Code.Equals(chan1)).FirstOrDefault();
                _selectedChannel2 = Channel2?.Where(ll => ll.Code.Equals(chan2)).FirstOrDefault();

                _selectedChannel1 = (_selectedChannel1 == null) ? (Channel1?.Count > 0 ? Channel1[0] : null) : _selectedChannel1;
                _selectedChannel2 = (_selectedChannel2 == null) ? (Channel2?.Count > 0 ? Channel2[0] : null) : _selectedChannel2;

                // Channel 2 is never selectable; channel 1 is selectable only on a sensor page
                // with a selection.
                Channel1Selectable = (SelectedChannel1 == null) ? false : (isSensorType ? true : false);
                Channel2Selectable = false;

                EnumerateZWEDIOs(vm);
            }

            // Restores the previous selection by index. If the rebuilt list is too short, the
            // selection is left unchanged.
            if (_ios.Count > _selectedIndex)
            {
                SelectedConfigurableViewModel = _ios[_selectedIndex];
            }
        }

        private bool EnumerateZWEDIOs(SmartSensorDeviceViewModel vm)
        {
            // Clears this page's list and the device view model's current collections before
            // rebuilding them.
            IOs.Clear();

            vm.CurrentOutputs?.Clear();
            vm.CurrentSensors?.Clear();
            vm.DeviceInputData?.Clear();
            vm.DeviceLiveDataCollection?.Clear();

            ushort data;
            vm.Proxy.Read(SS_Modbus_Register.NUMBEROFIO, out data, 0, 0);
            // NUMBEROFIO packs both counts, with sensors in the high byte and outputs in the low
            // byte; 0x0302 gives three sensors and two outputs.
            vm.NumSensors = (data >> 8);
            vm.NumOutputs = (data & 0xff);

            if (isSensorType)
            {
                for (int i = 0; i < vm.NumSensors; ++i)
                {
                    SensorViewModel svm = new SensorViewModel(vm, i, i);
                    IOs.Add(svm);
                }
            }
            else
            {
                for (int i = 0; i < vm.NumOutputs; ++i)
                {
                    OutputViewModel svm = new OutputViewModel(vm, i);
                    IOs.Add(svm);
                }
            }
            // Always true; RefreshIOs stores the result in Refreshed.
            return true;
        }

        internal async Task UpdateChannel(bool refresh = false)
        {
            // With neither channel selected, only a debug line is logged.
            if (SelectedChannel1 == null && SelectedChannel2 == null)
            {
                DeviceVM.UILogger.LogDebug("UpdateChannel", "No channel is selected");
                return;
            }

            var vm = DeviceVM as SmartSensorDeviceViewModel;
            // If function blocks exist, the user is asked before the input type changes; refresh
            // set to true skips the prompt. Answering No returns without any device write.
            // Answering Yes clears the blocks and resets the indicators.
            if (!refresh && vm.ProgramManager.FunctionBlockList.Count > 0)
            {
                var result = MessageBox.Show("Found existing configuration(s) of alarms or controls.  They will be removed after changing the input type.  Do you want to proceed?", "Update Sensor Inputs", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.No)
                {
                    return;
                }

                if (!vm.ProgramManager.ClearAllBlocks())
                {
                    DeviceVM.UILogger.LogDebug("UpdateChannel", "Failed to clear all function blocks during the input type change.");
                }

                // With reset, alarm counts become 0 and every output is marked available for
                // control, without consulting the cleared blocks.
                UpdateHasAlarm(true);
                UpdateHasOutputControl(true);
            }

            DeviceVM.UILogger.LogDebug("UpdateChannel", "-------------");

            // Builds the key looked up in _options: channel 1's code alone when channel 2 has no
            // selection, otherwise both trimmed codes joined by '/', so "A" and "B" give "A/B". A
            // key not in _options gives -1, which makes the written high byte 0xFF.
            string channel = SelectedChannel2 == null ? (SelectedChannel1?.Code + "") : (SelectedChannel1?.Code.Trim() + "/" + SelectedChannel2?.Code.Trim());
            int number = _options.IndexOf(channel);

            // Marks the page as not refreshed so that the timer ticks poll the device and rebuild,
            // and tells the owner through ioUpdated.
            Refreshed = false;
            ioUpdated(Refreshed);

            await Task.Factory.StartNew(() =>
            {
                lock (sensorObj)
                {
                    DeviceVM.DeviceLiveDataCollection.Clear();
                }
                ushort data;
                // Read-modify-write keeps the register's low byte and replaces only the high byte
                // with the option index. Then 6 is written to TriggerRegister.
                DeviceVM.Proxy.Read(ChannelSetupRegister, out data, 0, 0);
                data = (ushort)((number << 8) | (0xff & data));
                DeviceVM.Proxy.Write(ChannelSetupRegister, data, 0);
                DeviceVM.Proxy.Write(TriggerRegister, (ushort)6, 0);
            });

            // The timer starts only after the writes have finished, so the first poll follows the
            // trigger.
            StartTimer();
        }

        public async void SaveSettings()
        {
            var parent = DeviceVM as SmartSensorDeviceViewModel;
            SensorViewModel svm = SelectedConfigurableViewModel as SensorViewModel;

            // Pauses the global device data refresh until the selected branch finishes. Each
            // branch first sets Refreshed to false, so the page shows not refreshed until the
            // result arrives.
            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = true;
            // The cases are checked in order. A sensor page on ED or ED_A hardware power-resets
            // and refreshes. A sensor with more than one range refreshes the device. A sensor with
            // parameters waits 2 seconds, applies them, then power-resets. Otherwise only the
            // pause flag is toggled.
            if (isSensorType && (parent.HardwareType == (ushort)SS_Base_Module_Types.ED_HARDWARE || parent.HardwareType == (ushort)SS_Base_Module_Types.ED_A_HARDWARE))
            {
                Refreshed = false;
                Refreshed = await parent.ResetAndRefresh(SmartSensor_Triggers.POWER_RESET);
            }
            else if (svm?.SensorRangeCount > 1)
            {
                Refreshed = false;
                Refreshed = DeviceVM.RefreshDevice();
            }
            else if (svm?._parameters?.Count > 0)
            {
                Refreshed = false;
                await Task.Delay(2000);

                await svm.ApplyParameters();
                Refreshed = await parent.ResetAndRefresh(SmartSensor_Triggers.POWER_RESET);
            }
            PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = false;
        }

        public void Calibrate()
        {
            try
            {
                // Modal calibration dialog owned by the main window; its view model closes it
                // through the callback. Errors from creating or showing it are logged and
                // swallowed.
                CalibrationWindow win = new CalibrationWindow();
                win.DataContext = new CalibrationWindowViewMode(DeviceVM, () => {
                    win.Close();
                });
                win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
            }
            catch (Exception e)
            {
                DeviceVM.UILogger.LogError("Calibrate", "Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
            }
        }

        /// <summary>
        /// Runs as the timer callback on a thread pool thread every 400 ms while the timer is
        /// active, so ticks can overlap. Live recording and the global refresh are paused for each
        /// tick and restored in finally, which also recomputes the indicators.
        /// </summary>
        public async void ApplyIOChange(object stateObj)
        {
            try
            {
                DeviceVM.RecordingLive = false;
                PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = true;

                bool ret = await RefreshIOs(stateObj);
                // The RefreshIOs result is both stored in Refreshed and tested; a true result
                // cancels the token and stops the timer.
                if (Refreshed = ret)
                {
                    _tokenSource.Cancel();
                    await StopTimer(stateObj);
                }
            }
            catch (ObjectDisposedException)
            {
                // Reading Token from a CancellationTokenSource after ResetTimer has disposed it
                // throws this exception, which is logged as completion.
                DeviceVM.UILogger.LogInformation("ApplyIOChange", "Done");
            }
            catch (Exception e)
            {
                DeviceVM.UILogger.LogError("ApplyIOChange", "Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
            }
            finally
            {
                PeldenorSFGlobalSettings.Instance.DeviceRefreshDataPause = false;
                UpdateFunctionControlStatus();
                DeviceVM.RecordingLive = true;
            }
        }

        private async Task<bool> RefreshIOs(object stateObj)
        {
            // Runs on the UI thread and does nothing if Refreshed is already set. Otherwise it
            // rebuilds the IOs, refreshes the data, selects the first entry, replaces Status and
            // reports the result through ioUpdated.
            Action act = () =>
            {
                if (Refreshed)
                {
                    return;
                }

                var parent = DeviceVM as SmartSensorDeviceViewModel;
                Refreshed = EnumerateZWEDIOs(parent);
                DeviceVM.RefreshData();

                if (_ios.Count > 0)
                {
                    SelectedConfigurableViewModel = _ios[0];
                    UpdateFunctionControlStatus();
                }
                DeviceVM.Status = new SmartSensorStatusViewModel(parent);
                ioUpdated(Refreshed);
            };

            // status starts at 0 and is captured by the lambda, so the register value read inside
            // the task is visible to the check below.
            ushort status = 0;
            if (!Refreshed)
            {
                Refreshed = await Task.Run(async () =>
                {
                    if (Refreshed)
                    {
                        return true;
                    }

                    // With checkCount, StopTimer counts this tick and returns true once 30 ticks
                    // have been counted, stopping the timer. At 400 ms per tick that is about 12
                    // seconds after StartTimer.
                    Refreshed = await StopTimer(stateObj, true);

                    if ((status & 0x2000) == 0)
                    {
                        DeviceVM.Proxy.Read(StatusRegister, out status, 0, 0);
                    }
                    else
                    {
                        Refreshed = true;
                        _tokenSource.Token.ThrowIfCancellationRequested();
                    }
                    return Refreshed;
                }, _tokenSource.Token);
            }

            // When bit 0x2000 of the status is set, the timer is stopped and the rebuild is
            // dispatched. StopTimer without counting returns true only if 30 ticks were already
            // counted, so below that Refreshed stays false and act does the rebuild.
            if ((status & 0x2000) != 0)
            {
                _tokenSource.Cancel();
                Refreshed = await StopTimer(stateObj, false);

                try
                {
                    await Application.Current.Dispatcher.BeginInvoke(act);
                }
                catch (OperationCanceledException)
                {
                    DeviceVM.UILogger.LogInformation("ApplyIOChange", "Done");
                }
                catch (Exception e)
                {
                    DeviceVM.UILogger.LogError("ApplyIOChange", "Exception: \r\n" + e?.Message + "\r\n" + e?.StackTrace);
                }
            }

            return Refreshed;
        }

        public override void Dispose()
        {
            // Disposes only the token source.
            _tokenSource?.Dispose();
        }

        #region Watchdog timer

        private void StartTimer()
        {
            // The timer fires at once (due time 0) and then every 400 ms, passing a new TimerState
            // with Counter at 0 to ApplyIOChange.
            _tokenSource = new CancellationTokenSource();

            TimerState state = new TimerState { Counter = 0 };
            _timer = new System.Threading.Timer(new TimerCallback(ApplyIOChange), state, 0, 400);
        }

        private async Task<bool> StopTimer(object stateObj, bool checkCount = false)
        {
            // Returns state.Counter >= 30 whichever branch ran; without checkCount the timer is
            // stopped but the tick is not counted. For example, the 29th counted call returns
            // false, and the 30th stops the timer and returns true.
            TimerState state = stateObj as TimerState;
            await Task.Run(() =>
            {
                if (!checkCount)
                {
                    ResetTimer();
                    return true;
                }

                Interlocked.Increment(ref state.Counter);
                DeviceVM.UILogger.LogDebug("StopTimer", $"{state.Counter}");
                if (state.Counter >= 30)
                {
                    ResetTimer();
                    return true;
                }

                return false;
            });

            return state.Counter >= 30 ? true : false;
        }

        private void ResetTimer()
        {
            // Change(Infinite, Infinite) stops further ticks without disposing the timer. The
            // token source is cancelled and disposed only if no cancellation was requested before.
            // ApplyIOChange and RefreshIOs cancel before stopping, so on those paths the source
            // lives on until Dispose.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
            if (!_tokenSource.IsCancellationRequested)
            {
                _tokenSource.Cancel();
                _tokenSource.Dispose();
            }
        }

        public void ForceRefresh()
        {
            DeviceVM.Init();
        }

        private async void DoDeviceWatch(object state)
        {
            // The state must be a CancellationTokenSource. When DeviceChanged reports new channel
            // data, the page is re-enumerated on the UI thread and the source is cancelled.
            CancellationTokenSource token = (CancellationTokenSource)state;
            DeviceUpdated = await DeviceChanged(state);

            if (!DeviceUpdated)
            {
                try
                {
                    await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        EnumerateIOs();
                        DeviceUpdated = true;
                        token.Cancel();
                    }), token);
                }
                catch (ObjectDisposedException)
                {
                    DeviceUpdated = true;
                }
                catch (Exception) { }
            }
        }

        private Task<bool> DeviceChanged(object state)
        {
            CancellationTokenSource token = (CancellationTokenSource)state;
            return Task.Run(() =>
            {
                try
                {
                    // Re-reads the same list as EnumerateIOs. An empty read or any exception
                    // counts as unchanged. A change is reported only when the stored text is
                    // non-empty and differs; the stored text is then replaced under the lock and
                    // the source is cancelled.
                    byte[] data = DeviceVM.Proxy.ReadToEnd(61600, 256, String_Escape_Codes.ENDOFLIST);
                    if (data == null || data.Length == 0)
                    {
                        return true;
                    }

                    string channel = PeldenorEncoder.GetString(data, 1, data.Length - 2);
                    if (!string.IsNullOrEmpty(_currentDeviceChannelData) && !_currentDeviceChannelData.Equals(channel))
                    {
                        lock (sensorObj)
                        {
                            _currentDeviceChannelData = PeldenorEncoder.GetString(data, 1, data.Length - 2);
                        }

                        DeviceVM.UILogger.LogDebug("DeviceChanged", "Current device channel: " + _currentDeviceChannelData);
                        token.Cancel();

                        return false;
                    }
                }
                catch (ObjectDisposedException)
                {
                    DeviceUpdated = true;
                }
                catch (Exception) { }

                return true;
            });
        }
        #endregion

        internal void UpdateFunctionControlStatus()
        {
            // A sensor page refreshes the alarm indicators; an output page refreshes the control
            // indicators.
            if (isSensorType)
            {
                UpdateHasAlarm();
            }
            else
            {
                UpdateHasOutputControl();
            }
        }

        #region IO Alarm

        internal void InvokeAlarmEditor()
        {
            // Ensures that a ProgramManager exists. An existing one with no user-defined
            // parameters gets a new list from CreateUserParameterList.
            var vm = DeviceVM as SmartSensorDeviceViewModel;

            if (vm.ProgramManager == null)
            {
                vm.ProgramManager = new ProgramManager(DeviceVM);
            }
            else if (vm.ProgramManager.UserDefinedParameters.Count == 0)
            {
                vm.ProgramManager.UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList();
            }

            // Alarms are looked up by _selectedIndex, the selected entry's position in IOs.
            IList<IFunctionBlock> alarms = vm.ProgramManager.FunctionAlarmsBySensor(_selectedIndex);
            IList<int> controls = vm.ProgramManager.GetControlFunctionBlocks();

            SensorAlarmWindowView win = new SensorAlarmWindowView();
            // The first callback closes without changes. The second applies the returned blocks
            // through AddDefinedFunctions and then closes.
            SensorAlarmWindowViewModel svm = new SensorAlarmWindowViewModel(DeviceVM, vm.ProgramManager.FunctionBlockList, alarms, vm.ProgramManager.UserDefinedParameters, controls, () => {
                win.Close();
            }, blockList => {
                AddDefinedFunctions(blockList);
                win.Close();
            });

            win.DataContext = svm;
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        private void AddDefinedFunctions(IList<IFunctionBlock> blockList)
        {
            var vm = DeviceVM as SmartSensorDeviceViewModel;

            // Non-alarm blocks are kept, and the list is rebuilt with the dialog's blocks first
            // and the kept blocks after them. Alarm blocks not returned by the dialog are
            // therefore dropped.
            IList<IFunctionBlock> outputBlocks = new List<IFunctionBlock>();
            foreach (IFunctionBlock block in vm.ProgramManager.FunctionBlockList)
            {
                if (!block.FunctionType.Equals(SmartSensor_BlockType.ALARM))
                {
                    outputBlocks.Add(block);
                }
            }

            vm.ProgramManager.FunctionBlockList = new List<IFunctionBlock>();

            // The user parameter list is built fresh from every block added and is written
            // together with the block list.
            IList<UserParameter> uList = SmartSensorFunctionHelper.CreateUserParameterList();
            if (blockList.Count > 0)
            {
                foreach (IFunctionBlock block in blockList)
                {
                    vm.ProgramManager.FunctionBlockList.Add(block);
                    SmartSensorFunctionHelper.UpdateUserParameters(uList, block);
                }
            }

            foreach (IFunctionBlock block in outputBlocks)
            {
                for (int kk = 0; kk < block.ParameterList.Count; kk++)
                {
                    // In kept blocks, a parameter whose display name starts with High or Low
                    // becomes a placeholder named P plus ToParameterIndex of its position, with
                    // the value NaN.
                    if (block.ParameterList[kk].FoundDisplayNamePrefixMatched("High") || block.ParameterList[kk].FoundDisplayNamePrefixMatched("Low"))
                    {
                        block.ParameterList[kk] = new UserParameter { Name = $"P{PeldenorIOUtils.ToParameterIndex(kk)}", DisplayName = $"P{PeldenorIOUtils.ToParameterIndex(kk)}", Value = float.NaN, ObjectIndex = kk };
                    }
                }

                vm.ProgramManager.FunctionBlockList.Add(block);
                SmartSensorFunctionHelper.UpdateUserParameters(uList, block as ControlFunctionBlock);
            }

            vm.ProgramManager.WriteUserParameters(uList);
            vm.ProgramManager.WriteFunctionBlock();

            UpdateHasAlarm();
            UpdateHasOutputControl();
        }

        internal void UpdateHasAlarm(bool reset = false)
        {
            var vm = DeviceVM as SmartSensorDeviceViewModel;

            // Entries are filtered by HasSensor, and position i in the filtered list is the sensor
            // index passed to FunctionAlarmsBySensor and SetHasAlarm. With reset, every count is
            // 0. Without a ProgramManager, nothing changes.
            List<SensorViewModel> ios = IOs.Where(qq => qq.HasSensor == true).Cast<SensorViewModel>().ToList();
            for (int i = 0; i < ios.Count; ++i)
            {
                if (vm.ProgramManager != null)
                {
                    int cnt = reset ? 0 : vm.ProgramManager.FunctionAlarmsBySensor(i).Count;
                    ios[i].SetHasAlarm(cnt, i);
                }
            }
        }
        #endregion

        #region Control

        public void InvokeControlEditor()
        {
            if (deleting)
            {
                deleting = false;
                return;
            }

            var vm = DeviceVM as SmartSensorDeviceViewModel;
            if (vm.ProgramManager == null)
            {
                vm.ProgramManager = new ProgramManager(DeviceVM);
            }
            else if (vm.ProgramManager.UserDefinedParameters.Count == 0)
            {
                vm.ProgramManager.UserDefinedParameters = SmartSensorFunctionHelper.CreateUserParameterList();
            }

            // An existing control on the selected output opens the edit dialog. If the output is
            // also available for a new control, the add dialog follows once
            // UserParameterAvailableSize passes with 2, so both dialogs can open one after the
            // other.
            if (vm.ProgramManager.FunctionControlHasOutput(_selectedIndex))
            {
                ControlCRUDDialog(vm, false);
            }
            if (vm.ProgramManager.FunctionAvailableControlOutput(_selectedIndex))
            {
                if (SmartSensorFunctionHelper.UserParameterAvailableSize(vm.ProgramManager.UserDefinedParameters, 2))
                {
                    ControlCRUDDialog(vm, true);
                }
                else
                {
                    MessageBox.Show("Device storage is exceeded.  No new control is allowed.  Please remove the unused controls if a new control is needed.", "Control Editor", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        private void ControlCRUDDialog(SmartSensorDeviceViewModel vm, bool add)
        {
            if (deleting)
            {
                deleting = false;
                return;
            }

            // Add mode passes a null block; edit mode passes the existing block for the selected
            // output.
            win = new SmartSensorControlWindowView();
            SmartSensorControlWindowViewModel svm = null;
            if (add)
            {
                svm = new SmartSensorControlWindowViewModel(DeviceVM, () => {
                    win.Close();
                    deleting = false;
                }, (block, toAdd) => {
                    CRUDControlFunction(block, add);
                }, null, vm.ProgramManager.UserDefinedParameters);
            }
            else
            {
                svm = new SmartSensorControlWindowViewModel(DeviceVM, () => {
                    win.Close();
                    deleting = false;
                }, (block, toAdd) => {
                    CRUDControlFunction(block, add);
                }, vm.ProgramManager.FunctionControlByOutput(_selectedIndex), vm.ProgramManager.UserDefinedParameters);
            }

            win.DataContext = svm;
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }

        private void CRUDControlFunction(IFunctionBlock block, bool toAdd)
        {
            var vm = DeviceVM as SmartSensorDeviceViewModel;
            // A fresh parameter list is filled from the block and written along with the block
            // list.
            IList<UserParameter> uList = SmartSensorFunctionHelper.CreateUserParameterList();

            if (toAdd)
            {
                vm.ProgramManager.FunctionBlockList.Add(block);
                SmartSensorFunctionHelper.UpdateUserParameters(uList, block);
            }
            else
            {
                SmartSensorFunctionHelper.UpdateUserParameters(uList, block as ControlFunctionBlock);

                // A block with function words is updated. An empty word list means delete:
                // deleting is set and the block is removed by output index. If no control block
                // remains, SP and DBND parameters become NaN placeholders.
                if (block.FunctionWordList.Count > 0)
                {
                    vm.ProgramManager.UpdateFunctionBlockByOutput(block);
                }
                else
                {
                    deleting = true;
                    vm.ProgramManager.RemoveFunctionBlockByOutput(block.BlockOutputIndex);

                    if (vm.ProgramManager.GetAllControlFunctionBlocks()?.Count == 0)
                    {
                        for (int kk = 0; kk < uList.Count; kk++)
                        {
                            if (uList[kk].FoundDisplayNamePrefixMatched("SP") || uList[kk].FoundDisplayNamePrefixMatched("DBND"))
                            {
                                uList[kk] = new UserParameter { Name = $"P{PeldenorIOUtils.ToParameterIndex(kk)}", DisplayName = $"P{PeldenorIOUtils.ToParameterIndex(kk)}", Value = float.NaN, ObjectIndex = kk };
                            }
                        }
                    }
                }
            }

            vm.ProgramManager.WriteUserParameters(uList);
            vm.ProgramManager.WriteFunctionBlock();

            UpdateFunctionControlStatus();

            // DataContext is cleared before the window closes.
            win.DataContext = null;
            win.Close();
        }

        internal void UpdateHasOutputControl(bool reset = false)
        {
            var vm = DeviceVM as SmartSensorDeviceViewModel;

            // An output page takes its outputs from IOs. When IOs holds none, the device's
            // CurrentOutputs are used.
            List<OutputViewModel> outputs = IOs.Where(qq => qq.HasSensor == false).Cast<OutputViewModel>().ToList();
            if (outputs.Count > 0)
            {
                SetOutputControlStatus(vm, outputs, reset);
                return;
            }

            if (vm?.CurrentOutputs?.Count > 0)
            {
                SetOutputControlStatus(vm, vm.CurrentOutputs, reset);
            }
        }

        private void SetOutputControlStatus(SmartSensorDeviceViewModel vm, List<OutputViewModel> outputs, bool reset)
        {
            // For each output index i, an output used by an alarm gets HasControl false. Otherwise
            // a controlled output gets colour 1 and an available one colour 0; when both hold,
            // colour 0 wins because it is set last. When neither holds, HasControl is left
            // unchanged.
            for (int i = 0; i < outputs.Count; ++i)
            {
                if (vm?.ProgramManager != null)
                {
                    if (reset)
                    {
                        ResetOutputBlockStatus(vm, outputs);
                    }
                    else
                    {
                        if (vm.ProgramManager.FunctionAlarmsHasOutput(i))
                        {
                            outputs[i].HasControl = false;
                        }
                        else
                        {
                            if (vm.ProgramManager.FunctionControlHasOutput(i))
                            {
                                outputs[i].HasControl = true;
                                outputs[i].SetHasControlColor(1, i);
                            }

                            if (vm.ProgramManager.FunctionAvailableControlOutput(i))
                            {
                                outputs[i].HasControl = true;
                                outputs[i].SetHasControlColor(0, i);
                            }
                        }
                    }
                }
            }
        }

        private void ResetOutputBlockStatus(SmartSensorDeviceViewModel vm, List<OutputViewModel> outputs)
        {
            // Marks every output as available for control, the same state as the available branch
            // above.
            for (int i = 0; i < outputs.Count; ++i)
            {
                if (vm?.ProgramManager != null)
                {
                    outputs[i].HasControl = true;
                    outputs[i].SetHasControlColor(0, i);
                }
            }
        }
        #endregion
    }
}
