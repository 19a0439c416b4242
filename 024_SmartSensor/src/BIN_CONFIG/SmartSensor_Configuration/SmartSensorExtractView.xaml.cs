/*
 * Code-behind for a WPF user control whose constructor loads its XAML markup from a pack resource
 * URI through a UISupport extension method.
 */
using Peldenor.UISupport;
using System.Windows.Controls;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for SmartSensorExtractView.xaml
    /// </summary>
    public partial class SmartSensorExtractView : UserControl
    {
        public SmartSensorExtractView()
        {
            this.LoadViewFromUri("/Peldenor.Configuration.SmartSensor;component/SmartSensorExtractView.xaml");
        }
    }
}
