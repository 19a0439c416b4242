/*
 * Hosts the firmware update option dialog and forwards its Confirm and Cancel clicks to the
 * FwUpdateOptionWindowViewModel set as DataContext. If DataContext is any other type, the clicks
 * do nothing. Once the window is loaded, its native style loses the system menu, which also
 * removes the title-bar close box, so the buttons are the only way to close it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Firmware update option window shown without the system menu.
    /// </summary>
    public partial class FwUpdateOptionWindowView : Window
    {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x00080000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public FwUpdateOptionWindowView()
        {
            InitializeComponent();
            Loaded += FwUpdateOptionWindowView_Loaded;
        }

        private void FwUpdateOptionWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is read only in Loaded, after the native window exists.
            IntPtr hWnd = new WindowInteropHelper(this).Handle;
            // Only the WS_SYSMENU bit is cleared, so every other style the window had is kept.
            SetWindowLong(hWnd, GWL_STYLE, GetWindowLong(hWnd, GWL_STYLE) & ~WS_SYSMENU);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as FwUpdateOptionWindowViewModel)?.Confirm();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as FwUpdateOptionWindowViewModel)?.Cancel();
        }
    }
}
