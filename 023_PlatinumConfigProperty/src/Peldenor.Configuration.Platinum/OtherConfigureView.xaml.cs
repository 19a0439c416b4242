/*
 * WPF user control whose code-behind only builds the layout defined in its XAML, with no state or
 * logic of its own.
 */
using Peldenor.Sensor;
using System.Windows;
using System.Windows.Controls;
using Peldenor.Sensor.CommLib;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// OtherConfigureView.xaml 的互動邏輯
    /// </summary>
    public partial class OtherConfigureView : UserControl
    {
        public OtherConfigureView()
        {
            // Loads the XAML markup, so named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
