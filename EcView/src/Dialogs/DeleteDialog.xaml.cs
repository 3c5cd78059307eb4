using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Asks whether to delete the listed slaves. DataContext: DeleteDialogViewModel (set by DialogService).
    /// </summary>
    public partial class DeleteDialog : Window
    {
        public DeleteDialog()
        {
            InitializeComponent();
        }
    }
}
