/*
 * Records the user's choice about keeping the device's logged data before a firmware update, then
 * closes the window through the callback it was given. Confirm either asks for a CSV save path,
 * or, when saving is turned off, asks the user to accept losing the data. Cancel turns saving off.
 * After the window closes, callers read SaveLoggedDataVerified for the path, which is empty unless
 * saving is on and a path is set. NotSavingLoggedDataConfirmed tells them the user explicitly
 * agreed to lose the data.
 */
using Microsoft.Win32;
using Peldenor.UISupport;
using System;
using System.IO;
using System.Windows;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// The View-Model class for the firmware update option window.
    /// </summary>
    public class FwUpdateOptionWindowViewModel : ConfigurableViewModel
    {
        public FwUpdateOptionWindowViewModel(DeviceViewModel vm, Action closeCallback) : base(vm)
        {
            CloseIt = closeCallback;
            _ssvm = vm as SmartSensorDeviceViewModel;
        }

        private bool _isLoggedDataChecked = true;

        public string DeviceLoggedDataPath { get; set; }
        public bool IsLoggedDataChecked
        {
            get { return _isLoggedDataChecked; }
            set
            {
                // Turning saving off drops any path already chosen, so SaveLoggedDataVerified then
                // returns empty.
                if (value == false)
                    DeviceLoggedDataPath = string.Empty;

                SetProperty(ref this._isLoggedDataChecked, value);
            }
        }

        public void Confirm()
        {
            if (!IsLoggedDataChecked)
            {
                // No is the default button, and answering No returns without closing, so the user
                // can change the choice.
                if (MessageBox.Show("The device logged data will be removed after device firmware update.  \r\n\r\nAre you sure to proceed without saving the logged data?",
                "Stop", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return;
                }

                NotSavingLoggedDataConfirmed = true;
            }
            else
            {
                SaveFileDialog dlg = new SaveFileDialog()
                {
                    FileName = _ssvm.ModelName,
                    Title = "Device logged data file",
                    Filter = "(*.csv)|*.csv"
                };

                //checking if user perform save operation instead of CANCEL.
                if (dlg.ShowDialog().Value)
                {
                    // A path whose folder does not exist is stored as empty, and the window still
                    // closes. If the save dialog is cancelled, the earlier path is kept.
                    if (!Directory.Exists(Path.GetDirectoryName(dlg.FileName)))
                    {
                        DeviceLoggedDataPath = string.Empty;
                    }
                    else
                    {
                        DeviceLoggedDataPath = dlg.FileName;
                    }
                }
            }
            CloseIt();
        }

        public void Cancel()
        {
            IsLoggedDataChecked = false;
            DeviceLoggedDataPath = string.Empty;
            CloseIt();
        }

        public string SaveLoggedDataVerified()
        {
            if (!_isLoggedDataChecked || string.IsNullOrEmpty(DeviceLoggedDataPath))
                return string.Empty;
            else
                return DeviceLoggedDataPath;
        }

        Action CloseIt;
        SmartSensorDeviceViewModel _ssvm;
        internal bool NotSavingLoggedDataConfirmed = false;
    }
}
