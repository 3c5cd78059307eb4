using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Lists configured slaves against the slaves found on the bus.
    /// DataContext: MasterDiffDialogViewModel (set by DialogService).
    /// </summary>
    public partial class MasterDiffDialog : Window
    {
        public MasterDiffDialog()
        {
            InitializeComponent();
        }
    }
}
