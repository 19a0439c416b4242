/*
 * Holds the chosen input filter, the list of supported input types, and the selected TC, RTD,
 * thermistor and process range settings.
 */
using System.Collections.ObjectModel;
using Peldenor.Configuration.Platinum;
using Peldenor.UISupport;

namespace Peldenor.Platinum
{
    public class InputTypeViewModel : ViewModel
    {
        public InputFilter Filter { get; set; }

        /// <summary>
        /// This is a public field, not a property, and the constructor fills it with an empty
        /// collection.
        /// </summary>
        public ObservableCollection<InputTypes> SupportedInputTypes;
        public TC_Types TCType { get; set; }
        public RTDType RTDType { get; set; }
        public Thermistor_Type ThermisterType { get; set; }
        public Process_Range ProcessRange { get; set; }

        public InputTypeViewModel()
        {
            SupportedInputTypes = new ObservableCollection<InputTypes>();
        }
    }
}
