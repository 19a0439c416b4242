/*
 * Window hosting the PID settings, whose DataContext is cast to CN6xxPIDViewModel by every handler
 * that uses it. Closing by the button or unloading disposes that view model, which stops its
 * polling timer. Any value change in the general settings grid recomputes which ramp/soak segments
 * are editable.
 */
using Peldenor.Configuration.CN6xx;
using Peldenor.UISupport;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Peldenor.CN6xx
{
    /// <summary>
    /// Interaction logic for CN6xxPidWindow.xaml
    /// </summary>
    public partial class CN6xxPIDWindow : Window
    {
        CN6xxDeviceViewModel _deviceVM;

        public CN6xxPIDWindow(CN6xxDeviceViewModel vm)
        {
            _deviceVM = vm;
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (_deviceVM == null) return;
        }


        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ((CN6xxPIDViewModel)this.DataContext).Dispose();
        }

        /// <summary>
        /// Disposes the view model before closing, so its timer stops polling the device as the
        /// window closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((CN6xxPIDViewModel)this.DataContext).Dispose();
            this.Close();
        }

     
        /// <summary>
        /// Editing NumberSegments in this grid changes which segments UpdatePidSegments marks
        /// read-only.
        /// </summary>
        private void pidGeneralSettings_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            (this.DataContext as CN6xxPIDViewModel).UpdatePidSegments();
        }
    }

}
