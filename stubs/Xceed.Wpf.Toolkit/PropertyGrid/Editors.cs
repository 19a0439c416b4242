// Stand-in for Xceed.Wpf.Toolkit.PropertyGrid.Editors: the editor interface the project's editors implement and
// the collection editor (a button bound to the property's collection).
using System.Windows;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }

    public abstract class TypeEditor<T> : ITypeEditor where T : FrameworkElement, new()
    {
        protected T Editor { get; set; }

        /// <summary>The editor's property that shows the item's Value.</summary>
        protected abstract DependencyProperty ValueProperty { get; }

        public virtual FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            Editor ??= new T();
            var binding = new Binding(nameof(PropertyItem.Value))
            {
                Source = propertyItem,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };
            BindingOperations.SetBinding(Editor, ValueProperty, binding);
            return Editor;
        }
    }

    public class CollectionEditor : TypeEditor<CollectionControlButton>
    {
        protected override DependencyProperty ValueProperty => CollectionControlButton.ItemsSourceProperty;
    }
}
