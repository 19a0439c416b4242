using System;
using System.Windows;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// Asks which values count as outliers: those above High, below Low, or outside Low..High (OutOfRange).
    /// </summary>
    public partial class ManualCleanParamWin : Window
    {
        public Mode Mode { get; set; }
        public double Low { get; set; }
        public double High { get; set; }

        public ManualCleanParamWin()
        {
            InitializeComponent();
            cbMode.ItemsSource = Enum.GetValues(typeof(Mode));
            DataContext = this;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with ShowDialog returning true; the caller then reads Mode, Low
            // and High.
            DialogResult = true;
        }
    }
}
