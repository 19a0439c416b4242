using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Tab "Annunciators" (AnnunciatorConfigureViewModel): an annunciator and its mode.
    /// </summary>
    public partial class AnnunciatorConfigureView : UserControl
    {
        public AnnunciatorConfigureView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// Tab "Setpoints" (SetPointConfigureViewModel).
    /// </summary>
    public partial class SetPointConfigureView : UserControl
    {
        public SetPointConfigureView()
        {
            InitializeComponent();
            Loaded += (sender, e) => PropertyGrid_PropertyValueChanged(null, null);
        }

        private void PropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            SetpointOnePropertyGrid.ExpandAllProperties();
            SetpointTwoPropertyGrid.ExpandAllProperties();
        }
    }

    /// <summary>
    /// Tab "Ramp &amp; Soak" (RampSoakConfigureViewModel): the control, then the edited profile with its segment table.
    /// </summary>
    public partial class RampSoakConfigureView : UserControl
    {
        public RampSoakConfigureView()
        {
            InitializeComponent();
            Loaded += (sender, e) => RampSoakPropertyGrid.ExpandAllProperties();
        }

        private void PropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            RampSoakPropertyGrid.ExpandAllProperties();
        }
    }
}
