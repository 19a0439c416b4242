using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Peldenor.Configuration.Platinum
{
    /// <summary>
    /// Property grid editor showing a button (captioned with the property's display name); a click calls the instance's
    /// DoAction with the property name and the caption, and the instance may answer with a new caption.
    /// </summary>
    public class PropertyGridButton : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var button = new Button { Content = propertyItem.DisplayName, Height = 25 };
            button.Click += (sender, e) =>
            {
                var vm = propertyItem.Instance as IPropertyGridButtonViewModel;
                vm?.DoAction(propertyItem.PropertyName, button.Content?.ToString() ?? string.Empty,
                    (obj, caption) => button.Dispatcher.BeginInvoke(new System.Action(() => button.Content = caption)));
            };
            return button;
        }
    }
}
