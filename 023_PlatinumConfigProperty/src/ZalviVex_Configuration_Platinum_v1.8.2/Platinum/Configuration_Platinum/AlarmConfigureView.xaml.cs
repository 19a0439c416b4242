/*
 * Code-behind for a view with two property grids. Once the control has loaded, both grids have all
 * their properties expanded. Whenever a value changes in either grid, only that grid has its
 * properties expanded again.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Interaction logic for AlarmConfigureView.xaml
    /// </summary>
    public partial class AlarmConfigureView : UserControl
    {
        public AlarmConfigureView()
        {
            InitializeComponent();
            // Expansion is left to the Loaded event rather than being done here in the
            // constructor.
            Loaded += AlarmConfigureView_Loaded;
        }

        private void AlarmConfigureView_Loaded(object sender, RoutedEventArgs e)
        {
            AlarmPropertyGrid.ExpandAllProperties();
            AlarmTwoPropertyGrid.ExpandAllProperties();
        }

        private void AlarmPropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            AlarmPropertyGrid.ExpandAllProperties();
        }

        private void AlarmTwoPropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            AlarmTwoPropertyGrid.ExpandAllProperties();
        }
    }
}
