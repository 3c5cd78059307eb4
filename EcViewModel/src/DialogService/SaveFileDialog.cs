/*
 * Carries save-dialog settings in a plain view model and shows them with the Windows Forms save
 * dialog. The wrapper copies every setting into the Windows Forms dialog once, at construction,
 * and shows it modally over an optional WPF owner. It then writes the chosen file names back into
 * the view model whatever the result. It owns the Windows Forms dialog and releases it on Dispose.
 */
using System;
using System.Windows;

using C = System.Windows.Forms;

using EcResources;




namespace EcViewModel.DialogService
{
    /// <summary>
    /// Defaults differ from the base: the chosen file need not exist yet, and replacing an existing
    /// file asks for confirmation.
    /// </summary>
    public class SaveFileDialogViewModel : FileDialogViewModel, ISaveFileDialog
    {
        #region ISaveFileDialog Members

        public bool OverwritePrompt
        {
            get;
            set;
        }

        public bool CreatePrompt
        {
            get;
            set;
        }
        #endregion ISaveFileDialog Members

        #region Ctor

        public SaveFileDialogViewModel()
        {
            // initialize default values
            CheckFileExists = false;
            CheckPathExists = false;
            OverwritePrompt = true;
            CreatePrompt = false;
        }
        #endregion Ctor
    }

    public class SaveFileDialog : IDisposable
    {
        private readonly ISaveFileDialog _SAVE_FILE_DIALOG;
        /// <summary>
        /// Null when the constructor's argument check stops early, and again after Dispose.
        /// </summary>
        private C.SaveFileDialog n_concreteSaveFileDialog;

        public SaveFileDialog(ISaveFileDialog saveFileDialog)
		{
            if (Logger.InternalError.AssertArgument(saveFileDialog != null, "SaveFileDialog: saveFileDialog is null!"))
                return;

			_SAVE_FILE_DIALOG = saveFileDialog;		
			// Settings are copied only here, so changing the view model afterwards has no effect
			// on this dialog. A non-null WorkingDirectory replaces the view model's
			// InitialDirectory.
			n_concreteSaveFileDialog = new C.SaveFileDialog()
			{
				AddExtension = saveFileDialog.AddExtension,
				CheckFileExists = saveFileDialog.CheckFileExists,
				CheckPathExists = saveFileDialog.CheckPathExists,
				DefaultExt = saveFileDialog.DefaultExt,
                FileName = saveFileDialog.FileName,
				Filter = saveFileDialog.Filter,
                InitialDirectory = ViewModelSettings.WorkingDirectory ?? saveFileDialog.InitialDirectory,
				Title = saveFileDialog.Title,
				RestoreDirectory = saveFileDialog.RestoreDirectory,
				OverwritePrompt = saveFileDialog.OverwritePrompt,
				CreatePrompt = saveFileDialog.CreatePrompt
			};
		}

        /// <summary>
        /// Returns Cancel without showing anything when the dialog was never created or has been
        /// disposed.
        /// </summary>
        public C.DialogResult ShowDialog(Window owner)
		{
            if (Logger.InternalError.Assert(n_concreteSaveFileDialog != null, "ShowDialog: _concreteSaveFileDialog is null!"))
                return C.DialogResult.Cancel;

            C.DialogResult dialogResult = C.DialogResult.Cancel;
            // When PexMode is set, the dialog is not shown and the result stays Cancel, yet the
            // names are still copied back below.
            if (!Logger.InternalError.PexMode)
            {
                dialogResult = (owner != null) ? n_concreteSaveFileDialog.ShowDialog(new WindowWrapper(owner)) : n_concreteSaveFileDialog.ShowDialog();
            }

			// Copied back on every outcome, so after Cancel the view model receives the names the
			// dialog already held.
			_SAVE_FILE_DIALOG.FileName = n_concreteSaveFileDialog.FileName;
			_SAVE_FILE_DIALOG.FileNames = n_concreteSaveFileDialog.FileNames;
			return dialogResult;
		}

        ~SaveFileDialog()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the Dispose() path releases the dialog; the finalizer passes false and releases
        /// nothing. A second call finds the field null and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (n_concreteSaveFileDialog != null)
                {
                    n_concreteSaveFileDialog.Dispose();
                    n_concreteSaveFileDialog = null;
                }
            }
        }
    }
}
