// Stand-in for Xceed.Wpf.Toolkit.IconButton and CollectionControlButton (editor buttons of the property grid).
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class IconButton : Button
    {
    }

    /// <summary>A button that lists the items of the collection it edits in a small window.</summary>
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

        protected override void OnClick()
        {
            base.OnClick();
            var list = new ListBox { ItemsSource = ItemsSource };
            var window = new Window { Title = "Collection", Content = list, Width = 300, Height = 300,
                                      Owner = Window.GetWindow(this), WindowStartupLocation = WindowStartupLocation.CenterOwner };
            window.ShowDialog();
        }
    }
}
