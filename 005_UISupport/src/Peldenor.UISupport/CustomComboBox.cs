using System.Collections;
using System.Windows.Controls;
using System.Windows.Data;

namespace Peldenor.UISupport
{
    /// <summary>
    /// A combo box over a list of objects (a property grid editor): shows displayMember, selects by valueMember, and
    /// takes its DataContext from the bindingPath of the control hosting it (the property item).
    /// </summary>
    public class CustomComboBox<T> : ComboBox where T : IEnumerable
    {
        public CustomComboBox(T items, string displayMember, string valueMember, string bindingPath, int selectedIndex)
        {
            Initialize(items, displayMember, valueMember, bindingPath);
            SelectedIndex = selectedIndex;
        }

        public CustomComboBox(T items, string displayMember, string valueMember, string bindingPath, object selectedItem)
        {
            Initialize(items, displayMember, valueMember, bindingPath);
            SelectedItem = selectedItem;
        }

        private void Initialize(T items, string displayMember, string valueMember, string bindingPath)
        {
            ItemsSource = items;
            DisplayMemberPath = displayMember;
            SelectedValuePath = valueMember;
            if (!string.IsNullOrEmpty(bindingPath))
                SetBinding(DataContextProperty, new Binding(bindingPath) { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Control), 1) });
        }
    }
}
