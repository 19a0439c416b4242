// Stand-in for Xceed.Wpf.Toolkit.MessageBox: shows the text in WPF's own message box.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
