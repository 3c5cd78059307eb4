namespace EcViewModel
{
    /// <summary>
    /// A file format the process variables can be exported to (File > Export Process Variables).
    /// The formats offered are the ones ViewModelSettings.VariableExportFormats registers; the
    /// implementations are nested in ExportVariablesDialogViewModel.
    /// </summary>
    public interface IVariableExportFormat
    {
        /// <summary>
        /// Gets the name of the format as the export dialog lists it.
        /// </summary>
        /// <returns>Display name of the format</returns>
        string GetName();

        /// <summary>
        /// Gets the fixed key of the format ("CSV", "PLC", "PDLAYOUT"), by which a caller can
        /// choose the format without asking the user.
        /// </summary>
        /// <returns>Format key</returns>
        string GetFormatType();

        /// <summary>
        /// Writes the given variables to a file of this format.
        /// </summary>
        /// <param name="mainDialogVm">Main dialog view model (owner of the file dialog)</param>
        /// <param name="elems">The variables to export, in process image order</param>
        /// <param name="fileName">Target file; null asks the user through a save file dialog</param>
        void Export(MainDialogViewModel mainDialogVm, IVariableExportFormatElem[] elems, string fileName = null);
    }
}
