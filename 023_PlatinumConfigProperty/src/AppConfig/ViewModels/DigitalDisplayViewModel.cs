/*
 * Holds three bindable strings (two prefixes and a main value) that are set only through
 * SetProperty. Nothing here touches the device.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Digital viewmodel
    /// </summary>
    public class DigitalDisplayViewModel : ViewModel 
    {
        /// <summary>
        /// Prefix1 
        /// </summary>
        private string _prefix1;
        public string Prefix1
        {
            get { return _prefix1; }
            set { SetProperty(ref _prefix1, value); }
        }

        /// <summary>
        /// Prefix2
        /// </summary>
        private string _prefix2;
        public string Prefix2
        {
            get { return _prefix2; }
            set { SetProperty(ref _prefix2, value); }
        }

        /// <summary>
        /// main text
        /// </summary>
        private string _mainText;
        public string MainText
        {
            get { return _mainText; }
            set { SetProperty(ref _mainText, value); }
        }

        /// <summary>
        /// constructor
        /// </summary>
        public DigitalDisplayViewModel()
        {
            // The constructor fills in fixed sample text through the property setters rather than
            // the fields, so the normal SetProperty path runs.
            Prefix1 = "S1";
            Prefix2 = "Valley";
            MainText = "333.18";
        }
    }
}
