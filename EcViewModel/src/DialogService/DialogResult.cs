/*
 * How a dialog of the program was left. Dialog view models set it before they ask to be closed;
 * the caller reads it after DialogService.ShowDialog returns.
 */
namespace EcViewModel.DialogService
{
    /// <summary>
    /// Result of a dialog view model.
    /// </summary>
    public enum DialogResult
    {
        /// <summary>Closed with OK.</summary>
        EOk,
        /// <summary>Closed with Cancel or the close button.</summary>
        ECancel,
        /// <summary>Answered Yes.</summary>
        EYes,
        /// <summary>Answered No.</summary>
        ENo
    }
}
