/*
 * Shows an open-file picker described by an IOpenFileDialog view model through the Windows Forms
 * open dialog. Settings, including Multiselect, are copied in at construction, the dialog is shown
 * modally over an optional WPF owner, and the selected names are copied back. A non-null shared
 * WorkingDirectory replaces the view model's start folder.
 */
using System;
using System.Windows;

using C = System.Windows.Forms;

using EcResources;


namespace EcViewModel.DialogService
{
    public class OpenFileDialog : IDisposable
    {
        private readonly IOpenFileDialog _OPEN_FILE_DIALOG;
        private C.OpenFileDialog n_concreteOpenFileDialog;

		public OpenFileDialog(IOpenFileDialog openFileDialog)
		{
            if (Logger.InternalError.AssertArgument(openFileDialog != null, "OpenFileDialog: openFileDialog is null!"))
                return;

			_OPEN_FILE_DIALOG = openFileDialog;		
			// Copied once, so later edits to the view model are not seen. RestoreDirectory is not
			// copied here, so the Windows Forms dialog keeps its own value.
			n_concreteOpenFileDialog = new C.OpenFileDialog()
			{
				AddExtension = openFileDialog.AddExtension,
				CheckFileExists = openFileDialog.CheckFileExists,
				CheckPathExists = openFileDialog.CheckPathExists,
				DefaultExt = openFileDialog.DefaultExt,
                FileName = openFileDialog.FileName,
				Filter = openFileDialog.Filter,
                InitialDirectory = ViewModelSettings.WorkingDirectory ?? openFileDialog.InitialDirectory,
                Multiselect = openFileDialog.Multiselect,
				Title = openFileDialog.Title
            };
		}

        public C.DialogResult ShowDialog(Window owner)
		{
            // Returns Cancel without showing anything when the dialog was never created or has
            // been disposed.
            if (Logger.InternalError.Assert(n_concreteOpenFileDialog != null, "ShowDialog: _concreteOpenFileDialog is null!"))
                return C.DialogResult.Cancel;

            C.DialogResult dialogResult = C.DialogResult.Cancel;
            if (!Logger.InternalError.PexMode)
            {
                dialogResult = (owner != null) ? n_concreteOpenFileDialog.ShowDialog(new WindowWrapper(owner)) : n_concreteOpenFileDialog.ShowDialog();
            }

			// Copied back on every outcome; FileNames lists every selected file when Multiselect
			// is on.
			_OPEN_FILE_DIALOG.FileName = n_concreteOpenFileDialog.FileName;
			_OPEN_FILE_DIALOG.FileNames = n_concreteOpenFileDialog.FileNames;
			return dialogResult;
		}

        ~OpenFileDialog()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Dispose() path releases the dialog; a repeated call finds the field null and
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (n_concreteOpenFileDialog != null)
                {
                    n_concreteOpenFileDialog.Dispose();
                    n_concreteOpenFileDialog = null;
                }
            }
        }
    }
}
