using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.SmartSensor
{
    /// <summary>
    /// Customized editor for custom collection.
    /// </summary>
    public class PeldenorCollectionEditor : CollectionEditor
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public PeldenorCollectionEditor()
        {
            // Set the customized editor.
            this.Editor = new Xceed.Wpf.Toolkit.CollectionControlButton();
        }
    }
}
