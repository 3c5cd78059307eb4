// Stand-in for the engine (EcCore, package P2 of shared/gaps/engine.md): not the real engine.
namespace EcCore
{
    public enum DcSyncFreeRunMode
    {
    }
}
