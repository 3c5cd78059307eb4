using System.ComponentModel;
using System.Windows;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    /// <summary>
    /// Edits the parameter index mapping of a slave, axis by axis. DataContext: SettingPimDialogViewModel
    /// (set by DialogService).
    /// </summary>
    public partial class SettingPimDialog : Window
    {
        public SettingPimDialog()
        {
            InitializeComponent();
            mappingFlagColumn.ItemsSource = new MappingFlagSelectList();
        }

        /// <summary>
        /// Closing without OK or Cancel (title bar, Alt+F4) asks the view model, which may keep the window open.
        /// </summary>
        private void SettingPimDialogClosing(object sender, CancelEventArgs e)
        {
            if (DataContext is SettingPimDialogViewModel vm)
            {
                e.Cancel = vm.CancelCheck();
            }
        }
    }
}
