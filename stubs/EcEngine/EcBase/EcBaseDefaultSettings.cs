// Stand-in for the engine (EcBase, package P1 of shared/gaps/engine.md): not the real engine.
namespace EcBase
{
    public class EcBaseDefaultSettings
    {
    }
}
