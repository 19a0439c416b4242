// Stand-in for the attributes and item sources of Xceed.Wpf.Toolkit.PropertyGrid.Attributes, read by the
// PropertyGrid stand-in to order categories and properties and to fill drop-down lists.
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CategoryOrderAttribute : Attribute
    {
        public CategoryOrderAttribute(string name, int order)
        {
            Name = name;
            Order = order;
        }

        public string Name { get; }

        public int Order { get; }

        // several on one class: each is its own attribute
        public override object TypeId => this;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>A class implementing IItemsSource, made to list the choices.</summary>
        public Type Type { get; }
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    public class Item
    {
        public string DisplayName { get; set; }

        public object Value { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value)
        {
            Add(value, value?.ToString());
        }

        public void Add(object value, string displayName)
        {
            Add(new Item { Value = value, DisplayName = displayName });
        }
    }
}
