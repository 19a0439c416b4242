/*
 * View model for a busy indicator: a busy flag, header text, an integer progress value and two
 * background colours held as colour-name strings that start as "White". Each setter goes through
 * SetProperty, so bound views see every change.
 */
namespace Peldenor.UISupport
{
    public class ProgressDisplay : ViewModel
    {
        /// <summary>
        /// The header starts empty instead of null, so a bound text shows nothing until it is set.
        /// </summary>
        private string _progressHeader = string.Empty;

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public string ProgressHeader
        {
            get { return _progressHeader; }
            set { SetProperty(ref _progressHeader, value); }
        }

        private int _value;
        public int Value
        {
            get { return _value; }
            set { SetProperty(ref _value, value); }
        }

        private string _progressBarBackgroundColor = "White";
        public string ProgressBarBackgroundColor
        {
            get { return _progressBarBackgroundColor; }
            set { SetProperty(ref _progressBarBackgroundColor, value); }
        }

        private string _progressPanelgroundColor = "White";
        public string ProgressPanelgroundColor
        {
            get { return _progressPanelgroundColor; }
            set { SetProperty(ref _progressPanelgroundColor, value); }
        }
    }
}
