/*
 * Picks a WPF data template for each plug-in view model type, builds it once and caches the sealed
 * template by type. The template creates the matching view class found by name. When no usable
 * view exists, it creates a property grid bound to the item itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Peldenor.DeviceManager
{
    /// <summary>
    /// Shows a plug-in view model (configuration screen, status panel, extraction options) with the view of the same
    /// full name ending in "View" instead of "ViewModel" from the same assembly; without one, in a property grid.
    /// </summary>
    public class ViewTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Holds one sealed template per runtime type, reused for every later item of that type.
        /// </summary>
        private readonly Dictionary<Type, DataTemplate> _templates = new Dictionary<Type, DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null)
                return null;

            var type = item.GetType();
            DataTemplate template;
            if (!_templates.TryGetValue(type, out template))
            {
                template = new DataTemplate { VisualTree = CreateFactory(type) };
                // Sealing freezes the template so it can be shared by every container that shows
                // items of this type.
                template.Seal();
                _templates[type] = template;
            }
            return template;
        }

        private static FrameworkElementFactory CreateFactory(Type viewModelType)
        {
            const string suffix = "ViewModel";
            if (viewModelType.FullName.EndsWith(suffix))
            {
                // Example: Ns.StatusViewModel becomes Ns.StatusView, which is looked up only in
                // the view model's own assembly.
                var viewName = viewModelType.FullName.Substring(0, viewModelType.FullName.Length - suffix.Length) + "View";
                var viewType = viewModelType.Assembly.GetType(viewName);
                // The view must be a FrameworkElement but not a Window, because a window cannot be
                // placed inside a template. It also needs a public parameterless constructor so
                // the factory can create it.
                if (viewType != null && typeof(FrameworkElement).IsAssignableFrom(viewType) && !typeof(Window).IsAssignableFrom(viewType)
                    && viewType.GetConstructor(Type.EmptyTypes) != null)
                {
                    return new FrameworkElementFactory(viewType);
                }
            }

            var grid = new FrameworkElementFactory(typeof(PropertyGrid));
            // The "." path binds SelectedObject to the DataContext, which is the item the template
            // shows.
            grid.SetBinding(PropertyGrid.SelectedObjectProperty, new Binding("."));
            return grid;
        }
    }
}
