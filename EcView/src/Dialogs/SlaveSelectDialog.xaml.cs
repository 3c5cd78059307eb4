using System.Collections.Generic;
using System.Windows;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    /// <summary>
    /// Chooses a device (slave or MDP module) from the ESI catalogue. DataContext: SlaveSelectDialogViewModel
    /// (set by DialogService).
    /// </summary>
    public partial class SlaveSelectDialog : Window
    {
        public SlaveSelectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the tree's selection to the view model, which takes a single device as SelectedDevice.
        /// </summary>
        private void DevicesSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is SlaveSelectDialogViewModel vm)
            {
                vm.SelectedDevices = e.NewValue != null ? new List<object> { e.NewValue } : new List<object>();
            }
        }
    }
}
