/*
 * The two modes of the program: configuration (offline editing of the project) and diagnosis
 * (the configuration runs on the master and the tree shows the live state of the slaves).
 */
namespace EcViewModel
{
    /// <summary>
    /// Operation mode of the main window.
    /// </summary>
    public enum OperationMode
    {
        /// <summary>Configuration mode.</summary>
        EConfig,
        /// <summary>Diagnosis mode.</summary>
        EDiagnose
    }
}
