// Stand-in for the engine (EcResources.Logger): not the real engine.
// Checks of the program's own assumptions: a failed check is logged at level Error through
// LogManager.GlobalLogger and reported back as true, so the caller can leave the method; nothing is thrown.
// PexMode, when set (tests), keeps the file dialogs from being shown.
using System;
using System.Diagnostics;

namespace EcResources.Logger
{
    /// <summary>
    /// Assertions that log instead of throwing.
    /// </summary>
    public class InternalError
    {
        #region Constructor
        /// <summary>
        /// Only static members; derived by the global Logger.InternalError.
        /// </summary>
        protected InternalError()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Set when the program runs without a user (tests): the file dialogs are then not shown.
        /// </summary>
        public static bool PexMode { get; set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Checks a condition of the program's state.
        /// </summary>
        /// <returns>true when the condition does not hold (the failure has been logged).</returns>
        public static bool Assert(bool condition, string message)
        {
            return Check(condition, "Internal error: ", message);
        }

        /// <summary>
        /// Checks a condition on a method's argument.
        /// </summary>
        /// <returns>true when the condition does not hold (the failure has been logged).</returns>
        public static bool AssertArgument(bool condition, string message)
        {
            return Check(condition, "Invalid argument: ", message);
        }
        #endregion

        #region Private Methods
        private static bool Check(bool condition, string prefix, string message)
        {
            if (condition)
            {
                return false;
            }
            string text = prefix + message;
            Trace.WriteLine(text);
            LogManager.GlobalLogger.LogMsg(LogLevel.Error, text);
            return true;
        }
        #endregion
    }
}
