namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Interaction logic for SmartSensorExtractView.xaml
    /// </summary>
    public partial class SmartSensorExtractView
    {
        public SmartSensorExtractView()
        {
            InitializeComponent();
        }
    }
}
