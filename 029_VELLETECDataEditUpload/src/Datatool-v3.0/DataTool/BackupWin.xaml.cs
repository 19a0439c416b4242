using System;
using System.IO;
using System.Windows;

namespace Peldenor.ZALVATIA.Datatool
{
    /// <summary>
    /// Asks for the backup folder and the time range of the measurements to back up (or all of them).
    /// </summary>
    public partial class BackupWin : Window
    {
        public bool RetrieveAll { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Path { get; set; }

        public BackupWin()
        {
            InitializeComponent();
            EndTime = DateTime.Now;
            StartTime = EndTime - new TimeSpan(24, 0, 0);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            DataContext = this;
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Directory.CreateDirectory(Path);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
