using System.Windows;

namespace EcView.Dialogs
{
    /// <summary>
    /// Product name and version. DataContext: AboutDialogViewModel (set by DialogService).
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();
        }
    }
}
