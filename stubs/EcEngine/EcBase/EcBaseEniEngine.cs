// Stand-in for the engine (EcBase): not the real engine.
// The ENI engine of an application instance: owner of the ESI catalogue (EcEniEngine.EcEsiManager.Create)
// and the source of ENI-engine errors, which it reports through ErrorEvent.
using EcCore;

namespace EcBase
{
    public class EcBaseEniEngine
    {
        #region Types

        public delegate void ErrorEventHandler(EcEniEngineError error, params object[] args);

        #endregion

        #region Events

        /// <summary>Raised for every error the ENI engine (ESI catalogue, ENI import and export) reports.</summary>
        public event ErrorEventHandler ErrorEvent;

        #endregion

        #region Methods

        /// <summary>Reports an error to the subscribers of ErrorEvent (nothing happens without one).</summary>
        internal void ReportError(EcEniEngineError error, params object[] args)
        {
            var handler = ErrorEvent;
            if (handler != null)
            {
                handler(error, args);
            }
        }

        #endregion
    }
}
