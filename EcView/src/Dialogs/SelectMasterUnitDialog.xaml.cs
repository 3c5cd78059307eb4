using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Chooses one of the master units. DataContext: SelectMasterUnitDialogViewModel (set by DialogService).
    /// </summary>
    public partial class SelectMasterUnitDialog : Window
    {
        public SelectMasterUnitDialog()
        {
            InitializeComponent();
        }
    }
}
