// Stand-in for Xceed.Wpf.Toolkit.Primitives.UpDownBase<T>: a text box that edits a typed Value. The text is
// parsed into Value on Enter or when the box loses focus; ValueChanged is raised whenever Value changes.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>
    /// Shows Value as text through the type's TypeConverter and parses the text back on Enter or on
    /// lost focus, putting the current value back when the text does not parse. This class is
    /// itself a TextBox, where Xceed's UpDownBase is a templated control that holds one.
    /// </summary>
    public class UpDownBase<T> : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((UpDownBase<T>)d).OnValueChanged((T)e.OldValue, (T)e.NewValue),
                (d, v) => ((UpDownBase<T>)d).CoerceValueCore((T)v)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        private static readonly TypeConverter Converter = TypeDescriptor.GetConverter(typeof(T));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected virtual T CoerceValueCore(T value)
        {
            return value;
        }

        protected virtual void OnValueChanged(T oldValue, T newValue)
        {
            Text = Converter.ConvertToString(newValue);
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, newValue, ValueChangedEvent));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                CommitText();
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        private void CommitText()
        {
            try
            {
                Value = (T)Converter.ConvertFromString(Text);
            }
            catch (System.Exception)
            {
                // not a value of type T: show the current value again
            }
            Text = Converter.ConvertToString(Value);
        }
    }
}
