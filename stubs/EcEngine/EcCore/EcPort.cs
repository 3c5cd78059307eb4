// Stand-in for the engine (EcCore): not the real engine.
// Output ports a slave can be appended or inserted at (P_NONE: behind the slave, wherever it fits).
namespace EcCore
{
    public enum EcPort
    {
        P_NONE,
        P_A,
        P_B,
        P_C,
        P_D,
    }
}
