/*
 * Outcome of the check for duplicate slave addresses and axis numbers before the project is
 * closed (MainDialogViewModel.CheckDuplicateSlaveDataShowResetMessage).
 */
namespace EcViewModel
{
    /// <summary>
    /// Result of the duplicate-data check with its reset question.
    /// </summary>
    public enum ResetResult
    {
        /// <summary>No duplicates: go on.</summary>
        Through,
        /// <summary>The user declined the reset: stop.</summary>
        Escape,
        /// <summary>The user agreed and the configuration was reset: go on.</summary>
        ExecuteReset
    }
}
