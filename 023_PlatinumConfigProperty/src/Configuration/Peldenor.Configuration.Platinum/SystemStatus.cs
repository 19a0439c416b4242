/*
 * Describes one status entry with a name, flag, index, tip and display color, each set through the
 * ViewModel base's SetProperty; its text form joins name and index.
 */
using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    public class SystemStatus : ViewModel
    {
        private string _name;
        private bool _status;
        private int _index;
        private string _tip;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        /// <summary>
        /// Reads "Silver" until a value is assigned.
        /// </summary>
        private string _displayColor = "Silver";

        public bool Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public string Tip
        {
            get => _tip;
            set => SetProperty(ref _tip, value);
        }

        public string DisplayColor
        {
            get => _displayColor;
            set => SetProperty(ref _displayColor, value);
        }

        public override string ToString()
        {
            // Joins the two with an underscore: Name "Pump" and Index 3 give "Pump_3", and a null
            // Name gives "_3".
            return string.Format("{0}_{1}", Name, Index);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
