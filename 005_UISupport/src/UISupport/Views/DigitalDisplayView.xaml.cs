namespace Peldenor.UISupport
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DigitalDisplayView.xaml
    /// </summary>
    public partial class DigitalDisplayView : UserControl
    {
        public DigitalDisplayView()
        {
            // This loads the XAML layout, and named elements stay null until it has run.
            InitializeComponent();

        }
    }
}
