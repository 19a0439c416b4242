/*
 * A window that shows its DataContext in a property grid and expands every expandable property.
 */
namespace Peldenor.Configuration.Platinum
{
    using System.Windows;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    public partial class ProcessInputLinearWindowView : Window
    {
        public ProcessInputLinearWindowView()
        {
            this.InitializeComponent();
            base.Loaded += new RoutedEventHandler(this.ProcessInputLinearWindowView_Loaded);
        }

        /// <summary>
        /// Runs on Loaded, so the grid gets whatever DataContext is set by then, including one
        /// assigned after construction.
        /// </summary>
        private void ProcessInputLinearWindowView_Loaded(object sender, RoutedEventArgs e)
        {
            this.configurePropertyGrid.SelectedObject = base.DataContext;
            this.configurePropertyGrid.ExpandAllProperties();
        }
    }
}
