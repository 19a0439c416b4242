using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Interaction logic for InputConfigureView.xaml
    /// </summary>
    public partial class InputConfigureView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputConfigureView"/> class.
        /// </summary>
        public InputConfigureView()
        {
            InitializeComponent();
            // Expansion is deferred to Loaded, so it runs once the control is part of the live
            // view.
            Loaded += InputConfigureView_Loaded;
        }

        /// <summary>
        /// The InputConfigureView_Loaded
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="RoutedEventArgs"/></param>
        private void InputConfigureView_Loaded(object sender, RoutedEventArgs e)
        {
            configurePropertyGrid.ExpandAllProperties();
        }

        /// <summary>
        /// The configurePropertyGrid_PropertyValueChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="PropertyValueChangedEventArgs"/></param>
        private void configurePropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // A value change can rebuild what the grid shows (ProcessInputType calls
            // DeviceVM.Init()), so all properties are expanded again after each change.
            configurePropertyGrid.ExpandAllProperties();
        }
    }
}
