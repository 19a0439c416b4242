/*
 * Supplies a property grid editor that shows a RampSoakProfile's segment collection as an editable
 * data grid, with all grid lines and headers visible, in place of a plain value field.
 */
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    public class DataGridCollection : ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            // The edited instance must be a RampSoakProfile; otherwise the cast yields null and
            // reading its segment collection throws.
            var rampSoakProfile = propertyItem.Instance as RampSoakProfile;
            DataGrid dataGrid = new DataGrid
            {
                GridLinesVisibility = DataGridGridLinesVisibility.All,
                HeadersVisibility = DataGridHeadersVisibility.All,
                ItemsSource = rampSoakProfile.RampSoakSegmentCollection
            };
            ((PropertyItemBase)propertyItem).DisplayName = string.Empty;
            return dataGrid;
        }
    }

}
