using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Creates or edits a CoE init command, optionally picked from the object dictionary.
    /// DataContext: InitCmdEditDialogViewModel (set by DialogService).
    /// </summary>
    public partial class InitCmdEditDialog : Window
    {
        public InitCmdEditDialog()
        {
            InitializeComponent();
        }
    }
}
