// Stand-in for the engine (EcCore): not the real engine.
// Program-wide defaults: product name, default project file, worker cycle of the master unit and the
// levels at which diagnosis counters count as warning or error (per million cyclic frames, lost links absolute).
using System.IO;

namespace EcCore
{
    public class EcDefaultSettings
    {
        public static string ProductName
        {
            get { return "EcView"; }
        }

        /// <summary>The default project file in the engine's data folder.</summary>
        public static string CfgFileFullName
        {
            get { return Path.Combine(EcDefaultFileIo.GetDataDir(), "EcView.ecc"); }
        }

        public static int MasterUnitLocalWorkerSleepTimeMs
        {
            get { return 100; }
        }

        public static int MasterUnitRemoteWorkerSleepTimeMs
        {
            get { return 500; }
        }

        public static byte DiagGeneralWarningLvlLostLink
        {
            get { return 1; }
        }

        public static byte DiagGeneralErrorLvlLostLink
        {
            get { return 5; }
        }

        public static double DiagGeneralWarnLvlRxError
        {
            get { return 10.0; }
        }

        public static double DiagGeneralErrLvlRxError
        {
            get { return 100.0; }
        }

        public static double DiagGeneralWarnLvlInvalidFrame
        {
            get { return 10.0; }
        }

        public static double DiagGeneralErrLvlInvalidFrame
        {
            get { return 100.0; }
        }

        public static double DiagGeneralWarnLvlProcUnitErr
        {
            get { return 10.0; }
        }

        public static double DiagGeneralErrLvlProcUnitErr
        {
            get { return 100.0; }
        }
    }
}
