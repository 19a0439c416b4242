/*
 * Holds three display strings, two prefixes and a main text, each kept in a private field and
 * written through the base SetProperty.
 */
namespace Peldenor.UISupport
{
    public class DigitalDisplayViewModel : ViewModel
    {
        private string _prefix1;
        private string _prefix2;
        private string _mainText;
        public string Prefix1
        {
            get { return _prefix1; }
            set { SetProperty(ref _prefix1, value); }
        }

        public string Prefix2
        {
            get { return _prefix2; }
            set { SetProperty(ref _prefix2, value); }
        }

        public string MainText
        {
            get { return _mainText; }
            set { SetProperty(ref _mainText, value); }
        }

        /// <summary>
        /// Sets every property to fixed sample values, so a new instance shows text before any
        /// caller assigns its own.
        /// </summary>
        public DigitalDisplayViewModel()
        {
            Prefix1 = "S1";
            Prefix2 = "Valley";
            MainText = "333.18";
        }
    }
}
