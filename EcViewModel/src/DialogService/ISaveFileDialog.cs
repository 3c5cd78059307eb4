/*
 * Settings of the save-file picker.
 */
namespace EcViewModel.DialogService
{
    /// <summary>
    /// Settings of the save-file dialog.
    /// </summary>
    public interface ISaveFileDialog : IFileDialog
    {
        /// <summary>Whether the dialog asks before an existing file is replaced.</summary>
        bool OverwritePrompt { get; set; }

        /// <summary>Whether the dialog asks before a new file is created.</summary>
        bool CreatePrompt { get; set; }
    }
}
