// Stand-in for the engine (EcCore): not the real engine.
// Program-wide file names: the log file in the engine's data folder and the user manual in the install folder.
using System.IO;

namespace EcCore
{
    public class EcAppManager
    {
        public class IoManager
        {
            internal IoManager()
            {
            }

            /// <summary>The log file, in the engine's data folder.</summary>
            public string GetLogFileName()
            {
                return Path.Combine(EcDefaultFileIo.GetDataDir(), "EcView.log");
            }

            /// <summary>The user manual in the install folder, null when there is none.</summary>
            public string GetUserManualFileName()
            {
                string file = Path.Combine(EcDefaultFileIo.GetInstallDir(), "UserManual.pdf");
                return File.Exists(file) ? file : null;
            }
        }

        private static readonly IoManager _GLOBAL_IO_MANAGER = new IoManager();

        public static IoManager GlobalIoManager
        {
            get { return _GLOBAL_IO_MANAGER; }
        }
    }
}
