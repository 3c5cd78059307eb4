/*
 * Settings of the open-file picker.
 */
namespace EcViewModel.DialogService
{
    /// <summary>
    /// Settings of the open-file dialog.
    /// </summary>
    public interface IOpenFileDialog : IFileDialog
    {
        /// <summary>Whether several files can be chosen at once.</summary>
        bool Multiselect { get; set; }
    }
}
