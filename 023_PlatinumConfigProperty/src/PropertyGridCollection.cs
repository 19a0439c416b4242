/*
 * Provides an editor that nests a second, stripped-down PropertyGrid inside the row. It applies
 * only when the instance is a ProcessInputLinearWindowViewModel, in which case the nested grid
 * shows its DataList and expands every property once loaded. Any other instance gets null.
 */
using System.Windows;
using Peldenor.UISupport;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    public class PropertyGridCollection : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid grid = new()
            {
                ShowSearchBox = false,
                ShowSortOptions = false,
                ShowSummary = false,
                ShowTitle = false,
                NameColumnWidth = 100
            };


            // Only a ProcessInputLinearWindowViewModel that is also an IViewModelCollection gets
            // the nested grid.
            if (propertyItem.Instance is IViewModelCollection viewModelCollection)
            {
                if((viewModelCollection as ProcessInputLinearWindowViewModel) is ProcessInputLinearWindowViewModel processInputLinearWindowViewModel)
                {
                    grid.SelectedObject = processInputLinearWindowViewModel.DataList;
                    grid.Loaded += Grid_Loaded;
                    ((PropertyItemBase)propertyItem).DisplayName = string.Empty;
                    return grid;
                }    
            }
            return null;
        }

        /// <summary>
        /// Runs on every Loaded event, so the nested grid is expanded again each time it is
        /// reloaded into the visual tree.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {

            (sender as Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid).ExpandAllProperties();
        }
    }
}
