using System.Collections.Generic;
using System.Windows;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    /// <summary>
    /// Edits the master unit (EMI) files and their entries. DataContext: EditEmiFilesDialogViewModel
    /// (set by DialogService).
    /// </summary>
    public partial class EditEmiFilesDialog : Window
    {
        public EditEmiFilesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the tree's selection to the view model, whose commands act on the file or entry in it.
        /// </summary>
        private void FilesSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is EditEmiFilesDialogViewModel vm)
            {
                vm.SelectedFiles = e.NewValue != null ? new List<object> { e.NewValue } : new List<object>();
            }
        }
    }
}
