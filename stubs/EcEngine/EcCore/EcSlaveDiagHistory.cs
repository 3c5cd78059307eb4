// Stand-in for the engine (EcCore, package P4 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public class EcSlaveDiagHistory
    {
        public enum ETask
        {
            AcknowledgeAllMessages,
            AcknowledgeMode,
            ModelChangedOrResetCritical,
            None,
            ShowEmergencyMessages,
            ShowErrorMessages,
            ShowInfoMessages,
            ShowWarningMessages,
        }

        public class Entry
        {
        }
    }
}
