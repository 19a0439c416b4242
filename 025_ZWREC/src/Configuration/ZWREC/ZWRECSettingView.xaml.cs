using System.Windows;
using System.Windows.Controls;

namespace Peldenor.Configuration.ZWREC
{
    /// <summary>
    /// Interaction logic for ZWRECSettingView.xaml
    /// </summary>
    public partial class ZWRECSettingView : UserControl
    {
        public ZWRECSettingView()
        {
            InitializeComponent();
        }
    }
}
