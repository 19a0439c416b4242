/*
 * Sets up the communication window when it loads: it strips the system menu from the window style
 * and expands every property in the USB, Ethernet and Serial grids. After a value changes, that
 * grid's handler lays the grid out again and re-expands it, so its expandable settings objects
 * stay open.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace Peldenor.Configuration.Platinum
{
    public partial class CommunicationWindowView : Window
    {
        const int GWL_STYLE = -16;
        const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        public CommunicationWindowView()
        {
            InitializeComponent();
            Loaded += CommunicationWindowView_Loaded;
        }

        void CommunicationWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            // The window handle exists only once the window has been created, which is why this
            // runs in Loaded. Clearing WS_SYSMENU removes the title-bar system menu along with its
            // close button.
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);

            USBGrid.ExpandAllProperties();
            EthernetGrid.ExpandAllProperties();
            SerialGrid.ExpandAllProperties();
        }

        private void USBGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            USBGrid.UpdateLayout();
            USBGrid.ExpandAllProperties();
        }

        private void EthernetGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            EthernetGrid.UpdateLayout();
            EthernetGrid.ExpandAllProperties();
        }

        private void SerialGrid_PropertyValueChanged(object sender, Xceed.Wpf.Toolkit.PropertyGrid.PropertyValueChangedEventArgs e)
        {
            SerialGrid.UpdateLayout();
            SerialGrid.ExpandAllProperties();
        }

    }
}
