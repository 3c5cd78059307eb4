// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public enum EcEtherCatState
    {
        EEcEtherCatStateBootstrap,
        EEcEtherCatStateInit,
        EEcEtherCatStateOperational,
        EEcEtherCatStatePreOperational,
        EEcEtherCatStateSafeOperational,
        EEcEtherCatStateUnknown,
        Init,
        Invalid,
        Op,
        Operational,
        PreOperational,
        Preop,
        SafeOperational,
        Safeop,
        eOP,
        ePREOP,
        eSAFEOP,
    }
}
