using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Chooses the format of a variable export.
    /// DataContext: ExportVariablesDialogViewModel (set by DialogService).
    /// </summary>
    public partial class ExportVariablesDialog : Window
    {
        public ExportVariablesDialog()
        {
            InitializeComponent();
        }
    }
}
