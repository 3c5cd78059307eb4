using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Creates or edits a PDO entry, optionally picked from the object dictionary.
    /// DataContext: PdoEntryEditDialogViewModel (set by DialogService).
    /// </summary>
    public partial class PdoEntryEditDialog : Window
    {
        public PdoEntryEditDialog()
        {
            InitializeComponent();
        }
    }
}
