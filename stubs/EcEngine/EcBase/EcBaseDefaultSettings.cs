// Stand-in for the engine (EcBase): not the real engine.
// Version strings of the engine and of the running program, read from the assemblies, and the switch for
// the XML slave pages.
using System.Reflection;

namespace EcBase
{
    /// <summary>
    /// Default settings of the engine base.
    /// </summary>
    public class EcBaseDefaultSettings
    {
        #region Public Properties
        /// <summary>Version of the engine (EcEngine.dll), e.g. "1.0.0.0".</summary>
        public static string EcBaseVersionString
        {
            get { return typeof(EcBaseDefaultSettings).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>Version of the program's executable; the engine's when there is none (hosted, tests).</summary>
        public static string ExecutableVersionString
        {
            get
            {
                Assembly executable = Assembly.GetEntryAssembly();
                return executable != null ? executable.GetName().Version.ToString() : EcBaseVersionString;
            }
        }

        /// <summary>
        /// Whether slaves that bring an XML slave description get its page; on by default, so that it is
        /// the slave that decides.
        /// </summary>
        public static bool EnableXmlSlaveSupport { get; set; } = true;
        #endregion
    }
}
