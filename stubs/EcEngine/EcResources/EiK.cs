// Stand-in for the engine (EcResources): not the real engine.
// Text ids of dialogs, numbered by the stand-in from 7201.
namespace EcResources
{
    /// <summary>
    /// Text ids of the progress and PDO dialogs (callers cast them to int).
    /// </summary>
    public enum EiK
    {
        PdoEditDialogViewModelEditingPdo = 7201,
        PdoEditDialogViewModelOverview = 7202,
        PleaseWait = 7203,
        ProgressCancelled = 7204,
        QuestionDeletePdoEntry = 7205,
    }
}
