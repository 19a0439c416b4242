/*
 * Holds a ChannelData value plus peak and valley text and a foreground color for binding, with
 * every setter going through the ViewModel base's SetProperty.
 */
using Peldenor.UISupport;


namespace Peldenor.Configuration.Platinum
{
    public class SystemData : ViewModel
    {
        private ChannelData _systemValue;
        private string _peakValue;
        private string _valleyValue;

        public ChannelData SystemValue
        {
            get => _systemValue;
            set => SetProperty(ref _systemValue, value);
        }

        /// <summary>
        /// A new instance already reports "White" before any assignment.
        /// </summary>
        private string _foregroundColor = "White";

        public string ForegroundColor
        {
            get => _foregroundColor;
            set => SetProperty(ref _foregroundColor, value);
        }

        public string PeakValue
        {
            get => _peakValue;
            // Passes the property name as an explicit string, so renaming PeakValue means updating
            // this literal too.
            set => SetProperty(ref _peakValue, value, "PeakValue");
        }

        public string ValleyValue
        {
            get => _valleyValue;
            set => SetProperty(ref _valleyValue, value, "ValleyValue");
        }
    }
}
