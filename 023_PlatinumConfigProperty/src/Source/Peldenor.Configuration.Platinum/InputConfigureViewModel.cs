using Peldenor.UISupport;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Defines the <see cref="InputConfigureViewModel" />
    /// </summary>
    public class InputConfigureViewModel : ConfigurableViewModel
    {
        /// <summary>
        /// Gets or sets the Inputs
        /// </summary>
        public InputsViewModel Inputs { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="InputConfigureViewModel"/> class.
        /// </summary>
        /// <param name="dvm">The dvm<see cref="DeviceViewModel"/></param>
        public InputConfigureViewModel(DeviceViewModel dvm, int precision) : base(dvm)
        {
            // InputsViewModel stores precision and passes it on to ProcessInput.
            Inputs = new InputsViewModel(dvm, precision);
        }
    }
}
