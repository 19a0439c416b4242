/*
 * A settings dialog that uses a SystemSettingViewModel as its data context. OK saves the settings
 * and, when a device list was given, refreshes each device's "Outputs" view and re-initializes the
 * selected device before closing. Cancel only closes.
 */
using Peldenor.UISupport;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// SystemSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SystemSettingWindow : Window
    {
        private SystemSettingViewModel _viewModel;
        private IList<DeviceViewModel> _dvms;
        private DeviceViewModel _selectedDvm;
        public SystemSettingWindow(DeviceViewModel dvm, IList<DeviceViewModel> dvms = null)
        {
            _selectedDvm = dvm;
            _dvms = dvms;
            // The view model reads the global settings here, so the dialog shows the values as
            // they are when it opens.
            _viewModel = new SystemSettingViewModel();
            DataContext = _viewModel;
            InitializeComponent();
        }

        private void Ok(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            // With no device list, only the save runs; the selected device is not re-initialized
            // either.
            if (_dvms != null)
            {
                foreach (var dvm in _dvms)
                {
                    // Takes the first configurable view named "Outputs"; devices without one are
                    // skipped.
                    var dynVm = dvm.DeviceConfigurableViewModels.Where(qq => qq.Name.Equals("Outputs")).FirstOrDefault();
                    if (dynVm != null)
                    {
                        dynVm.RefreshDynamicProperties();
                    }
                }
                _selectedDvm?.Init();
            }
            Close();
        }

        private void Cancel(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
