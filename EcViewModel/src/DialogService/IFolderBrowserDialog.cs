/*
 * Settings of the folder picker; the FolderBrowserDialog wrapper copies them into the Windows
 * Forms dialog and writes SelectedPath back.
 */
namespace EcViewModel.DialogService
{
    /// <summary>
    /// Settings of the folder browser dialog.
    /// </summary>
    public interface IFolderBrowserDialog
    {
        /// <summary>The text shown above the folder tree.</summary>
        string Description { get; set; }

        /// <summary>The chosen folder (also the one selected when the dialog opens).</summary>
        string SelectedPath { get; set; }

        /// <summary>Whether the dialog offers a button to create a folder.</summary>
        bool ShowNewFolderButton { get; set; }
    }
}
