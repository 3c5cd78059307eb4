using System.Collections.Generic;
using System.Windows;
using EcViewModel.DialogsVM;

namespace EcView.Dialogs
{
    /// <summary>
    /// Lists, adds, deletes and exports the ESI files.
    /// DataContext: EditEsiFilesDialogViewModel (set by DialogService).
    /// </summary>
    public partial class EditEsiFilesDialog : Window
    {
        public EditEsiFilesDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hands the tree's selection to the view model, whose commands act on the files in it.
        /// </summary>
        private void FilesSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is EditEsiFilesDialogViewModel vm)
            {
                vm.SelectedFiles = e.NewValue != null ? new List<object> { e.NewValue } : new List<object>();
            }
        }
    }
}
