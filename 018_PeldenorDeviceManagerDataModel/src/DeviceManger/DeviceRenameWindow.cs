using Peldenor.UISupport;
using System;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// The text dialog (StringUpdateWindow) asking for a new device name; OK renames the device.
    /// </summary>
    public class DeviceRenameWindow : StringUpdateWindow
    {
        private readonly DeviceViewModel _dvm;

        public DeviceRenameWindow(DeviceViewModel dvm)
        {
            _dvm = dvm;
            Title = "Rename " + dvm.DeviceID;
            Value = dvm.ModelName;
            Closed += OnClosed;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            var name = Value?.Trim();
            if (DialogResult != true || string.IsNullOrEmpty(name) || name == _dvm.ModelName)
                return;

            // The workspace renames its selected device, the one this dialog was opened for.
            (App.Container?.DataContext as WorkspaceViewModel)?.DeviceRename(name);
        }
    }
}
