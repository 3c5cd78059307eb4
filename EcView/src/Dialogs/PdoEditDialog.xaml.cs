using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Creates or edits a PDO and its entries. DataContext: PdoEditDialogViewModel (set by DialogService).
    /// </summary>
    public partial class PdoEditDialog : Window
    {
        public PdoEditDialog()
        {
            InitializeComponent();
        }
    }
}
