using Peldenor.Log;
using Peldenor.Sensor;
using System.Windows;
using System.Windows.Controls;
using static Peldenor.Sensor.Library;
using Setting = Peldenor.Sensor.Setting;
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
            InitializeComponent();
        }
    }
}
