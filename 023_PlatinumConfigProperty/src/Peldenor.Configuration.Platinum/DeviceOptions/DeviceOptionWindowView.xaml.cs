/*
 * Code-behind for the device options window. Once loaded, it strips the system menu from the title
 * bar and expands every property in the display grid. After any value change in either grid, it
 * refreshes the layout and re-expands so nested objects stay open.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Interaction logic for DeviceOptionWindowView.xaml
    /// </summary>
    public partial class DeviceOptionWindowView : Window
    {
        
        public DeviceOptionWindowView()
        {
            InitializeComponent();
            Loaded += (sender, e) =>
            {
                // The window handle exists only once the window has been created, hence Loaded.
                // Clearing WS_SYSMENU removes the title-bar icon menu and close button.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

                DisplayPropertyGrid.ExpandAllProperties();

            };

        }
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        /// <summary>
        /// Standard Win32 values: the system-menu style bit, and the GWL_STYLE index for reading
        /// and writing window styles.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        private const int GWL_STYLE = -16;


        private void DisplayPropertyGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            DisplayPropertyGrid.UpdateLayout();
            DisplayPropertyGrid.ExpandAllProperties();
        }

        private void SafetyPropertyGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            SafetyPropertyGrid.UpdateLayout();
            SafetyPropertyGrid.ExpandAllProperties();
        }
    }
}
