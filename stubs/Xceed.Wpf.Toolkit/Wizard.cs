// Stand-in for Xceed.Wpf.Toolkit.Wizard and WizardPage: pages shown one at a time with Back, Next, Finish and
// Cancel buttons (template in Themes/Generic.xaml). Next and Finish raise events a handler can cancel; Finish and
// Cancel end the window's dialog with true and false.
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Shows one WizardPage at a time through CurrentPage, which starts at the first page and moves
    /// back to it when the items change and the current page is gone. Back and Next step through
    /// the pages in item order, and Next and Finish first raise events that a handler can cancel.
    /// Back is enabled off the first page, Next before the last page, and Finish only on the last
    /// page. Back raises no event, and Cancel raises none and always closes the window, unlike
    /// Xceed's Wizard, which raises Previous and Cancel events and has CancelButtonClosesWindow.
    /// </summary>
    public enum WizardPageType
    {
        Exterior,
        Interior
    }

    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(WizardPage), new PropertyMetadata(null));
        public static readonly DependencyProperty PageTypeProperty = DependencyProperty.Register(
            nameof(PageType), typeof(WizardPageType), typeof(WizardPage), new PropertyMetadata(WizardPageType.Exterior));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public WizardPageType PageType
        {
            get { return (WizardPageType)GetValue(PageTypeProperty); }
            set { SetValue(PageTypeProperty, value); }
        }
    }

    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
            nameof(CurrentPage), typeof(WizardPage), typeof(Wizard), new PropertyMetadata(null, (d, e) => ((Wizard)d).UpdateButtons()));
        public static readonly DependencyProperty FinishButtonClosesWindowProperty = DependencyProperty.Register(
            nameof(FinishButtonClosesWindow), typeof(bool), typeof(Wizard), new PropertyMetadata(true));

        public static readonly RoutedEvent NextEvent = EventManager.RegisterRoutedEvent(
            nameof(Next), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));
        public static readonly RoutedEvent FinishEvent = EventManager.RegisterRoutedEvent(
            nameof(Finish), RoutingStrategy.Bubble, typeof(CancelRoutedEventHandler), typeof(Wizard));

        private Button _back, _next, _finish;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        public WizardPage CurrentPage
        {
            get { return (WizardPage)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        public bool FinishButtonClosesWindow
        {
            get { return (bool)GetValue(FinishButtonClosesWindowProperty); }
            set { SetValue(FinishButtonClosesWindowProperty, value); }
        }

        public event CancelRoutedEventHandler Next
        {
            add { AddHandler(NextEvent, value); }
            remove { RemoveHandler(NextEvent, value); }
        }

        public event CancelRoutedEventHandler Finish
        {
            add { AddHandler(FinishEvent, value); }
            remove { RemoveHandler(FinishEvent, value); }
        }

        private WizardPage[] Pages => Items.OfType<WizardPage>().ToArray();

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (CurrentPage == null || !Items.Contains(CurrentPage))
                CurrentPage = Pages.FirstOrDefault();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _back = Hook("PART_Back", () => Move(-1));
            _next = Hook("PART_Next", () =>
            {
                if (!Raise(NextEvent))
                    Move(1);
            });
            _finish = Hook("PART_Finish", () =>
            {
                if (!Raise(FinishEvent) && FinishButtonClosesWindow)
                    CloseWindow(true);
            });
            Hook("PART_Cancel", () => CloseWindow(false));
            UpdateButtons();
        }

        private Button Hook(string part, System.Action action)
        {
            var button = GetTemplateChild(part) as Button;
            if (button != null)
                button.Click += (s, e) => action();
            return button;
        }

        /// <summary>Raises a cancelable event; true when a handler cancelled it.</summary>
        private bool Raise(RoutedEvent routedEvent)
        {
            var args = new CancelRoutedEventArgs(routedEvent, this);
            RaiseEvent(args);
            return args.Cancel;
        }

        private void Move(int offset)
        {
            var pages = Pages;
            int index = System.Array.IndexOf(pages, CurrentPage) + offset;
            if (index >= 0 && index < pages.Length)
                CurrentPage = pages[index];
        }

        private void UpdateButtons()
        {
            var pages = Pages;
            int index = System.Array.IndexOf(pages, CurrentPage);
            if (_back != null) _back.IsEnabled = index > 0;
            if (_next != null) _next.IsEnabled = index >= 0 && index < pages.Length - 1;
            if (_finish != null) _finish.IsEnabled = index == pages.Length - 1;
        }

        private void CloseWindow(bool result)
        {
            var window = Window.GetWindow(this);
            if (window == null)
                return;
            try
            {
                window.DialogResult = result;
            }
            catch (System.InvalidOperationException)
            {
                window.Close(); // not shown as a dialog
            }
        }
    }
}
