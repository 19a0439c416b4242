// Stand-in for the property items of Xceed.Wpf.Toolkit.PropertyGrid: one row of the grid per browsable property,
// holding the property's Value (written back to the object when it changes), its editor and, once expanded, the
// rows of the object it holds (when its converter is an ExpandableObjectConverter).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Each PropertyItem is one row of the grid. It reads its value through its PropertyDescriptor
    /// when it is made or refreshed, and _reading is set during that read so the value is not
    /// written back. It writes user edits back, rebuilds the rows at its level when the property
    /// carries RefreshProperties, and raises PropertyValueChanged on the grid. Sub-rows are made
    /// from the value's browsable properties on first expansion and rebuilt on refresh. They are
    /// also refreshed when the value raises PropertyChanged, until Detach unhooks it. Values set on
    /// a row are converted to the property type first, text through the descriptor's converter.
    /// </summary>
    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
        public PropertyValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            ((PropertyValueChangedEventHandler)genericHandler)(genericTarget, this);
        }
    }

    public class PropertyItemBase : Control
    {
        public static readonly DependencyProperty DisplayNameProperty = DependencyProperty.Register(
            nameof(DisplayName), typeof(string), typeof(PropertyItemBase), new PropertyMetadata(null));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(
            nameof(Description), typeof(string), typeof(PropertyItemBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(PropertyItemBase), new PropertyMetadata(false));
        public static readonly DependencyProperty EditorProperty = DependencyProperty.Register(
            nameof(Editor), typeof(FrameworkElement), typeof(PropertyItemBase), new PropertyMetadata(null));
        public static readonly DependencyProperty IsExpandableProperty = DependencyProperty.Register(
            nameof(IsExpandable), typeof(bool), typeof(PropertyItemBase), new PropertyMetadata(false));
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            nameof(IsExpanded), typeof(bool), typeof(PropertyItemBase),
            new PropertyMetadata(false, (d, e) => ((PropertyItemBase)d).OnIsExpandedChanged()));
        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register(
            nameof(Properties), typeof(IList<PropertyItem>), typeof(PropertyItemBase), new PropertyMetadata(null));

        static PropertyItemBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyItemBase), new FrameworkPropertyMetadata(typeof(PropertyItemBase)));
        }

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public FrameworkElement Editor
        {
            get { return (FrameworkElement)GetValue(EditorProperty); }
            set { SetValue(EditorProperty, value); }
        }

        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>The rows of the object this item holds, made when it is first expanded.</summary>
        public IList<PropertyItem> Properties
        {
            get { return (IList<PropertyItem>)GetValue(PropertiesProperty); }
            protected set { SetValue(PropertiesProperty, value); }
        }

        protected virtual void OnIsExpandedChanged()
        {
        }
    }

    public class CustomPropertyItem : PropertyItemBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(CustomPropertyItem),
            new FrameworkPropertyMetadata(null, (d, e) => ((CustomPropertyItem)d).OnValueChanged(e.OldValue, e.NewValue),
                (d, v) => ((CustomPropertyItem)d).CoerceValueCore(v)));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        protected virtual object CoerceValueCore(object value)
        {
            return value;
        }

        protected virtual void OnValueChanged(object oldValue, object newValue)
        {
        }
    }

    public class PropertyItem : CustomPropertyItem
    {
        private readonly PropertyGrid _grid;
        private readonly PropertyItem _parent;
        private readonly PropertyDescriptor _descriptor;
        private bool _reading;
        private INotifyPropertyChanged _watched;

        internal PropertyItem(PropertyGrid grid, PropertyItem parent, object instance, PropertyDescriptor descriptor)
        {
            _grid = grid;
            _parent = parent;
            _descriptor = descriptor;
            Instance = instance;
            PropertyName = descriptor.Name;
            DisplayName = descriptor.DisplayName;
            Description = descriptor.Description;
            Category = descriptor.Category;
            IsReadOnly = descriptor.IsReadOnly;
            PropertyOrder = (descriptor.Attributes[typeof(PropertyOrderAttribute)] as PropertyOrderAttribute)?.Order ?? 0;
            DataContext = this;
            Refresh();
            Editor = ResolveEditor();
        }

        public object Instance { get; }

        public string PropertyName { get; }

        public string Category { get; }

        public int PropertyOrder { get; }

        public PropertyDescriptor PropertyDescriptor => _descriptor;

        /// <summary>The browsable properties of an object as rows, in category then property order.</summary>
        internal static List<PropertyItem> CreateItems(PropertyGrid grid, PropertyItem parent, object instance)
        {
            if (instance == null)
                return new List<PropertyItem>();
            var categoryOrder = TypeDescriptor.GetAttributes(instance).OfType<CategoryOrderAttribute>()
                .GroupBy(a => a.Name).ToDictionary(g => g.Key, g => g.First().Order);
            return TypeDescriptor.GetProperties(instance).Cast<PropertyDescriptor>()
                .Where(p => p.IsBrowsable)
                .Select(p => new PropertyItem(grid, parent, instance, p))
                .OrderBy(i => categoryOrder.TryGetValue(i.Category ?? "", out int order) ? order : int.MaxValue)
                .ThenBy(i => i.Category)
                .ThenBy(i => i.PropertyOrder)
                .ThenBy(i => i.DisplayName)
                .ToList();
        }

        /// <summary>Reads the value again from the object.</summary>
        internal void Refresh()
        {
            _reading = true;
            try
            {
                Value = _descriptor.GetValue(Instance);
            }
            finally
            {
                _reading = false;
            }
            IsExpandable = Value != null && _descriptor.Converter.GetPropertiesSupported();
            if (Properties != null)
                BuildProperties();
        }

        internal void ExpandAll()
        {
            if (IsExpandable)
                IsExpanded = true;
            foreach (var item in Properties ?? Enumerable.Empty<PropertyItem>())
                item.ExpandAll();
        }

        /// <summary>Stops following the objects of this row and its sub-rows.</summary>
        internal void Detach()
        {
            Watch(null);
            foreach (var item in Properties ?? Enumerable.Empty<PropertyItem>())
                item.Detach();
        }

        protected override void OnIsExpandedChanged()
        {
            if (IsExpanded && Properties == null)
                BuildProperties();
        }

        internal void BuildProperties()
        {
            foreach (var item in Properties ?? Enumerable.Empty<PropertyItem>())
                item.Detach();
            Properties = CreateItems(_grid, this, Value);
            Watch(Value as INotifyPropertyChanged);
        }

        private void Watch(INotifyPropertyChanged source)
        {
            if (_watched != null)
                _watched.PropertyChanged -= OnSubPropertyChanged;
            _watched = source;
            if (_watched != null)
                _watched.PropertyChanged += OnSubPropertyChanged;
        }

        private void OnSubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyGrid.RefreshItems(Properties, e.PropertyName);
        }

        protected override object CoerceValueCore(object value)
        {
            Type type = Nullable.GetUnderlyingType(_descriptor.PropertyType) ?? _descriptor.PropertyType;
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string text)
                return _descriptor.Converter.ConvertFromString(null, CultureInfo.CurrentCulture, text);
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                return Convert.ChangeType(value, type, CultureInfo.CurrentCulture);
            return _descriptor.Converter.ConvertFrom(null, CultureInfo.CurrentCulture, value);
        }

        protected override void OnValueChanged(object oldValue, object newValue)
        {
            if (_reading)
                return;
            _descriptor.SetValue(Instance, newValue);
            var refresh = _descriptor.Attributes[typeof(RefreshPropertiesAttribute)] as RefreshPropertiesAttribute;
            if (refresh != null && refresh.RefreshProperties != RefreshProperties.None)
            {
                if (_parent != null)
                    _parent.BuildProperties();
                else
                    _grid.BuildProperties();
            }
            _grid.RaiseEvent(new PropertyValueChangedEventArgs(PropertyGrid.PropertyValueChangedEvent, this, oldValue, newValue));
        }

        private FrameworkElement ResolveEditor()
        {
            var editorType = (_descriptor.Attributes[typeof(EditorAttribute)] as EditorAttribute)?.EditorTypeName;
            var type = editorType == null ? null : Type.GetType(editorType);
            if (type != null && typeof(ITypeEditor).IsAssignableFrom(type))
                return ((ITypeEditor)Activator.CreateInstance(type)).ResolveEditor(this);

            var binding = new Binding(nameof(Value))
            {
                Source = this,
                Mode = IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true
            };
            var itemsSource = _descriptor.Attributes[typeof(ItemsSourceAttribute)] as ItemsSourceAttribute;
            if (itemsSource != null)
            {
                var comboBox = new ComboBox
                {
                    ItemsSource = ((IItemsSource)Activator.CreateInstance(itemsSource.Type)).GetValues(),
                    DisplayMemberPath = nameof(Item.DisplayName),
                    SelectedValuePath = nameof(Item.Value),
                    IsEnabled = !IsReadOnly
                };
                comboBox.SetBinding(Selector.SelectedValueProperty, binding);
                return comboBox;
            }
            if (_descriptor.PropertyType.IsEnum)
            {
                var comboBox = new ComboBox { ItemsSource = Enum.GetValues(_descriptor.PropertyType), IsEnabled = !IsReadOnly };
                comboBox.SetBinding(Selector.SelectedItemProperty, binding);
                return comboBox;
            }
            if (_descriptor.PropertyType == typeof(bool))
            {
                var checkBox = new CheckBox { IsEnabled = !IsReadOnly };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
                return checkBox;
            }
            if (IsExpandable)
            {
                var textBlock = new TextBlock();
                textBlock.SetBinding(TextBlock.TextProperty, new Binding(nameof(Value)) { Source = this, Mode = BindingMode.OneWay });
                return textBlock;
            }
            // Numbers, dates and every other type not matched above get a plain TextBox bound to
            // Value here, where Xceed's PropertyGrid gives numbers up/down boxes and dates a
            // DateTimePicker.
            var textBox = new TextBox { IsReadOnly = IsReadOnly };
            textBox.SetBinding(TextBox.TextProperty, binding);
            return textBox;
        }
    }
}
