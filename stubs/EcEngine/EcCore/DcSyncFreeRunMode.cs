// Stand-in for the engine (EcCore): not the real engine.
// DC synchronisation modes, reported as arguments of DC errors (values only, cast from numbers).
namespace EcCore
{
    public enum DcSyncFreeRunMode
    {
    }
}
