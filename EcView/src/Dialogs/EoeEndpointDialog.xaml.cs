using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Sets up the EoE endpoint (virtual network adapter) of the master.
    /// DataContext: EoeEndpointDialogViewModel (set by DialogService).
    /// </summary>
    public partial class EoeEndpointDialog : Window
    {
        public EoeEndpointDialog()
        {
            InitializeComponent();
        }
    }
}
