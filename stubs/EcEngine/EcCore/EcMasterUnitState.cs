// Stand-in for the engine (EcCore): not the real engine.
// State of the connection to the master unit. Names that mean the same state share one value.
namespace EcCore
{
    public enum EcMasterUnitState
    {
        Undefined,
        Disconnected,
        EInitialising,
        Ready,
        Operation,
        OPERATIONAL = Operation,
    }
}
