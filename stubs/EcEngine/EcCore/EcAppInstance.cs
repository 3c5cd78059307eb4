// Stand-in for the engine (EcCore): not the real engine.
// One instance of the engine: its devices (the configuration), its ESI/ENI engine, the language of the ESI
// texts and the core error event.
using EcBase;

namespace EcCore
{
    /// <summary>Receives the engine's core errors with their message arguments.</summary>
    public delegate void EcCoreErrorHandler(EcCoreError error, params object[] args);

    public class EcAppInstance
    {
        public EcAppInstance()
        {
            LanguageTag = "en-US";
            EniEngine = new EcBaseEniEngine();
            IoDevices = new EcIoDevices(this);
        }

        public EcIoDevices IoDevices { get; private set; }

        public EcBaseEniEngine EniEngine { get; private set; }

        /// <summary>Language of the ESI texts, e.g. "en-US".</summary>
        public string LanguageTag { get; set; }

        public event EcCoreErrorHandler ErrorEvent;

        /// <summary>Reports a core error to the listeners of ErrorEvent.</summary>
        public void ReportError(EcCoreError error, params object[] args)
        {
            EcCoreErrorHandler handler = ErrorEvent;
            if (handler != null)
            {
                handler(error, args ?? new object[0]);
            }
        }
    }
}
