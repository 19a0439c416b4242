// Stand-in for Xceed.Wpf.Toolkit.IconButton and CollectionControlButton (buttons used as property grid editors).
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IconButton : Button
    {
    }

    /// <summary>The button the collection editor shows for a collection property (its ItemsSource).</summary>
    public class CollectionControlButton : Button
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(CollectionControlButton), new PropertyMetadata(null));

        public CollectionControlButton()
        {
            Content = "(Collection)";
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }
    }
}
