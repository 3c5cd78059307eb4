// Stand-in for the engine (EcBase): not the real engine.
// The progress hook of long engine jobs: the program sets Current while a progress dialog runs a job
// (ProgressDialogViewModelHelper) and the job reports its steps and asks for cancellation through it.
namespace EcBase
{
    /// <summary>
    /// Progress of a running job; the base class shows nothing and is never cancelled.
    /// </summary>
    public class EcBaseProgress
    {
        #region M_Variables
        private static volatile EcBaseProgress n_current;
        #endregion

        #region Public Properties
        /// <summary>The progress of the running job, null when none runs.</summary>
        public static EcBaseProgress Current
        {
            get { return n_current; }
            set { n_current = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Whether a job with progress is running.
        /// </summary>
        public static bool IsRunning()
        {
            return n_current != null;
        }

        /// <summary>Announces the range of the steps to come.</summary>
        public virtual void UseProgress(int start, int end)
        {
        }

        /// <summary>Reports a step; false asks the job to stop.</summary>
        public virtual bool SetProgress(int value)
        {
            return !CancelPressed();
        }

        /// <summary>Reports that the job is still busy; false asks the job to stop.</summary>
        public virtual bool UpdateProgress()
        {
            return !CancelPressed();
        }

        /// <summary>Whether the user asked to cancel.</summary>
        public virtual bool CancelPressed()
        {
            return false;
        }
        #endregion
    }
}
