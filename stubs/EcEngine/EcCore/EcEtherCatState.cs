// Stand-in for the engine (EcCore): not the real engine.
// EtherCAT states with their AL state codes, so that states compare in order (INIT < PREOP < SAFEOP < OP).
// Names that mean the same state share one value.
namespace EcCore
{
    public enum EcEtherCatState
    {
        EEcEtherCatStateUnknown = 0,
        Invalid = EEcEtherCatStateUnknown,
        EEcEtherCatStateInit = 1,
        Init = EEcEtherCatStateInit,
        EEcEtherCatStatePreOperational = 2,
        PreOperational = EEcEtherCatStatePreOperational,
        Preop = EEcEtherCatStatePreOperational,
        ePREOP = EEcEtherCatStatePreOperational,
        EEcEtherCatStateBootstrap = 3,
        EEcEtherCatStateSafeOperational = 4,
        SafeOperational = EEcEtherCatStateSafeOperational,
        Safeop = EEcEtherCatStateSafeOperational,
        eSAFEOP = EEcEtherCatStateSafeOperational,
        EEcEtherCatStateOperational = 8,
        Operational = EEcEtherCatStateOperational,
        Op = EEcEtherCatStateOperational,
        eOP = EEcEtherCatStateOperational,
    }
}
