using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Creates or edits a variable. DataContext: VariableEditDialogViewModel (set by DialogService).
    /// </summary>
    public partial class VariableEditDialog : Window
    {
        public VariableEditDialog()
        {
            InitializeComponent();
        }
    }
}
