// Stand-in for Xceed.Wpf.Toolkit.PropertyGrid.PropertyGrid: lists the browsable properties of SelectedObject as
// rows (name and editor; template in Themes/Generic.xaml), follows the object's PropertyChanged, writes edits back
// and raises PropertyValueChanged. The search box, sort buttons, summary and title are not drawn.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Unlike Xceed's PropertyGrid, this stub has no EditorDefinitions, PropertyDefinitions,
    /// IsCategorized or Filter. Selecting an object moves the PropertyChanged subscription to it
    /// and rebuilds every row. A change event from that object refreshes the rows whose name
    /// matches, or all rows when the name is null or empty.
    /// </summary>
    public class PropertyGrid : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).OnSelectedObjectChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty PropertiesProperty = DependencyProperty.Register(
            nameof(Properties), typeof(IList<PropertyItem>), typeof(PropertyGrid), new PropertyMetadata(null));
        public static readonly DependencyProperty NameColumnWidthProperty = DependencyProperty.Register(
            nameof(NameColumnWidth), typeof(double), typeof(PropertyGrid), new PropertyMetadata(150.0));
        public static readonly DependencyProperty ShowSearchBoxProperty = DependencyProperty.Register(
            nameof(ShowSearchBox), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSortOptionsProperty = DependencyProperty.Register(
            nameof(ShowSortOptions), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSummaryProperty = DependencyProperty.Register(
            nameof(ShowSummary), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowTitleProperty = DependencyProperty.Register(
            nameof(ShowTitle), typeof(bool), typeof(PropertyGrid), new PropertyMetadata(true));

        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(PropertyValueChanged), RoutingStrategy.Bubble, typeof(PropertyValueChangedEventHandler), typeof(PropertyGrid));
        public static readonly RoutedEvent SelectedObjectChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedObjectChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(PropertyGrid));

        static PropertyGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        public object SelectedObject
        {
            get { return GetValue(SelectedObjectProperty); }
            set { SetValue(SelectedObjectProperty, value); }
        }

        /// <summary>The rows of SelectedObject.</summary>
        public IList<PropertyItem> Properties
        {
            get { return (IList<PropertyItem>)GetValue(PropertiesProperty); }
            private set { SetValue(PropertiesProperty, value); }
        }

        public double NameColumnWidth
        {
            get { return (double)GetValue(NameColumnWidthProperty); }
            set { SetValue(NameColumnWidthProperty, value); }
        }

        public bool ShowSearchBox
        {
            get { return (bool)GetValue(ShowSearchBoxProperty); }
            set { SetValue(ShowSearchBoxProperty, value); }
        }

        public bool ShowSortOptions
        {
            get { return (bool)GetValue(ShowSortOptionsProperty); }
            set { SetValue(ShowSortOptionsProperty, value); }
        }

        public bool ShowSummary
        {
            get { return (bool)GetValue(ShowSummaryProperty); }
            set { SetValue(ShowSummaryProperty, value); }
        }

        public bool ShowTitle
        {
            get { return (bool)GetValue(ShowTitleProperty); }
            set { SetValue(ShowTitleProperty, value); }
        }

        public event PropertyValueChangedEventHandler PropertyValueChanged
        {
            add { AddHandler(PropertyValueChangedEvent, value); }
            remove { RemoveHandler(PropertyValueChangedEvent, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedObjectChanged
        {
            add { AddHandler(SelectedObjectChangedEvent, value); }
            remove { RemoveHandler(SelectedObjectChangedEvent, value); }
        }

        /// <summary>Expands every row that holds an expandable object, at every depth.</summary>
        public void ExpandAllProperties()
        {
            foreach (var item in Properties ?? Enumerable.Empty<PropertyItem>())
                item.ExpandAll();
        }

        private void OnSelectedObjectChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyPropertyChanged oldSource)
                oldSource.PropertyChanged -= OnSelectedObjectPropertyChanged;
            if (newValue is INotifyPropertyChanged newSource)
                newSource.PropertyChanged += OnSelectedObjectPropertyChanged;
            BuildProperties();
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, SelectedObjectChangedEvent));
        }

        internal void BuildProperties()
        {
            foreach (var item in Properties ?? Enumerable.Empty<PropertyItem>())
                item.Detach();
            Properties = PropertyItem.CreateItems(this, null, SelectedObject);
        }

        private void OnSelectedObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RefreshItems(Properties, e.PropertyName);
        }

        /// <summary>Reads again the rows of a changed property (all rows when the name is empty).</summary>
        internal static void RefreshItems(IList<PropertyItem> items, string propertyName)
        {
            foreach (var item in items ?? Enumerable.Empty<PropertyItem>())
            {
                if (string.IsNullOrEmpty(propertyName) || item.PropertyName == propertyName)
                    item.Refresh();
            }
        }
    }
}
