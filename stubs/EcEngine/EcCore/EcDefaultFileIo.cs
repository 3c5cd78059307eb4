// Stand-in for the engine (EcCore): not the real engine.
// Answers where the engine lives (the folder of EcEngine.dll) and where it keeps its data (ESI catalogue,
// EMI store, log file): the folder named by the environment variable ECVIEW_DATA_DIR, else
// <CommonApplicationData>/<ProductName>, the folder the program names to plugins as "AppDataDir" (ProductName
// as without oem.ini, which lives in this folder), created when first asked for.
using System;
using System.IO;

namespace EcCore
{
    /// <summary>
    /// Folders of the engine stand-in.
    /// </summary>
    public class EcDefaultFileIo
    {
        #region Constants
        /// <summary>Environment variable that moves the data folder (tests, portable installs).</summary>
        internal const string DATA_DIR_VARIABLE = "ECVIEW_DATA_DIR";
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the folder of EcEngine.dll, ending in a directory separator (callers append file
        /// names to it directly, e.g. PluginManager's "EcViewPlugin.dll" check).
        /// </summary>
        public static string GetInstallDir()
        {
            string location = typeof(EcDefaultFileIo).Assembly.Location;
            string dir = String.IsNullOrEmpty(location) ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(location);
            return AppendSeparator(Path.GetFullPath(dir));
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Returns the data folder of the engine, ending in a directory separator: ECVIEW_DATA_DIR when
        /// set and not empty, else &lt;CommonApplicationData&gt;/&lt;ProductName&gt;. The folder is created when missing.
        /// </summary>
        internal static string GetDataDir()
        {
            string dir = Environment.GetEnvironmentVariable(DATA_DIR_VARIABLE);
            if (String.IsNullOrWhiteSpace(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), EcDefaultSettings.ProductName);
            }
            dir = Path.GetFullPath(dir);
            Directory.CreateDirectory(dir);
            return AppendSeparator(dir);
        }
        #endregion

        #region Private Methods
        private static string AppendSeparator(string dir)
        {
            if (dir.EndsWith(Path.DirectorySeparatorChar.ToString()) || dir.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                return dir;
            }
            return dir + Path.DirectorySeparatorChar;
        }
        #endregion
    }
}
