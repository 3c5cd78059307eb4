/*
 * Settings of a file picker as a view model sees them. The Windows Forms wrappers (OpenFileDialog,
 * SaveFileDialog) copy them into the real dialog before it is shown and write FileName and
 * FileNames back afterwards.
 */
namespace EcViewModel.DialogService
{
    /// <summary>
    /// Settings shared by the open and save file dialogs.
    /// </summary>
    public interface IFileDialog
    {
        /// <summary>Whether the default extension is added to a name typed without one.</summary>
        bool AddExtension { get; set; }

        /// <summary>Whether the dialog warns about a file that does not exist.</summary>
        bool CheckFileExists { get; set; }

        /// <summary>Whether the dialog warns about a folder that does not exist.</summary>
        bool CheckPathExists { get; set; }

        /// <summary>Extension added by <see cref="AddExtension"/>, without the dot.</summary>
        string DefaultExt { get; set; }

        /// <summary>The chosen file (also the name proposed when the dialog opens).</summary>
        string FileName { get; set; }

        /// <summary>All chosen files.</summary>
        string[] FileNames { get; set; }

        /// <summary>The file-type filter, e.g. "ENI files (*.xml)|*.xml".</summary>
        string Filter { get; set; }

        /// <summary>The folder the dialog opens in.</summary>
        string InitialDirectory { get; set; }

        /// <summary>The caption of the dialog.</summary>
        string Title { get; set; }

        /// <summary>Whether the process's current folder is restored after the dialog closes.</summary>
        bool RestoreDirectory { get; set; }
    }
}
