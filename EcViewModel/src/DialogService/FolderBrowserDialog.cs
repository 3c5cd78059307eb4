/*
 * Shows a folder picker described by an IFolderBrowserDialog view model through the Windows Forms
 * folder browser. Settings are copied in at construction, the dialog is shown modally over an
 * optional WPF owner, and the selected path is written back afterwards. Unlike the file dialogs,
 * the starting path is not replaced by the shared WorkingDirectory.
 */
using System;
using System.Windows;

using C = System.Windows.Forms;

using EcResources;


namespace EcViewModel.DialogService
{
    public class FolderBrowserDialog : IDisposable
    {
        private readonly IFolderBrowserDialog _FOLDER_BROWSER_DIALOG;
        private C.FolderBrowserDialog n_concreteFolderBrowserDialog;

        public FolderBrowserDialog(IFolderBrowserDialog folderBrowserDialog)
		{
            if (Logger.InternalError.AssertArgument(folderBrowserDialog != null, "FolderBrowserDialog: folderBrowserDialog is null!"))
                return;

			_FOLDER_BROWSER_DIALOG = folderBrowserDialog;		
			// Copied once, so later changes to the view model are not seen.
			n_concreteFolderBrowserDialog = new C.FolderBrowserDialog
			{
				Description = folderBrowserDialog.Description,
				SelectedPath = folderBrowserDialog.SelectedPath,
				ShowNewFolderButton = folderBrowserDialog.ShowNewFolderButton
			};
		}

        public C.DialogResult ShowDialog(Window owner)
		{
            // Returns Cancel without showing anything when the dialog was never created or has
            // already been disposed.
            if (Logger.InternalError.Assert(n_concreteFolderBrowserDialog != null, "ShowDialog: this._concreteFolderBrowserDialog is null!"))
                return C.DialogResult.Cancel;

            C.DialogResult dialogResult = C.DialogResult.Cancel;
            if (!Logger.InternalError.PexMode)
            {
                dialogResult = (owner != null) ? n_concreteFolderBrowserDialog.ShowDialog(new WindowWrapper(owner)) : n_concreteFolderBrowserDialog.ShowDialog();
            }

			// Written back on every outcome, including Cancel and PexMode.
			_FOLDER_BROWSER_DIALOG.SelectedPath = n_concreteFolderBrowserDialog.SelectedPath;
			return dialogResult;
		}

        ~FolderBrowserDialog()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call, or the finalizer's call with false, does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (n_concreteFolderBrowserDialog != null)
                {
                    n_concreteFolderBrowserDialog.Dispose();
                    n_concreteFolderBrowserDialog = null;
                }
            }
        }
    }
}
