/*
 * Delete-confirmation dialog: OK is enabled only while the text box holds the exact agreement
 * phrase, and clicking it sets ConfirmDelete before closing.
 */
using System.Windows.Controls;

namespace Peldenor.ZALVATIA.Datatool
{
    public partial class ConfirmDeleteWin
    {
        #region Properties

        /// <summary>
        /// Stays false on Cancel or window close; read it after the dialog closes.
        /// </summary>
        public bool ConfirmDelete { get; private set; }

        #endregion

        #region Constructors

        public ConfirmDeleteWin()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void BtnOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ConfirmDelete = true;
            Close();
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The comparison is exact and case-sensitive, so extra spaces or other casing keep OK
            // disabled.
            btnOK.IsEnabled = tbAgree.Text == "Yes I Agree";
        }

        #endregion
    }
}
