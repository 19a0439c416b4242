/*
 * Code-behind for a view with two property grids that are kept fully expanded: both are expanded
 * once the view has loaded, and each is expanded again after any of its values changes.
 */
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows.Controls;
using System.Windows;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// ControlConfigureView.xaml 的互動邏輯
    /// </summary>
    public partial class ControlConfigureView : UserControl
    {
        public ControlConfigureView()
        {
            InitializeComponent();
            Loaded += ControlConfigureView_Loaded;
        }

        private void ControlConfigureView_Loaded(object sender, RoutedEventArgs e)
        {
            PIDOnePropertyGrid.ExpandAllProperties();
            PIDTwoPropertyGrid.ExpandAllProperties();
        }

        private void PIDOnePropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // UpdateLayout forces a synchronous layout pass first, so the expand runs after the
            // grid has laid out the change.
            PIDOnePropertyGrid.UpdateLayout();
            PIDOnePropertyGrid.ExpandAllProperties();
        }

        private void PIDTwoPropertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            PIDTwoPropertyGrid.UpdateLayout();
            PIDTwoPropertyGrid.ExpandAllProperties();
        }
    }
}
